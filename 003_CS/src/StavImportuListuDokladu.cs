/*
 * Turns the XML response of a document import into a status table keyed by each response item's
 * id. It also keeps each item's inner XML for error details. ReadFromXmlResult is the only way
 * from outside to build a parsed result; the public string constructor gives a header failure with
 * no items. Empty or invalid XML, a non-ok root state, a response with no items, or any exception
 * all end with IsHeaderStateOk false and a note. Otherwise each item gets Ok, Warning or Error
 * plus its collected notes, and IsAllOk is true only when no item is Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TorteFen
{
    public class StavImportuListuDokladu
    {
        /// <summary>
        /// ReadFromXmlResult fills both dictionaries together under the same key. They stay empty
        /// for header-failure results.
        /// </summary>
        private Dictionary<string, StavImportuDokladu> FDokladyStav = new Dictionary<string, StavImportuDokladu>();
        private Dictionary<string, string> FDokladyInnerXml = new Dictionary<string, string>();

        /// <summary>
        /// Privátní konstruktor, neměl by se volat zvenku
        /// </summary>
        private StavImportuListuDokladu()
        {
            // The string constructor runs this first and then clears the flag, so only the
            // parameterless path keeps true.
            this.IsHeaderStateOk = true; //Výchozí
        }
        public StavImportuListuDokladu(string AError) : this()
        {
            this.IsHeaderStateOk = false;
            this.HeaderErrorNote = AError;
        }
        /// <summary>
        /// Stores the text from GetFullReport as the header note. The catch-all in
        /// ReadFromXmlResult uses this.
        /// </summary>
        private StavImportuListuDokladu(Exception AException) : this(AException.GetFullReport()) { }

        public bool IsHeaderStateOk { get; private set; }
        public string HeaderErrorNote { get; private set; }
        /// <summary>
        /// Number of parsed items; zero for a header-failure result.
        /// </summary>
        public int Count { get { return FDokladyStav == null ? 0 : FDokladyStav.Count; } }

        /// <summary>
        /// Vrací true pokud jsou všechny doklady zpracovány korektně
        /// </summary>
        public bool IsAllOk => this.IsHeaderStateOk && !this.Values.Any(x => x.stav == StavImportu.Error);

        /// <summary>
        /// Stav importu položky
        /// </summary>
        /// <param name="ADataPackItemId"></param>
        /// <returns></returns>
        public StavImportuDokladu this[string ADataPackItemId]
        {
            get
            {
                // An id that is not in the response throws KeyNotFoundException, so check Keys
                // first.
                return FDokladyStav[ADataPackItemId];
            }
        }
        /// <summary>
        /// Stav importu položky
        /// </summary>
        /// <param name="ADataPackItemId"></param>
        /// <returns></returns>
        public StavImportuDokladu this[long ADataPackItemId]
        {
            get
            {
                // A numeric id is looked up by its decimal text, so 5 finds the key "5" but not
                // "05".
                return this[ADataPackItemId.ToString()];
            }
        }

        /// <summary>
        /// Each call returns a new list. The StavImportuDokladu objects inside it are the stored
        /// ones, not copies.
        /// </summary>
        public List<string> Keys { get { return FDokladyStav == null ? null : FDokladyStav.Keys.ToList(); } }
        public List<StavImportuDokladu> Values { get { return FDokladyStav == null ? null : FDokladyStav.Values.ToList(); } }

        /// <summary>
        /// Redukovaný inner xml importní položky pro short error detail
        /// </summary>
        /// <param name="ADataPackItemId"></param>
        /// <returns></returns>
        public string GetItemInnerXml(string ADataPackItemId)
        {
            // Returns the item node's InnerXml as stored during parsing. It follows the same key
            // rule as the indexer.
            return FDokladyInnerXml[ADataPackItemId];
        }

        public static StavImportuListuDokladu ReadFromXmlResult(string AXmlResult)
        {
            /*
             * November 12, 2013
               <?xml version="1.0" encoding="UTF-8"?>
               <responsePack xmlns="http://www.stormware.cz/schema/version_2/response.xsd" xmlns:inv="http://www.stormware.cz/schema/version_2/invoice.xsd" xmlns:rdc="http://www.stormware.cz/schema/version_2/documentresponse.xsd" xmlns:lCenik="http://www.stormware.cz/schema/version_2/list_price.xsd" xmlns:rsp="http://www.stormware.cz/schema/version_2/response.xsd" id="STW_Import_201311122014_S89913" programVersion="4.84.2 build 1668" version="2.0">
               <rsp:responsePackItem id="Test-OrderHeader" dataPackItemRef="Test-OrderHeader" state="ok">
               <rsp:producedDetails id="34197" number="SO-0002" documentType="code:SO"/>
               <rsp:importDetails>
               <rdc:orderDetail>
               <rdc:state>ok</rdc:state>
               </rdc:orderDetail>
               </rsp:importDetails>
               </rsp:responsePackItem>
               <rsp:responsePackItem id="Test-OrderHeader" dataPackItemRef="Test-OrderHeader" state="ok">
               <rsp:producedDetails id="34198" number="SO-0003" documentType="code:SO"/>
               <rsp:importDetails>
               <rdc:orderDetail>
               <rdc:state>ok</rdc:state>
               </rdc:orderDetail>
               </rsp:importDetails>
               </rsp:responsePackItem>
               </responsePack>
             */
            try
            {
                // An empty response (as reported by ToStringDef) throws here, and the general
                // catch below turns that into a header failure.
                if (AXmlResult.ToStringDef() == "") throw new Exception("Odpověď je prázdná!");
                var xDoc = new System.Xml.XmlDocument();
                // With no resolver, the parser does not fetch external entities or DTDs named in
                // the response.
                xDoc.XmlResolver = null;
                using (var stringReader = new System.IO.StringReader(AXmlResult))
                {
                    xDoc.Load(stringReader);
                }
                var xnsm = new XmlNamespaceManager(xDoc.NameTable);
                // Registers every xmlns prefix declared on the root, so the rsp: and rdc: prefixes
                // in the XPath queries below resolve. The queries depend on the root declaring
                // these prefixes.
                foreach (System.Xml.XmlAttribute xa in xDoc.DocumentElement.Attributes) if (xa.Prefix == "xmlns") xnsm.AddNamespace(xa.LocalName, xa.Value);

                // A root state other than ok, read with an empty default, means the whole import
                // failed, and the root's note becomes the header error.
                if (xDoc.DocumentElement.ParseAsString("state", "").ToLower() != "ok")
                    return new StavImportuListuDokladu(xDoc.DocumentElement.ParseAsString("note", "")); //import nebyl ok, např. nebyla vyplněna objectId
                var controlNodes = xDoc.DocumentElement.SelectNodes("rsp:responsePackItem", xnsm); //typická položka dataPack importu
                // A root that reports ok but holds no items is still treated as a header failure.
                if (controlNodes.Count == 0) return new StavImportuListuDokladu("Odpověď neobsahuje žádné informace o výsledku importu položek!");
                var result = new StavImportuListuDokladu();
                foreach (System.Xml.XmlNode node in controlNodes)
                {
                    string dataPackItemId = node.ParseAsString("id", null);
                    // Each item starts as Error with an empty message. It moves to Ok or Warning
                    // only when the item and its first child both report ok.
                    var itemResult = new StavImportuDokladu()
                    {
                        stav = StavImportu.Error,
                        exception = ""
                    };
                    // Notes are gathered one per line: first from the item, then from its first
                    // child, then from each non-ok detail under importDetails.
                    if (node.HasAttribute("note")) itemResult.exception = node.ParseAsString("note", null) + Environment.NewLine;

                    if (node.HasChildNodes)
                    {
                        // Only the first child node is inspected as the response detail, so its
                        // position in the item matters.
                        if (node.FirstChild.HasAttribute("note")) itemResult.exception += node.FirstChild.ParseAsString("note", null) + Environment.NewLine;
                        if (node.FirstChild.HasChildNodes)
                        {
                            try
                            {
                                // Any failure while walking importDetails, such as a detail
                                // without rdc:state or rdc:note, is swallowed by the empty catch.
                                // The notes gathered up to that point are kept.
                                System.Xml.XmlNode importDetailsNode = node.FirstChild.SelectSingleNode("rdc:importDetails", xnsm);
                                if (importDetailsNode?.HasChildNodes ?? false)
                                {
                                    foreach (System.Xml.XmlNode detailNode in importDetailsNode.ChildNodes)
                                    {
                                        // States are lowercased before comparing, so OK and ok are
                                        // treated the same.
                                        if (detailNode.SelectSingleNode("rdc:state", xnsm).InnerText.ToLower() != "ok")
                                        {
                                            itemResult.exception += detailNode.SelectSingleNode("rdc:note", xnsm).InnerText + System.Environment.NewLine;
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    // The item counts as successful only when its own state and its first child's
                    // state are both ok. Otherwise it stays Error with the notes gathered above.
                    if (node.ParseAsString("state", "").ToLower() == "ok" && node.HasChildNodes && node.FirstChild.ParseAsString("state", "").ToLower() == "ok")
                    {
                        //Pohoda vrací potenciální chybu import warning
                        System.Xml.XmlNode responseNode = node.FirstChild;
                        // A lowercase text search of the first child's inner XML finds any
                        // rdc:state of warning at any depth. For example, an ok item with one
                        // warning detail ends as Warning.
                        itemResult.stav = !responseNode.InnerXml.ToLower().Contains("<rdc:state>warning</rdc:state>") ? StavImportu.Ok : StavImportu.Warning;
                        try
                        {
                            // Without producedDetails, the null node's InnerText throws and the
                            // empty catch ignores it. dokladID then stays 0 and dokladCislo stays
                            // null; ParseAsInt is given 0 as its fallback.
                            itemResult.dokladID = responseNode.SelectSingleNode("rdc:producedDetails/rdc:id", xnsm).InnerText.ParseAsInt(0);
                        }
                        catch { }
                        try
                        {
                            itemResult.dokladCislo = responseNode.SelectSingleNode("rdc:producedDetails/rdc:number", xnsm).InnerText;
                        }
                        catch { }
                    }
                    // Two items with the same id make Add throw. The general catch then drops all
                    // parsed items and returns a header failure.
                    result.FDokladyStav.Add(dataPackItemId, itemResult);
                    // The item's raw inner XML is kept under the same key so GetItemInnerXml can
                    // return it.
                    result.FDokladyInnerXml.Add(dataPackItemId, node.InnerXml);
                }
                return result;
            }
            catch (System.Xml.XmlException xex)
            {
                // For malformed XML, the header note holds the whole raw response followed by the
                // exception report.
                return new StavImportuListuDokladu("Nevalidní odpověď: " + AXmlResult + Environment.NewLine + xex.GetFullReport());
            }
            catch (Exception ex)
            {
                // Every other exception, including the empty-response one and duplicate ids,
                // becomes a header failure with the exception's full report.
                return new StavImportuListuDokladu(ex);
            }
        }

    }
}
