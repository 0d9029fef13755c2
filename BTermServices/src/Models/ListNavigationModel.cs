/*
 * Holds a URL and the id of the list it navigates.
 */
namespace BTermServices.Models
{
    public class ListNavigationModel
    {
        public string Url { get; set; }
        public string ListId { get; set; }
    }
}
