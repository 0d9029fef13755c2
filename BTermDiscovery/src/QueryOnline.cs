namespace BTermDiscovery
{
    /// <summary>
    /// data info object for each online data set
    /// </summary>
    public class QueryOnline
    {
        /// <summary>
        /// name or label of the data
        /// </summary>
        public string label = null;

        /// <summary>
        /// query to collect the data
        /// </summary>
        public string query = null;

        /// <summary>
        /// supported online services
        /// </summary>
        public QueryDB[] sources = null;

        /// <summary>
        /// limit number of retrived data record per service
        /// </summary>
        public int limitPerSource;

        /// <summary>
        /// just memory - to store retrived data for decreasing runtimes
        /// </summary>
        public string cachedData = null;
    }       
}
