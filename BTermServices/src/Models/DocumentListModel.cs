/*
 * Pairs a ProcessingObject with a DocumentFilterModel created from it; the parameterless
 * constructor chains with null, leaving both ProcObj references null.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class DocumentListModel
    {
        public DocumentListModel()
            : this(null)
        {
        }

        public DocumentListModel(ProcessingObject procObj)
        {
            Filter = new DocumentFilterModel(procObj);
            ProcObj = procObj;
        }

        public DocumentFilterModel Filter { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
