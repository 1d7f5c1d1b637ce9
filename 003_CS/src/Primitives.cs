/*
 * Plain data holders: a logged-in user with role ids, a parameter description set through one
 * constructor, an import result read from XML elements in the "rdc" namespace, and a file name and
 * size pair. The classes share no state.
 */
using System.Collections.Generic;
using System.Xml;

namespace TorteFen
{
    public class PrihlasenyUzivatel
    {
        public int id;
        public string uzJmeno;
        public string uzHeslo;
        public string pin;
        public string celeJmeno;
        /// <summary>
        /// Starts as an empty list, so role ids can be added without a null check.
        /// </summary>
        public List<int> role = new List<int>();
    }
    public class Parametr
    {
        internal DatovyTyp datovyTyp;
        internal string popis;
        internal string nazevDB;
        internal int delka = 0;
        internal bool? write = null;
        public string pouzit = null;
        public Parametr(DatovyTyp datovyTyp, string popis, string nazevDB, int delka = 0, bool? write = null)
        {
            this.datovyTyp = datovyTyp;
            this.popis = popis;
            this.nazevDB = nazevDB;
            this.delka = delka;
            this.write = write;
        }
    }
    public class ImportDetail
    {
        public string state { get; set; }
        public int errno { get; set; }
        public string note { get; set; }
        public string XPath { get; set; }
        public string valueRequested { get; set; }
        public string valueProduced { get; set; }

        public ImportDetail()
        {

        }
        /// <summary>
        /// nsMgr must define the "rdc" prefix, or SelectSingleNode throws an XPathException. The
        /// ".//" path takes the first matching descendant in document order. A missing element
        /// leaves its property at the default: null for the strings, 0 for errno.
        /// </summary>
        public ImportDetail(XmlNode xn, XmlNamespaceManager nsMgr) : this()
        {
            // Each path is queried twice, once to test for null and once to read the text.
            if (xn.SelectSingleNode(".//rdc:state", nsMgr) != null) state = xn.SelectSingleNode(".//rdc:state", nsMgr).InnerText;
            if (xn.SelectSingleNode(".//rdc:errno", nsMgr) != null) errno = xn.SelectSingleNode(".//rdc:errno", nsMgr).InnerText.ParseAsInt(-1);
            if (xn.SelectSingleNode(".//rdc:note", nsMgr) != null) note = xn.SelectSingleNode(".//rdc:note", nsMgr).InnerText;
            if (xn.SelectSingleNode(".//rdc:XPath", nsMgr) != null) XPath = xn.SelectSingleNode(".//rdc:XPath", nsMgr).InnerText;
            if (xn.SelectSingleNode(".//rdc:valueRequested", nsMgr) != null) valueRequested = xn.SelectSingleNode(".//rdc:valueRequested", nsMgr).InnerText;
            if (xn.SelectSingleNode(".//rdc:valueProduced", nsMgr) != null) valueProduced = xn.SelectSingleNode(".//rdc:valueProduced", nsMgr).InnerText;
        }
    }
    public class ListFileInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
