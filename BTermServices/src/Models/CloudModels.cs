/*
 * Plain view models that the web application's cloud, space and document views are built from.
 * Each collection property starts out empty, so a newly made model never holds a null Words, Terms
 * or Docs.
 */
using System.Collections.Generic;

namespace BTermServices.Models
{
    public class CloudElementModel
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public int Importance { get; set; }
    }

    public class TagCloudModel
    {
        /// <summary>
        /// Starts empty, so callers can add to it without a null check.
        /// </summary>
        public Dictionary<string, CloudElementModel> Words { get; set; } = new Dictionary<string, CloudElementModel>();
    }

    public class DocCloudModel
    {
        public Dictionary<string, CloudElementModel> Words { get; set; } = new Dictionary<string, CloudElementModel>();
    }

    public class SpaceTermModel
    {
        public string Id { get; set; }
        public string Term { get; set; }
        public int Importance { get; set; }
        /// <summary>
        /// Floating-point coordinates of the term in the space view, paired with YPosition.
        /// </summary>
        public float XPosition { get; set; }
        public float YPosition { get; set; }
        public int Color { get; set; }
    }

    public class SpaceDocumentModel
    {
        public string Id { get; set; }
        public int Importance { get; set; }
        public float XPosition { get; set; }
        public float YPosition { get; set; }
        public int Color { get; set; }
    }

    public class SpaceModel
    {
        /// <summary>
        /// Terms and Docs are independent lists, and nothing here links a document to its terms.
        /// </summary>
        public List<SpaceTermModel> Terms { get; set; } = new List<SpaceTermModel>();
        public List<SpaceDocumentModel> Docs { get; set; } = new List<SpaceDocumentModel>();
    }

    public class DocumentModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
    }
}
