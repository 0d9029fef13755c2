/*
 * Carries the whole text-explorer page between the binder, TextExplorerModelHelper and the view:
 * how many domains are active, the list of domains, whether a space exploration is requested or
 * has been done, and the resulting SpaceModel.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Latino;
using System.Web;
using BTermServices.DataSet1TableAdapters;

namespace BTermServices.Models
{
    public class TextExplorerModel 
    {
        int domainNum { get; set; }

        public List<DomainModel> Domains { get; set; }

        bool exploreSpace { get; set; }

        bool spaceExplored { get; set; }

        SpaceModel space { get; set; }
        /// <summary>
        /// Domains begins as an empty list rather than null, so the helper can use Count right
        /// away.
        /// </summary>
        public TextExplorerModel()
        {
            Domains = new List<DomainModel>();
        }

        #region Accessors

        public int DomainNum
        {
            get { return domainNum; }
            set { domainNum = value; }
        }

        public bool ExploreSpace
        {
            get { return exploreSpace; }
            set { exploreSpace = value; }
        }

        public bool SpaceExplored
        {
            get { return spaceExplored; }
            set { spaceExplored = value; }
        }

        public SpaceModel Space
        {
            get { return space; }
            set { space = value; }
        }

        #endregion
    }
}
