/*
 * Groups display options, namely a ColorModel plus a color step count, font sizes and font weights
 * for best and worst entries, with defaults set in the constructor.
 */
namespace BTermServices.Models
{
    public class DisplaySettings
    {
        /// <summary>
        /// Font sizes are kept as strings ("1.1" and "0.9") while weights are ints (700 and 400);
        /// Submit gets no default and stays null.
        /// </summary>
        public DisplaySettings()
        {
            this.Colors = new ColorModel();

            this.ColorSteps = 10;
            this.BestFontSize = "1.1";
            this.WorstFontSize = "0.9";
            this.BestFontWeight = 700;
            this.WorstFontWeight = 400;
        }
        public ColorModel Colors { get; set; }

        public int ColorSteps { get; set; }
        public string Submit { get; set; }
        public string BestFontSize { get; set; }
        public string WorstFontSize { get; set; }
        public int BestFontWeight { get; set; }
        public int WorstFontWeight { get; set; }

    }
}
