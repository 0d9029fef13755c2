/*
 * Holds eight color strings for display: Best, Worst and back colors for two sets plus a BTerm
 * color and back color, each defaulted in the constructor.
 */
using System.ComponentModel.DataAnnotations;

namespace BTermServices.Models
{
    public class ColorModel
    {
        /// <summary>
        /// Every property gets a non-null default, so an unbound instance is already complete; the
        /// values are six hexadecimal digits stored without a '#' prefix.
        /// </summary>
        public ColorModel()
        {
            this.BestColor1 = "990005";
            this.WorstColor1 = "A17575";
            this.Back1 = "FFE4E1";
            this.BestColor2 = "2B7535";
            this.WorstColor2 = "759476";
            this.Back2 = "F0FFF0";
            this.BTermColor = "878C66";
            this.BTermBack = "FFFF20";
        }
        public string BestColor1 { get; set; }
        public string WorstColor1 { get; set; }
        public string Back1 { get; set; }
        public string BestColor2 { get; set; }
        public string WorstColor2 { get; set; }
        public string Back2 { get; set; }
        public string BTermColor { get; set; }
        public string BTermBack { get; set; }
    }
}
