/*
 * Carries a document id, a marked term, a connected document id and the ProcessingObject.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class DocumentDetailModel
    {
        public int DocId { get; set; }

        public string MarkedTerm { get; set; }

        public int ConnectedDocId { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
