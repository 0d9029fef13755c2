/*
 * Holds the form state of one domain on the text-explorer page: the raw keyword and document-id
 * text the user typed, the parts of that text that found no match, the textarea heights, hidden
 * and detail flags, and the tag and document clouds built for it. TextExplorerBinder fills it from
 * posted fields, and TextExplorerModelHelper reads the text and writes the not-found strings and
 * the clouds back. Each public property only forwards to a private auto-property of the same name
 * in lower camel case.
 */
using System.Data.SqlClient;
using System.Web;
using BTermServices.DataSet1TableAdapters;

namespace BTermServices.Models
{
    public class DomainModel
    {
        string keywords { get; set; }

        string docIds { get; set; }

        /// <summary>
        /// Set by TextExplorerModelHelper to the entered words with no Vocabulary match, joined
        /// with ", ", or to null when every word matched.
        /// </summary>
        string keywordsNotFound { get; set; }

        string docIdsNotFound { get; set; }

        bool hidden { get; set; }

        int formId { get; set; }

        int keywordsTextAreaHight { get; set; }

        int docIdsTextAreaHight { get; set; }

        TagCloudModel tagCloud { get; set; }

        DocCloudModel docCloud { get; set; }

        /// <summary>
        /// formId is the domain's position in TextExplorerModel.Domains; both the binder and the
        /// helper pass the list index.
        /// </summary>
        public DomainModel(int formId)
        {
            Hidden = false;
            FormId = formId;
        }

        #region Accessors

        public string Keywords
        {
            get { return keywords; }
            set { keywords = value; }
        }

        public string DocIds
        {
            get { return docIds; }
            set { docIds = value; }
        }

        public string KeywordsNotFound
        {
            get { return keywordsNotFound; }
            set { keywordsNotFound = value; }
        }

        public string DocIdsNotFound
        {
            get { return docIdsNotFound; }
            set { docIdsNotFound = value; }
        }

        public bool Hidden
        {
            get { return hidden; }
            set { hidden = value; }
        }

        public int FormId
        {
            get { return formId; }
            set { formId = value; }
        }

        public int KeywordsTextAreaHight
        {
            get { return keywordsTextAreaHight; }
            set { keywordsTextAreaHight = value; }
        }

        public int DocIdsTextAreaHight
        {
            get { return docIdsTextAreaHight; }
            set { docIdsTextAreaHight = value; }
        }

        public TagCloudModel TagCloud
        {
            get { return tagCloud; }
            set { tagCloud = value; }
        }

        public DocCloudModel DocCloud
        {
            get { return docCloud; }
            set { docCloud = value; }
        }

        /// <summary>
        /// When true, TextExplorerModelHelper builds this domain's tag and document clouds; when
        /// false, it sets both clouds to null.
        /// </summary>
        bool detailVisible { get; set; }

        public bool DetailVisible
        {
            get { return detailVisible; }
            set { detailVisible = value; }
        }

        #endregion
    }
}
