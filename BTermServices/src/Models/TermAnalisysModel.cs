/*
 * Pairs a single term string with the ProcessingObject it belongs to.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class TermAnalisysModel
    {
        public string Term { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
