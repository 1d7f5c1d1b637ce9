using System;
using System.Security.Cryptography.X509Certificates;

namespace TorteFen
{
    /// <summary>Export dokladu do ISDOC. V režimu XMLgate se nevolá (GenerujISDOC vrací ""), ostatní režimy tato varianta knihovny neimplementuje.</summary>
    public class classISDOC
    {
        public bool DoExportISDOC(eISDOCType AISDOCType, PohodaDB APohoda, int AID, string AFile, string AIdentZasoby, out string AErr, X509Certificate2 ACertificate, string AISDOCField)
        {
            throw new NotImplementedException();
        }
    }
}
