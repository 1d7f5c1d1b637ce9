using System.Text;

namespace TorteFen;

/// <summary>Specification of export of values into CSV</summary>
public struct CSVExportSettings
{
	/// <summary>
	/// Every setting keeps a nullable backing field, because default(CSVExportSettings) skips any
	/// constructor. The getters then supply the defaults: ';', '.', '"', true, UTF-8 and ':'.
	/// </summary>
	char? _ValuesDivider;
	/// <summary>Char that divides each value. For example in row "one; two, 3; " I have one value = "one", second = " two, 3" and last one = " ".
	/// Default setting is ';'</summary>
	public char ValuesDivider
	{
		get => _ValuesDivider ?? ';';
		set => _ValuesDivider = value;
	}
	char? _DecimalSeparator;
	/// <summary>Char(string) use as separator of decimal numbers. Default setting is '.' for example '500.01'</summary>
	public char DecimalSeparator
	{
		get => _DecimalSeparator ?? '.';
		set => _DecimalSeparator = value;
	}
	char? _QuotingChar;
	/// <summary>Char(string) use as start and end of each value that countain CSV spec characters (example decimal dot '.') 
	/// e.g. exported value 23.11 will look like "23.11". Only value that contain special char will be quoted.</summary>
	public char QuotingChar
	{
		get => _QuotingChar ?? '"';
		set => _QuotingChar = value;
	}
	char? _RowHeaderStartChar;
	/// <summary>If not null it will set at the begining of each row tag that indicates what is it.
	/// By default Ordinary row tat is row with value "OR". If <see cref="AddRowHeader"/>=true,
	/// it will set zero char '\0' as start char</summary>
	public char? RowHeaderStartChar
	{
		// This one has no default, so it stays null until it is set.
		get => _RowHeaderStartChar;
		set => _RowHeaderStartChar = value;
	}
	bool? _AddRowHeader;
	/// <summary>Output CSV will contain first line with export settings. This can be used in import tool to correctly choose settings</summary>
	public bool AddRowHeader
	{
		get => _AddRowHeader ?? true;
		set => _AddRowHeader = value;
	}
	Encoding? _FileEncoding;
	/// <summary>Default encoding is UTF8</summary>
	public Encoding FileEncoding
	{
		get => _FileEncoding ?? Encoding.UTF8;
		set => _FileEncoding = value;
	}
	char? _HeaderValuesDivider;
	internal char HeaderValuesDivider
	{
		get => _HeaderValuesDivider ?? ':';
		set => _HeaderValuesDivider = value;
	}
	CSVExportValueQuotting? _QuottingBehavior;
	/// <summary>Value quoting behavior used when instance is created without export settings. 
	/// When instance is created without export setting <see cref="QuotingChar"/> = '"</summary>
	public CSVExportValueQuotting QuottingBehavior
	{
		// When unset, this falls back to the enum value zero.
		get => _QuottingBehavior ?? default;
		set => _QuottingBehavior = value;
	}
}
