using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;

namespace EW
{
    /// <summary>
    /// Holds the reserved words loaded from keyword XML files, used to rename generated
    /// identifiers.
    /// </summary>
    public class AGPKeyword
    {
        private struct AGKeyword
        {
            public string Lang;
            public string Keyword;
            public static AGKeyword CreateInstance()
            {
                return new AGKeyword() { Lang = string.Empty, Keyword = string.Empty };
            }
        }

        // Fields
        private List<AGKeyword> m_keyword = new List<AGKeyword>(); // Reserved words

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get { return m_keyword.Count; }
        }

        /// <summary>
        /// Check if a word is reserved word (field name has already been translated)
        /// </summary>
        public bool IsKeyword(string k)
        {
            foreach (AGKeyword keyword in m_keyword)
            {
                // The comparison is case-insensitive and scans the whole list on each call. A null
                // k makes ToLowerInvariant throw.
                if (keyword.Keyword.ToLowerInvariant() == k.ToLowerInvariant())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Words are appended and the list is never cleared, so loading several files merges them,
        /// and duplicates are kept.
        /// </summary>
        public bool Load(string file)
        {
            XmlTextReader oXMLReader = null;
            try
            {
                oXMLReader = new XmlTextReader(file);
                // A null resolver keeps the reader from fetching external DTDs or entities.
                oXMLReader.XmlResolver = null;
                oXMLReader.WhitespaceHandling = WhitespaceHandling.None;
                while (!oXMLReader.EOF)
                {
                    // Skips forward to the next start element named "keyword", in any case. End
                    // tags with the same name are passed over.
                    while (!oXMLReader.EOF && (oXMLReader.Name.ToLowerInvariant() != "keyword" || !oXMLReader.IsStartElement()))
                        oXMLReader.Read();
                    if (!oXMLReader.EOF)
                    {
                        LoadKeyword(oXMLReader);
                        // Advances past the current element so the outer loop cannot match it
                        // again.
                        oXMLReader.Read();
                    }
                }
                return true;
            }
            catch (Exception) // We don't want to abort the whole operation for a missing keyword
            {
                // Returns false instead of throwing. Words read before the failure stay loaded,
                // and the error is recorded on the project only when one exists.
                if (AGPVars.PROJ != null) AGPVars.PROJ.ProjErr = "Load keyword file " + common.GetFileName(file) + " failed.";
                return false;
            }
            finally
            {
                if (oXMLReader != null) oXMLReader.Close();
            }
        }

        private void LoadKeyword(XmlTextReader xtr)
        {
            // Read attributes
            if (xtr.HasAttributes)
            {
                // Only elements that carry attributes are added. A keyword element with no "value"
                // attribute is still added, with an empty word.
                AGKeyword keyword;
                keyword = AGKeyword.CreateInstance();
                xtr.MoveToFirstAttribute();
                // The struct is passed by ref so that the attribute values land in this local copy
                // before it is added.
                LoadKeywordAttribute(xtr, ref keyword);
                while (xtr.MoveToNextAttribute())
                    LoadKeywordAttribute(xtr, ref keyword);
                xtr.MoveToElement(); // Move back to the element
                m_keyword.Add(keyword);
            }
        }

        private void LoadKeywordAttribute(XmlTextReader xtr, ref AGKeyword keyword)
        {
            // Attribute names are matched case-insensitively. Attributes other than "value" are
            // ignored.
            switch (xtr.Name.ToLowerInvariant()) // Handle the attributes
            {
                case "value":
                    keyword.Keyword = xtr.Value;
                    break;
            }
        }
    }
}
