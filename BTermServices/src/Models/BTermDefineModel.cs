/*
 * Plain holder for the BTerms string, a parsed string array and an int array of frequencies.
 */
namespace BTermServices.Models
{
    public class BTermDefineModel
    {
        public string BTerms { get; set; }
        public string[] parsedBTerms { get; set; }
        public int[] bTermsFrequencies { get; set; }
    }
}
