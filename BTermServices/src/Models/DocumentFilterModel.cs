/*
 * Holds paging, ordering and filter settings for a document list, plus the form id, target list id
 * and function names it is tied to.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class DocumentFilterModel
    {
        /// <summary>
        /// Chains to the other constructor with null, so both paths get the same defaults and only
        /// ProcObj differs.
        /// </summary>
        public DocumentFilterModel()
            : this(null)
        {
        }

        public DocumentFilterModel(ProcessingObject procObj)
        {
            this.FormId = "ajaxFilter";
            this.TargetListId = "docList";

            // With StartPos 0 and ViewCount 100, the first view begins at the first item and spans
            // 100 entries.
            this.StartPos = 0;
            this.ViewCount = 100;

            this.OrderBy = "atq";
            this.Order = "desc";
            this.FilterBy = "nil";

            this.ProcObj = procObj;
            this.DocDetailFunc = "docDetail";
            this.NavgUpdateFunc = "navgUpdate";
        }

        public string FormId { get; set; }
        public string TargetListId { get; set; }

        public int StartPos { get; set; }
        public int ViewCount { get; set; }

        public string OrderBy { get; set; }
        /// <summary>
        /// OrderBySim and the FilterDid, FilterPos, FilterTrm and FilterDmn strings get no default
        /// and stay null until set.
        /// </summary>
        public string OrderBySim { get; set; }
        public string Order { get; set; }

        public string FilterBy { get; set; }
        public string FilterDid { get; set; }
        public string FilterPos { get; set; }
        public string FilterTrm { get; set; }
        public string FilterDmn { get; set; }
        
        public string DocDetailFunc { get; set; }
        public string NavgUpdateFunc { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
