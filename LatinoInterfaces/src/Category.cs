/*
 * Declares the widget categories that the Latino widgets name through typeof in their IntfMethod
 * attributes. Three classes carry IntfTopCategory and are ordered 1 to 3 by Order, and Data In/Out
 * and Document Corpus each nest a Latino subcategory.
 */
using SmoothInterfaces.Attributes;

namespace LatinoInterfaces.Category
{
    /// <summary>
    /// Widget categories of the Latino package.
    /// </summary>
    [IntfTopCategory]
    public class Helpers : IntfCategory
    {
        public Helpers() { Uid = "4f8c2d1a-6b3e-4c7d-9a15-2e8b7f0c3d41"; Name = "Helpers"; Order = 1; }
    }

    [IntfTopCategory]
    public class DataInOut : IntfCategory
    {
        public DataInOut() { Uid = "7d1e9a4b-2c6f-4b8a-8e3d-5f0a1c9b2e73"; Name = "Data In/Out"; Order = 2; }

        /// <summary>
        /// Has the same Uid, "#latino", as the Latino class nested in DocumentCorpus, so only the
        /// enclosing class tells the two apart.
        /// </summary>
        public class Latino : IntfCategory
        {
            public Latino() { Uid = "#latino"; Name = "Latino"; Order = 1; }
        }
    }

    [IntfTopCategory]
    public class DocumentCorpus : IntfCategory
    {
        public DocumentCorpus() { Uid = "a3b5c7d9-1e2f-4a6b-8c0d-9e7f5a3b1c2d"; Name = "Document Corpus"; Order = 3; }

        public class Latino : IntfCategory
        {
            public Latino() { Uid = "#latino"; Name = "Latino"; Order = 1; }
        }
    }
}
