/*
 * Generic parse node that wraps one interface attribute as Data together with an integer Id; Uid
 * reads straight through to Data, so Data must be set first. It also holds helpers for derived
 * nodes such as Method. One looks up "key: value" strings in the attribute, CorrectUid fills or
 * resolves the attribute's Uid as an MD5-based GUID-style string, and GetSplitedName turns a
 * camel-case identifier into separated words.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

using SmoothInterfaces.Attributes;

namespace SmoothInterfaces.ParseNodes
{
    public class Element<TIntfElementCommonAttributeAnc> : IElementSetId
        where TIntfElementCommonAttributeAnc : IntfElementAttribute
    {
        private TIntfElementCommonAttributeAnc data;

        public TIntfElementCommonAttributeAnc Data
        {
            get { return data; }
            set { data = value; }
        }

        private int id;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Uid => Data.Uid;

        public string GetAdditionalProperties(string name)
        {
            if (Data.AdditionalProperties == null || Data.AdditionalProperties.Length == 0) return null;
            foreach (string prop in Data.AdditionalProperties)
            {
                // Entries with no colon, or starting with one, are skipped. The key is trimmed and
                // compared case-sensitively and the first match wins, so "color : red" asked for
                // "color" returns "red".
                int colonIndex = prop.IndexOf(':');
                if (colonIndex > 0 && prop.Substring(0, colonIndex).Trim() == name)
                {
                    return prop.Substring(colonIndex + 1).Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Changes elem.Uid in place, and a null parentUid counts as empty. The hashed results are
        /// deterministic, so the same parent Uid with the same relative or default Uid gives the
        /// same value on every run.
        /// </summary>
        protected static void CorrectUid(TIntfElementCommonAttributeAnc elem, string parentUid = "", string defaultUid="#default")
        {
            if (string.IsNullOrEmpty(elem.Uid))
            {
                // if Uid is not defined then generate some temporary one
                elem.Uid = "temporary_uid:" + GetGuidBasedOnString((parentUid ?? "") + defaultUid);
            }
            else if (elem.Uid.StartsWith("#"))
            {
                // a relative Uid is combined with the parent's Uid
                elem.Uid = GetGuidBasedOnString((parentUid ?? "") + elem.Uid);
            }
            else
            {
                // an absolute Uid is left as it is
            }
        }

        /// <summary>
        /// If the input string is changed then please consider all the effects in 
        ///    Tags.tagsDictByPackageAndName and
        ///    Tags.GetTagInherited
        /// </summary>
        private static string GetGuidBasedOnString(string input)
        {
            byte[] data;
            using (MD5 md5Hasher = MD5.Create())
                data = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(input));
            StringBuilder sBuilder = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            // The 16 MD5 bytes give 32 hex characters. Hyphens are inserted from the rightmost
            // position first so the earlier indexes stay valid, giving an 8-4-4-4-12 layout.
            // Encoding.ASCII turns non-ASCII characters into '?' before hashing.
            return sBuilder.ToString().Insert(20, "-").Insert(16, "-").Insert(12, "-").Insert(8, "-");
        }

        public static string GetSplitedName(string name, string spliter, bool leaveCase = false, bool? firstToUpper = null)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool prevIsUpper = (i == 0 || char.IsUpper(name[i - 1]));
                bool isUpper = (i != 0 && char.IsUpper(c));
                bool nextIsUpper = (i == name.Length - 1 || char.IsUpper(name[i + 1]));
                // A capital starts a new word unless both neighbours are capitals, and the start
                // and end of the string count as capitals. So "GetHTTPData" becomes "Get HTTP
                // Data", then "get http data" unless leaveCase is set. "GetID" becomes "Get ID".
                if (isUpper && !(prevIsUpper && nextIsUpper)) result.Append(spliter);
                result.Append(c);
            }
            string resultString = (leaveCase ? result.ToString() : result.ToString().ToLower());
            // A null firstToUpper leaves the first character as the case step produced it.
            if (firstToUpper == true) resultString = resultString[0].ToString().ToUpper() + resultString.Substring(1);
            else if (firstToUpper == false) resultString = resultString[0].ToString().ToLower() + resultString.Substring(1);
            return resultString;
        }
    }
}
