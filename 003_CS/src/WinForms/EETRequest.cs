using System;

namespace EETSupport
{
    /// <summary>Režim tržby EET.</summary>
    public enum EETRezimTrzby { Bezny = 0, Zjednoduseny = 1 }

    /// <summary>Portál EET, na který se posílá.</summary>
    public enum EETPortal { Produkcni, Testovaci }

    /// <summary>Požadavek na evidenci tržby (EET): PKP/BKP, SOAP zpráva, podpis a odeslání.</summary>
    public class EETRequest
    {
        public EETPortal Portal { get; set; } = EETPortal.Produkcni;
        public EETRequestData RequestData { get; }

        public EETRequest(EETRequestData AData)
        {
            RequestData = AData;
        }

        /// <summary>Odešle požadavek na portál a vrátí odpověď (XML).</summary>
        public string SendRequest()
        {
            throw new NotImplementedException();
        }
    }
}
