/*
 * Carries a position, a term query and the ProcessingObject it refers to.
 */
using BTermDiscovery;

namespace BTermServices.Models
{
    public class AnalisysModel
    {
        public int Position { get; set; }

        public string TermQuery { get; set; }

        public ProcessingObject ProcObj { get; set; }
    }
}
