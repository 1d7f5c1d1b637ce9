/*
 * Holds the outcome of one send: the request data, fields read from the service's XML reply,
 * warnings and errors, a result category and any caught exception. ParseXML(string) loads the text
 * into an XmlDocument with no resolver and delegates to the XmlDocument overload. That overload
 * reads warnings, header, error and confirmation elements in that order, and the error and
 * confirmation steps may raise the result set by the caller. Any failure is rethrown as
 * InvalidDataException.
 */
using TorteFen;
using System;
using System.Xml;

namespace TorteFen
{
    public class EETResponse
    {

        /// <summary>
        /// Numeric values rank the outcomes from critical error (0) to success (3).
        /// </summary>
        public enum Vysledek { ChybaKriticka = 0, ChybaKomunikace = 1, OvereniOk = 2, Uspech = 3 }

        public EETSupport.EETRequestData DataPozadavku { get; internal set; }
        public string UuidOdpovedi { get; internal set; }
        public DateTime? DatumOdpovedi { get; internal set; }
        public String BKPOdpovedi { get; internal set; }
        public bool JeTestovaciPortal { get; internal set; }
        public string FIK { get; internal set; }
        /// <summary>
        /// Warnings are stored under their code times 1000 and errors under their raw code, so
        /// warning 2 (key 2000) and error 2 do not share a key.
        /// </summary>
        public alnenexXmlDictionary<int, string> ChybyZpracovani { get; internal set; }

        public string BKP
        {
            get
            {
                return DataPozadavku?.FormatedBKP;
            }
        }

        public string PKP
        {
            get
            {
                return DataPozadavku?.FormatedPKP;
            }
        }

        public DateTime? DatumTrzby
        {
            get
            {
                return DataPozadavku?.DatumTrzby;
            }
        }

        /// <summary>
        /// Needs DataPozadavku to be set; a missing response date becomes DateTime.MinValue.
        /// </summary>
        public EETinfo GetEETinfo()
        {
            EETinfo Result = DataPozadavku.GetEETinfo();
            Result.FIK = FIK;
            Result.dateOfAcceptance = DatumOdpovedi.GetValueOrDefault();
            return Result;
        }

        public Vysledek VysledekVolani { get; internal set; }
        public Exception CatchedException { get; internal set; }

        public EETResponse()
        {
            // Stays ChybaKriticka when the request could not even be built.
            VysledekVolani = Vysledek.ChybaKriticka;
        }


        public void ParseXML(XmlDocument AXmlResponse)
        {
            try
            {

                // Reset so a reply without a test attribute reads as production.
                JeTestovaciPortal = false;

                foreach (XmlNode node in AXmlResponse.GetElementsByTagName("eet:Varovani"))
                {
                    if (ChybyZpracovani == null)
                        ChybyZpracovani = new alnenexXmlDictionary<int, String>();
                    ChybyZpracovani.Add(node.ParseAsInt("kod_varov", -1) * 1000, node.InnerText);
                }

                // XmlNodeList's indexer yields null when no element matches, which the null check
                // handles.
                XmlNode nHlavicka = AXmlResponse.GetElementsByTagName("eet:Hlavicka")[0];
                if (nHlavicka != null)
                {

                    UuidOdpovedi = nHlavicka.ParseAsString("uuid_zpravy", null);
                    BKPOdpovedi = nHlavicka.ParseAsString("bkp", null);
                    // Acceptance date is preferred; the rejection date is used only when no
                    // acceptance date is present.
                    if (nHlavicka.HasAttribute("dat_prij"))
                        DatumOdpovedi = nHlavicka.ParseAsDateTime("dat_prij", null);
                    else if (nHlavicka.HasAttribute("dat_odmit"))
                        DatumOdpovedi = nHlavicka.ParseAsDateTime("dat_odmit", null);
                }

                nHlavicka = AXmlResponse.GetElementsByTagName("eet:Chyba")[0];
                if (nHlavicka != null)
                {
                    if (ChybyZpracovani == null)
                        ChybyZpracovani = new alnenexXmlDictionary<int, String>();
                    ChybyZpracovani.Add(nHlavicka.ParseAsInt("kod", -1), nHlavicka.InnerText);
                    // Error code 0 on a verification message means the check passed; other codes
                    // leave the caller's result unchanged.
                    if (nHlavicka.ParseAsInt("kod", -1) == 0 && DataPozadavku.JeOverovaciZprava)
                        VysledekVolani = Vysledek.OvereniOk;
                    if (nHlavicka.HasAttribute("test"))
                        JeTestovaciPortal = nHlavicka.ParseAsBool("test", false);
                }
                nHlavicka = AXmlResponse.GetElementsByTagName("eet:Potvrzeni")[0];
                if (nHlavicka != null)
                {
                    FIK = nHlavicka.ParseAsString("fik", null);
                    // A non-empty FIK marks success; this element is processed last, so it decides
                    // the final result when present.
                    if (FIK.ToStringDef("") != "")
                        VysledekVolani = Vysledek.Uspech;
                    if (nHlavicka.HasAttribute("test"))
                        JeTestovaciPortal = nHlavicka.ParseAsBool("test", false);
                }
            }
            catch(Exception e)
            {
                throw new System.IO.InvalidDataException("Nastala chyba při čtení XML odpovědi! " + e.Message, e);
            }
        }

        public void ParseXML(string AXmlResponse)
        {
            try
            {
                XmlDocument Doc = new XmlDocument();
                // With no resolver, external DTDs and entities in the reply are not fetched.
                Doc.XmlResolver = null;
                Doc.LoadXml(AXmlResponse);
                ParseXML(Doc);
            } 
            catch(Exception e)
            {
                // Parse failures from the other overload arrive here already wrapped and are
                // wrapped a second time.
                throw new System.IO.InvalidDataException("Nastala chyba při pokusu o otevření XML odpovědi! " + e.Message, e);
            }
        }
    }
}
