namespace TorteFen;

/// <summary>Class pro DPH</summary>
public class cDPH
{
	/// <summary>Sazba DPH (např. 23)</summary>
	public decimal Sazba;
	/// <summary>Základ daně v CM</summary>
	public decimal Castka; // ZD
	/// <summary>Základ daně v cizí měně</summary>
	public decimal CastkaCM; // ZD
	/// <summary>DPH v CM</summary>
	public decimal DPH;
	/// <summary>DPH v cizí měně</summary>
	public decimal DPHCM;
}
