using System.Collections.Generic;

namespace SmoothInterfaces.ParseNodes
{
    /// <summary>
    /// Workspace description gathered after parsing the input. Holds flattened lists alongside
    /// the root hierarchy. Formatters choose whichever view suits their output order.
    /// </summary>
    public class ParseTree
    {
        private List<Category> m_rootCategories;
        private List<Category> m_allCategories;
        private List<Service> m_allServices;
        private List<Method> m_allMethods;
        private List<Input> m_allInputs;
        private List<Output> m_allOutputs;
        private List<Option> m_allOptions;


        /// <summary>
        /// Root categories (uid should start with $)
        /// </summary>
        public List<Category> RootCategories
        {
            // Only these are walked by the JSON formatter. Subcategories are reached through their
            // parents.
            get { return m_rootCategories; }
            set { m_rootCategories = value; }
        }
        /// <summary>
        /// All categories, ordered in hirarchy such that every category is folowed by subcats and widgets
        /// </summary>
        public List<Category> AllCategories
        {
            // Hierarchical order is assumed by formatters that emit parents before children.
            get { return m_allCategories; }
            set { m_allCategories = value; }
        }
        /// <summary>
        /// All the services
        /// </summary>
        public List<Service> AllServices
        {
            get { return m_allServices; }
            set { m_allServices = value; }
        }
        /// <summary>
        /// All widgets, ordered by category
        /// </summary>
        public List<Method> AllMethods
        {
            // The web service formatter takes the class name from the first entry, so it expects
            // every method to belong to one service.
            get { return m_allMethods; }
            set { m_allMethods = value; }
        }
        /// <summary>
        /// All inputs ordered by widget
        /// </summary>
        public List<Input> AllInputs
        {
            get { return m_allInputs; }
            set { m_allInputs = value; }
        }
        /// <summary>
        /// All outputs ordered by widget
        /// </summary>
        public List<Output> AllOutputs
        {
            get { return m_allOutputs; }
            set { m_allOutputs = value; }
        }
        /// <summary>
        /// All options ordered by input
        /// </summary>
        public List<Option> AllOptions
        {
            get { return m_allOptions; }
            set { m_allOptions = value; }
        }
    }
}
