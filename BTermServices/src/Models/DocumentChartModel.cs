/*
 * Identifies a document by id together with chart and target id strings and its ProcessingObject.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class DocumentChartModel
    {
        public int DocId { get; set; }

        public string ChartId { get; set; }

        public string TargetId { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
