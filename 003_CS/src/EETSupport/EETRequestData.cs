/*
 * Holds one sale's identifiers, amounts, date and raw codes, and turns them into other forms. BKP
 * bytes become five hyphen-joined groups of eight hex digits and PKP bytes become Base64.
 * GetEETinfo copies the data into an EETinfo, and ToString prints every public property through
 * reflection.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Text;
using System;
using TorteFen;

namespace EETSupport
{

	[Serializable]
	public class EETRequestData
	{

		/// <summary>
		/// Certifikat and Klic are NonSerialized fields, so binary serialization skips them, and
		/// ToString, which reads only properties, never prints them.
		/// </summary>
		[NonSerialized]
		public X509Certificate2 Certifikat;
		[NonSerialized]
		public RSACryptoServiceProvider Klic;

		public string DicPoplatnika { get; set; }
		public string IdProvozovny { get; set; }
		public string IdPokladny { get; set; }
		public string PoradoveCisloUctenky { get; set; }
		public double CelkovaTrzba { get; set; }
		public EETRezimTrzby RezimTrzby { get; set; }
		public DateTime DatumTrzby { get; set; }
		public bool JePrvniZaslani { get; set; }
		public bool JeOverovaciZprava { get; set; }
		public string DicPoverujiciho { get; set; }
		public double? ZakladDph0 { get; set; }
		public double? ZakladDphZa { get; set; }
		public double? DphZa { get; set; }
		public double? ZakladDphSn { get; set; }
		public double? DphSn { get; set; }
		public double? ZakladDph3 { get; set; }
		public double? Dph3 { get; set; }
		public double? CestovniSluzba { get; set; }
		public double? PouziteZboziZa { get; set; }
		public double? PouziteZboziSn { get; set; }
		public double? PouziteZbozi3 { get; set; }
		public double? Urceno_CerpaniZuctovani { get; set; }
		public double? CerpaniZuctovani { get; set; }

		public byte[] RawBKP
		{
			get;
			set;
		}
		public byte[] RawPKP
		{
			get;
			set;
		}
		public string FormatedBKP
		{
			get
			{
				// For example, 20 bytes give 40 hex characters, split 8-8-8-8-8; text of any other
				// length or with lowercase letters does not match and is returned unchanged.
				Regex rxBkp = new Regex(@"^([0-9A-F]{8})([0-9A-F]{8})([0-9A-F]{8})([0-9A-F]{8})([0-9A-F]{8})$");
				return rxBkp.Replace(RawBKP.ToHexString(), "$1-$2-$3-$4-$5");
			}
		}
		public string FormatedPKP
		{
			get
			{
				return Convert.ToBase64String(RawPKP);
			}
		}


		public EETinfo GetEETinfo()
		{
			// Both dates take DatumTrzby, null amounts become 0, the Sn figures fill Z1/D1 and the
			// Za figures fill Z2/D2; CestovniSluzba, PouziteZbozi* and the Cerpani amounts are not
			// copied.
			return new EETinfo
			{
				BKP = FormatedBKP,
				PKP = FormatedPKP,
				dateOfSend = DatumTrzby,
				dateOfSale = DatumTrzby,
				rezimEET = RezimTrzby,
				provozovna = IdProvozovny,
				pokladna = IdPokladny,
				cisloDokladu = PoradoveCisloUctenky,
				DICpoplatnika = DicPoplatnika,
				DICpoverujiciho = DicPoverujiciho,
				Z0 = ZakladDph0.GetValueOrDefault(),
				Z1 = ZakladDphSn.GetValueOrDefault(),
				D1 = DphSn.GetValueOrDefault(),
				Z2 = ZakladDphZa.GetValueOrDefault(),
				D2 = DphZa.GetValueOrDefault(),
				Z3 = ZakladDph3.GetValueOrDefault(),
				D3 = Dph3.GetValueOrDefault()
			};
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(base.ToString() + " = { ");
			foreach (var pi in GetType().GetProperties())
				sb.Append(pi.Name + " = '" + pi.GetValue(this, null).ToStringDef("<NULL>") + "', ");
			// Each property appends a trailing ", ", so the last two characters are cut before the
			// closing brace; this also evaluates FormatedBKP and FormatedPKP.
			return sb.ToString().Substring(0, sb.Length - 2) + " }";
		}

	}
}
