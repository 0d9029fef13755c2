/*
 * Pairs a ProcessingObject with a DocumentFilterModel whose defaults come from the filter's
 * constructor and which receives the same ProcessingObject.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class DocumentAnalisysModel
    {
        public DocumentAnalisysModel(ProcessingObject procObj)
        {
            Filter = new DocumentFilterModel(procObj);
            Filter.ProcObj = procObj;
        }

        public DocumentFilterModel Filter { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
