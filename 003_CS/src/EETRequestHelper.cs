/*
 * Builds one sales-record request through chained setters, each of which writes one field of a
 * shared request-data object and returns the same helper, then sends it and wraps the outcome in
 * an EETResponse. The constructors seed defaults (normal mode, current time, first send, not a
 * verification message), and the parameterised one overwrites the identifiers. A certificate and
 * RSA key can be given directly, as PKCS#12 bytes or as a file path, and the path overload reads
 * the bytes and delegates. The static ResendData overloads wrap existing request data and mark the
 * helper as a resend, which lets SendData transmit even in simplified mode.
 */
using TorteFen;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace TorteFen
{
    public class EETRequestHelper
    {

        /// <summary>
        /// Single mutable request record that every setter writes into; SetData replaces it
        /// wholesale with caller-supplied data.
        /// </summary>
        private EETSupport.EETRequestData Data;
        /// <summary>
        /// Set only by SetData, so only ResendData helpers have it; SendData checks it to allow
        /// sending in Zjednoduseny mode.
        /// </summary>
        private bool IsResend = false;
        public EETRequestHelper()
        {
            Data = new EETSupport.EETRequestData();
            Data.RezimTrzby = EETSupport.EETRezimTrzby.Bezny;
            Data.DatumTrzby = DateTime.Now;
            Data.JePrvniZaslani = true;
            Data.JeOverovaciZprava = false;
        }

        /// <summary>
        /// Chains to the default constructor first so the defaults exist, then overwrites
        /// identifiers, mode and verification flag.
        /// </summary>
        public EETRequestHelper(string ADicPoplatnika, string AIdProvozovny, string AIdPokladny, EETSupport.EETRezimTrzby ARezim, bool AOverovaciZprava = false) : this()
        {
            Data.DicPoplatnika = ADicPoplatnika;
            Data.IdProvozovny = AIdProvozovny;
            Data.IdPokladny = AIdPokladny;
            Data.RezimTrzby = ARezim;
            Data.JeOverovaciZprava = AOverovaciZprava;
        }

        public EETRequestHelper SetDicPoplatnika(string val) { Data.DicPoplatnika = val; return this; }
        public EETRequestHelper SetIdProvozovny(string val) { Data.IdProvozovny = val; return this; }
        public EETRequestHelper SetIdPokladny(string val) { Data.IdPokladny = val; return this; }
        public EETRequestHelper SetPoradoveCisloUctenky(string val) { Data.PoradoveCisloUctenky = val; return this; }
        public EETRequestHelper SetCelkovaTrzba(double val) { Data.CelkovaTrzba = val; return this; }

        public EETRequestHelper SetCertifikat(X509Certificate2 ACert, RSACryptoServiceProvider AKlic)
        {
            Data.Certifikat = ACert;
            Data.Klic = AKlic;
            return this;
        }

        /// <summary>
        /// A null ACertData returns the helper unchanged without error; otherwise a password is
        /// required before the PKCS#12 data is imported.
        /// </summary>
        public EETRequestHelper SetCertifikat(byte[] ACertData, String AHeslo)
        {

            if (ACertData != null)
            {
                if(AHeslo.ToStringDef("") == "")
                    throw new System.ArgumentException("Chyba zpracovnání P12 certifikátu - není zadáno heslo k certifikátu!");
                //nacti certifikat + klice v PKCS#12

                X509Certificate2Collection certificates = new X509Certificate2Collection();

                // Exportable is needed because the private key parameters are exported a few lines
                // later.
                certificates.Import(ACertData, AHeslo, X509KeyStorageFlags.Exportable);

                // If several entries carry a private key, each overwrites the previous one, so the
                // last such entry is kept.
                foreach (X509Certificate2 cert in certificates)
                {
                    if (cert.HasPrivateKey)
                    {
                        Data.Certifikat = cert;
                        RSAParameters rsaParam = cert.GetRSAPrivateKey().ExportParameters(true);

                        // The exported parameters are loaded into a new RSACryptoServiceProvider
                        // because Data.Klic has that type.
                        Data.Klic = new RSACryptoServiceProvider();
                        Data.Klic.ImportParameters(rsaParam);
                    }
                }

                // Throws when no imported entry supplied both a certificate and a key.
                if (Data.Klic == null || Data.Certifikat == null)
                    throw new System.ArgumentException("Chyba zpracovnání P12 certifikátu - klíč a/nebo certifikát není ani po zpracování dat dostupný!");
            }
            return this;
        }

        public EETRequestHelper SetCertifikat(String ACertSoubor, String AHeslo)
        {
            return SetCertifikat(System.IO.File.ReadAllBytes(ACertSoubor), AHeslo);
        }

        public EETRequestHelper SetRezim(EETSupport.EETRezimTrzby val) { Data.RezimTrzby = val; return this; }
        public EETRequestHelper SetDatumTrzby(DateTime val) { Data.DatumTrzby = val; return this; }
        public EETRequestHelper SetJePrvniZaslani(bool val) { Data.JePrvniZaslani = val; return this; }
        public EETRequestHelper SetJeOverovaciZprava(bool val) { Data.JeOverovaciZprava = val; return this; }
        public EETRequestHelper SetDicPoverujiciho(string val) { Data.DicPoverujiciho = val; return this; }
        public EETRequestHelper SetZakladDph0(double val) { Data.ZakladDph0 = val; return this; }
        public EETRequestHelper SetZakladDphZa(double val) { Data.ZakladDphZa = val; return this; }
        public EETRequestHelper SetDphZa(double val) { Data.DphZa = val; return this; }
        public EETRequestHelper SetZakladDphSn(double val) { Data.ZakladDphSn = val; return this; }
        public EETRequestHelper SetDphSn(double val) { Data.DphSn = val; return this; }
        public EETRequestHelper SetZakladDph3(double val) { Data.ZakladDph3 = val; return this; }
        public EETRequestHelper SetDph3(double val) { Data.Dph3 = val; return this; }
        public EETRequestHelper SetCestovniSluzba(double val) { Data.CestovniSluzba = val; return this; }
        public EETRequestHelper SetPouziteZboziZa(double val) { Data.PouziteZboziZa = val; return this; }
        public EETRequestHelper SetPouziteZboziSn(double val) { Data.PouziteZboziSn = val; return this; }
        public EETRequestHelper SetPouziteZbozi3(double val) { Data.PouziteZbozi3 = val; return this; }
        public EETRequestHelper SetUrceno_CerpaniZuctovani(double val) { Data.Urceno_CerpaniZuctovani = val; return this; }
        public EETRequestHelper SetCerpaniZuctovani(double val) { Data.CerpaniZuctovani = val; return this; }
        public EETRequestHelper SetBKP(byte[] val) { Data.RawBKP = val; return this; }

        /// <summary>
        /// Accepts the code as hex with optional dashes: after removing dashes it must be exactly
        /// 40 hex digits, case-insensitive, and becomes 20 bytes.
        /// </summary>
        public EETRequestHelper SetBKP(String val)
        {
            // The buffer is assigned before validation, so a call that throws leaves RawBKP as 20
            // zero bytes.
            Data.RawBKP = new byte[20];
            val = val.Replace("-", "");
            Regex r = new Regex(@"^[A-F0-9]{40}$");

            // The length is checked before the regex so a wrong length gets its own message.
            if (val.Length != 40)
                throw new ArgumentException("Chybná délka (<> 40) BKP kódu po odtranění pomlček: " + val);

            if (r.Matches(val.ToUpper()).Count == 0)
                throw new ArgumentException("Chybný formát BKP kódu, očekáván hexadecimální zápis: " + val);

            // Each byte comes from two characters; for i = 3 the substring at 6..7, e.g. "1B",
            // becomes 0x1B.
            for (int i = 0; i < 20; i++)
                Data.RawBKP[i] = Convert.ToByte(Convert.ToUInt32(val.Substring(i * 2, 2), 16));
            return this;
        }

        public EETRequestHelper SetPKP(byte[] val) { Data.RawPKP = val; return this; }
        /// <summary>
        /// The string must be Base64; Convert.FromBase64String throws FormatException otherwise.
        /// </summary>
        public EETRequestHelper SetPKP(String val) { Data.RawPKP = Convert.FromBase64String(val); return this; }

        /// <summary>
        /// Used only by ResendData, which calls it before SetCertifikat so the certificate lands in
        /// the replaced data object.
        /// </summary>
        private EETRequestHelper SetData(EETSupport.EETRequestData AData)
        {
            Data = AData;
            IsResend = true;
            return this;
        }

        protected EETSupport.EETRequest RegisterRequest()
        {
            return new EETSupport.EETRequest(Data);
        }

        /// <summary>
        /// A failure while building the request is stored in CatchedException and the response
        /// keeps its default ChybaKriticka result.
        /// </summary>
        public EETResponse SendData(EETSupport.EETPortal APortal = EETSupport.EETPortal.Produkcni)
        {
            EETResponse Result = new EETResponse();

            EETSupport.EETRequest sendingRequest;
            try
            {
                sendingRequest = RegisterRequest();
                sendingRequest.Portal = APortal;
            }
            catch (Exception e)
            {
                Result.CatchedException = e;
                return Result;
            }

            // Set before sending so a send that fails or is skipped reports a communication error;
            // ParseXML may raise it to OvereniOk or Uspech.
            Result.VysledekVolani = EETResponse.Vysledek.ChybaKomunikace;
            Result.DataPozadavku = sendingRequest.RequestData;


            // In Zjednoduseny mode the request is sent only when resending; otherwise nothing goes
            // out and the result stays ChybaKomunikace.
            if (Result.DataPozadavku.RezimTrzby != EETSupport.EETRezimTrzby.Zjednoduseny || IsResend)
                try
                {
                    Result.ParseXML(sendingRequest.SendRequest());
                    // Cleared after success as well as failure, so resending the same data object
                    // marks it as a repeated submission.
                    Result.DataPozadavku.JePrvniZaslani = false;
                }
                catch (Exception e)
                {
                    Result.CatchedException = e;
                    Result.DataPozadavku.JePrvniZaslani = false;
                }

            return Result;
        }

        /// <summary>
        /// Runs SendData on a thread-pool thread and completes the returned task with its response.
        /// </summary>
        public System.Threading.Tasks.Task<EETResponse> SendDataAsync(EETSupport.EETPortal APortal = EETSupport.EETPortal.Produkcni)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<EETResponse>();

            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                tcs.SetResult(SendData(APortal));
            });
            return tcs.Task;
        }

        /// <summary>
        /// Each overload creates a fresh helper, so the supplied data object is the one sent and
        /// updated.
        /// </summary>
        public static EETResponse ResendData(EETSupport.EETRequestData AData, X509Certificate2 ACert, RSACryptoServiceProvider AKlic, EETSupport.EETPortal APortal = EETSupport.EETPortal.Produkcni)
        {
            return new EETRequestHelper().SetData(AData).SetCertifikat(ACert, AKlic).SendData(APortal);
        }

        public static EETResponse ResendData(EETSupport.EETRequestData AData, byte[] ACertData, String AHeslo, EETSupport.EETPortal APortal = EETSupport.EETPortal.Produkcni)
        {
            return new EETRequestHelper().SetData(AData).SetCertifikat(ACertData, AHeslo).SendData(APortal);
        }

        public static EETResponse ResendData(EETSupport.EETRequestData AData, String ACertSoubor, String AHeslo, EETSupport.EETPortal APortal = EETSupport.EETPortal.Produkcni)
        {
            return new EETRequestHelper().SetData(AData).SetCertifikat(ACertSoubor, AHeslo).SendData(APortal);
        }

    }
}
