/*
 * Loads a database table or query result into a DataTable, tracks inserts, edits and deletes, and
 * writes them back as generated SQL statements through PohodaDB. DBLoadTable builds its select
 * from SQLTableName, SQLWhereStatement and SQLSelectStatement, while DBLoadSQL runs a given query.
 * Both reset the table's state, record the created columns in FLoadedColumns and decrypt encrypted
 * string fields through LoadRows. DBSaveTable passes each Added or Modified row to SaveRow, then
 * issues one delete for the keys gathered by OnRowDeleting and OnRowDeleted, then accepts every
 * row that didn't fail. Only columns in FLoadedColumns are written, so columns added after a load
 * are never saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using TorteFen;
using System.Threading.Tasks;

[DesignTimeVisible (true)]
[ToolboxItem (true)]
public class alnenexDataTable: DataTable 
{
	public enum TableOperation {Edit, Insert, Delete};
	public string SQLTableName {get; set;}
	public string SQLWhereStatement {get; set;}
	public string SQLSelectStatement {get; set;}
	public PohodaDB Database {get; set;}
	/// <summary>
	/// Each entry pairs the failed operation with the row's key value, or for deletes with an array
	/// of every pending key; it is cleared at the start of each save and load.
	/// </summary>
	public List<KeyValuePair<TableOperation,object>> SaveFailures { get; private set; }
	public List<string> EncryptedFieldNames { get; private set; }
	/// <summary>
	/// Key values of deleted rows that already existed in the database, waiting for the next delete
	/// statement.
	/// </summary>
	private List<object> FDeletedIDs;
	private List<DataColumn> FLoadedColumns;
	public bool SQLTablePKAutoincDB { get; set; } = false;
	public bool SimpleInserting { get; set; } = true;
  public Object Tag {get; set;}
	/// <summary>
	/// Holds the key between OnRowDeleting and OnRowDeleted, because a deleted row's current values
	/// can no longer be read.
	/// </summary>
	private Object FToDelete = null;

	public alnenexDataTable()
  {
    SaveFailures = new List<KeyValuePair<TableOperation,object>>();
    EncryptedFieldNames = new List<string>();
    FDeletedIDs = new List<object>();
    FLoadedColumns = new List<DataColumn>();
		TableNewRow += AlnenexDataTable_TableNewRow;
  }

  /// <summary>
  /// For a database-generated single-column key, proposes the largest existing key plus one and
  /// uses the original version for deleted rows. For example, keys 3 and 7 plus a deleted row with
  /// key 9 give the new row 10, and an empty table gives 1. Any exception is ignored, and the key
  /// is then left unset.
  /// </summary>
  void AlnenexDataTable_TableNewRow(object ASender, DataTableNewRowEventArgs AArgs)
  {
    try
    {
      if ((SQLTablePKAutoincDB) && (SQLTableName.ToStringDef("") != "") && (PrimaryKey?.Length == 1))
      {
        if (Rows.Count == 0)
          AArgs.Row[PrimaryKey[0]] = 1;
        else
          AArgs.Row[PrimaryKey[0]] = Rows.OfType<DataRow>().Max(x => x[PrimaryKey[0], x.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default].ParseAsLong()) + 1;
      }
    }
    catch {}
  }

  public alnenexDataTable (PohodaDB ADatabase) : this()
  {
    Database = ADatabase;
  }


	protected override void OnRowDeleting (DataRowChangeEventArgs e)
  {
    // An Added row never reached the database, so it records nothing to delete.
    FToDelete = e.Row.RowState == DataRowState.Added ? null : e.Row[GetPKColumnName ()];
    base.OnRowDeleting (e);
  }

  protected override void OnRowDeleted (DataRowChangeEventArgs e)
  {
    try
    {
      if (FToDelete != null)
        FDeletedIDs.Add (FToDelete);
    }
    catch {}
    FToDelete = null;
   	base.OnRowDeleted (e);
  }

  public alnenexDataTable Clone ()
  {
    alnenexDataTable result = base.Clone () as alnenexDataTable;
    result.SQLSelectStatement = SQLSelectStatement;
    result.SQLTableName = SQLTableName;
    result.SQLWhereStatement = SQLWhereStatement;
    result.Database = Database;
    result.FToDelete = FToDelete;
    result.SaveFailures = new List<KeyValuePair<TableOperation,object>> (SaveFailures);
    result.EncryptedFieldNames.AddRange (EncryptedFieldNames);
    // The loaded columns are mapped by name to the clone's own column objects, because SaveRow
    // reads rows through DataColumn instances. Rows and pending deleted keys are not copied.
    result.FLoadedColumns.AddRange (FLoadedColumns.Select (c => result.Columns[c.ColumnName]));
    result.SQLTablePKAutoincDB = SQLTablePKAutoincDB;
    result.SimpleInserting = SimpleInserting;
    return result;
  }

  /// <summary>
  /// An argument overrides its property. An empty select list becomes "*" and an empty where clause
  /// is dropped, so table T with select "ID" and where "(A = 1)" gives "select ID from T where (A =
  /// 1)".
  /// </summary>
  string GetSQLSelectCommand (string ASelect = null, string AWhere = null)
  {
    return "select " + ((ASelect ?? SQLSelectStatement).ToStringDef ("") == "" ? "*" : ASelect ?? SQLSelectStatement) + " from " + SQLTableName + ((AWhere ?? SQLWhereStatement).ToStringDef ("") == "" ? "" : " where " + (AWhere ?? SQLWhereStatement));
  }

  string GetSQLUpdateCommandFmt ()
  {
    return "update " + SQLTableName + " set {0}  where (" + GetPKColumnName () + " = {1});";
  }

  string GetSQLInsertCommandFmt (bool AWithReturnValue = false)
  {
    // With a return value, the SQL Server OUTPUT clause returns the new value of the column named
    // by placeholder {2}.
    return "insert into " + SQLTableName + " ({0}) " + (AWithReturnValue ? " output INSERTED.{2} " : "") + " values ({1});";
  }

  string GetSQLDeleteCommandFmt ()
  {
    return "delete from " + SQLTableName + " where (" + GetPKColumnName () + " in ({0}));";
  }

  string GetPKColumnName ()
  {
    return GetPKColumn ().ColumnName;
  }

  /// <summary>
  /// Without exactly one key column, the first column stands in as the key for updates and deletes.
  /// </summary>
  DataColumn GetPKColumn ()
  {
     return ((PrimaryKey != null) && (PrimaryKey.Count () == 1) && 
      (PrimaryKey[0] != null)) ? PrimaryKey[0] : Columns[0];
  }

  /// <summary>
  /// A value whose text is empty is written as null. The checks run in order, so only columns that
  /// aren't numeric, bool or DateTime can reach the encryption branch. For example, bool true gives
  /// "1", and an unparseable DateTime is written as DateTime.MinValue.
  /// </summary>
  string FormatFieldValueForSQL (object AValue, Type ADataType, string AColumnName)
  {
    if (AValue.ToStringDef ("") == "") return "null";
    if ((ADataType == typeof (int)) || (ADataType == typeof (long)) || (ADataType == typeof (uint)) || (ADataType == typeof (ulong))) 
      return AValue.ToString ();
    if (ADataType == typeof (bool))
      return (bool) AValue ? "1" : "0";
    if ((ADataType == typeof (float)) || (ADataType == typeof (double)) || (ADataType == typeof (decimal)))
      return AValue.ParseAsDouble ().ToMSSQL ();
    if (ADataType == typeof (DateTime))
      return (AValue.ParseAsDateTime () ?? DateTime.MinValue).ToDateTimeMSSQL ();
    if ((EncryptedFieldNames.Count > 0) && (AColumnName.ToStringDef ("") != "") && (EncryptedFieldNames.Contains (AColumnName)))
      return AValue.ToString ().Encrypt ().ToStringMSSQL ();
    return AValue.ToString ().ToStringMSSQL ();
  }

  /// <summary>
  /// Builds a column list and a value list for Added rows, or "[col] = value" pairs for Modified
  /// rows, from the loaded columns that are not excluded. It returns true only when a key above
  /// zero comes back or exactly one row is affected.
  /// </summary>
  bool SaveRow (DataRow ARow, string[] AExcludedColumnNames)
  {
    if (AExcludedColumnNames == null)
      AExcludedColumnNames = new string[0];
    List<string> colNames = new List<string> ();
    List<string> colValues = new List<string> ();
    foreach (DataColumn col in FLoadedColumns)
    {
      if (AExcludedColumnNames.Contains (col.ColumnName))
        continue;
      // The database generates this key, so it is left out of inserts and updates.
      if ((SQLTablePKAutoincDB) && (SQLTableName.ToStringDef ("") != "") && (PrimaryKey?.Length == 1) && (PrimaryKey[0] == col))
        continue;
      var value = FormatFieldValueForSQL (ARow[col], col.DataType, col.ColumnName);
      if (ARow.RowState == DataRowState.Added)
      {
        colNames.Add ("[" + col.ColumnName + "]");
        colValues.Add (value);
      }
      else
        if (ARow.RowState == DataRowState.Modified)
        colValues.Add ("[" + col.ColumnName + "] = " + value);
    }
    bool result;
    string v;
    if (ARow.RowState == DataRowState.Added)
    {
      if ((SQLTablePKAutoincDB) && (SQLTableName.ToStringDef ("") != "") && (PrimaryKey?.Length == 1))
      {
        long iId = -1;
        if (SimpleInserting)
          iId = Database.sqlToOne (string.Format (GetSQLInsertCommandFmt (true), 
            colNames.JoinToString (","), colValues.JoinToString (","), PrimaryKey[0].ColumnName)).ParseAsLong ();
        else
        {
      		// Without OUTPUT, the new key is found by selecting the key where every non-null
      		// loaded column equals the inserted value. For example, Name 'A' and Qty 2 give "where
      		// ([Name] = 'A') and ([Qty] = 2)". If every value is null, iId stays -1 and the save
      		// fails.
      		if (Database.sqlUpdate (string.Format (GetSQLInsertCommandFmt (), 
            colNames.JoinToString (","), colValues.JoinToString (","))) == 1)
          {
            colValues.Clear ();
  		      foreach (DataColumn col in FLoadedColumns)
            {
              if (AExcludedColumnNames.Contains (col.ColumnName) || (PrimaryKey[0] == col))
                continue;
              v = FormatFieldValueForSQL (ARow[col], col.DataType, col.ColumnName);
              if (!v.IsInSetOfValues (new string[] {"null", "", "''"}))
                colValues.Add ("[" + col.ColumnName + "] = " + v);
            }
            if (colValues.Count > 0)
              iId = Database.sqlToOne (GetSQLSelectCommand (PrimaryKey[0].ColumnName, "(" + colValues.JoinToString (") and (") + ")")).ParseAsLong ();
          }
        }
        if (iId > 0)
        {
          // workaroud
          var duplicateRow = Rows.OfType<DataRow>().FirstOrDefault (x => (x.RowState != DataRowState.Deleted) && (x[PrimaryKey[0]].ParseAsLong () == iId) && (x != ARow));
          // Another row may hold the same key from the max-plus-one guess in TableNewRow. That
          // row's key is negated, for example 12 becomes -12, so that assigning iId below doesn't
          // clash with it.
          if (duplicateRow != null)
            duplicateRow[PrimaryKey[0]] = -iId;
          // workaroud
          ARow[PrimaryKey[0]] = iId;
        }

        result = (iId > 0);
      }
      else
        result = Database.sqlUpdate (GetSQLInsertCommandFmt (), 
          colNames.JoinToString (","), colValues.JoinToString (",")) == 1;
    }
    else
    if (ARow.RowState == DataRowState.Modified)
      result = Database.sqlUpdate (GetSQLUpdateCommandFmt (), 
        colValues.JoinToString (","), FormatFieldValueForSQL (ARow[GetPKColumnName ()], GetPKColumn ().DataType, GetPKColumn ().ColumnName)) == 1;
    else
      result = false;
    return result;
  }

	/// <summary>
	/// Returns false without changing any rows unless a database, a table name and loaded columns
	/// are present. The excluded column names are skipped in every insert and update.
	/// </summary>
	public bool DBSaveTable (params string[] AExcludedColumnNames)
  {
    SaveFailures.Clear ();
    List<DataRow> failedRows = new List<DataRow> ();
    if ((Database != null) && 
      (SQLTableName.ToStringDef ("") != "") && 
      (Columns.Count > 0) &&
      (FLoadedColumns.Count > 0))
    {
      // save updated rows
  		foreach (DataRow r in Rows.Cast<DataRow>().Where (r => r.RowState.IsInSetOfValues (DataRowState.Added, DataRowState.Modified)))
  		{
        if (!SaveRow (r, AExcludedColumnNames))
        {
         // RowState is read here while it still shows Added or Modified, before AcceptChanges runs
         // below.
         SaveFailures.Add (new KeyValuePair<TableOperation,object>
              (r.RowState == DataRowState.Added ? TableOperation.Insert : TableOperation.Edit, 
                r[GetPKColumnName ()]));
         failedRows.Add (r);
        }
      }
      // execute deleted commands
      if (FDeletedIDs.Count > 0)
      {
        List<string> IDsToDelete = new List<string> ();
  		  foreach (object id in FDeletedIDs)
        {
          // Every key is written as an SQL string literal, whatever its column type.
          if (id.ToStringDef ("") != "")
            IDsToDelete.Add (id.ToString ().ToStringMSSQL ());
        }
        int deletedCount = Database.sqlUpdate (GetSQLDeleteCommandFmt(), 
                     string.Join (",", IDsToDelete.ToArray()) );
  		  // A mismatch between affected rows and key count records a single Delete failure that
  		  // holds all pending keys.
  		  if (deletedCount != IDsToDelete.Count)
          SaveFailures.Add (new KeyValuePair<TableOperation,object> (TableOperation.Delete, FDeletedIDs.ToArray ()));
        // a failed command keeps the IDs for the next save
        if (deletedCount >= 0)
          FDeletedIDs.Clear ();
      }
      // failed rows stay changed for the next save
      foreach (DataRow r in Rows.Cast<DataRow>().Except (failedRows).ToArray ())
        r.AcceptChanges ();
      return SaveFailures.Count == 0;
    }
    return false;
  }



  /// <summary>
  /// Copies values by position, which matches because the columns were just created from the same
  /// source table in the same order.
  /// </summary>
  void LoadRows (DataTable ATable)
  {
 			foreach (DataRow r in ATable.Rows)
      {
        if (EncryptedFieldNames.Count > 0)
        {
            Object[] row = new Object[ATable.Columns.Count];
            for (int i = 0; i < ATable.Columns.Count; i++)
            {
              if (EncryptedFieldNames.Contains (ATable.Columns[i].ColumnName) && (ATable.Columns[i].DataType == typeof (string)) && (r[i] != null))
                row[i] = r[i].ToString ().Decrypt ();
              else
                row[i] = r[i];
            }
            Rows.Add (row);
        }
        else
          Rows.Add (r.ItemArray);
      }
  }

  /// <summary>
  /// The query is passed through string.Format with AParams before the unformatted overload runs.
  /// </summary>
  public Task<bool> DBLoadSQLAsync (string ASQLQuery, string[] APKFieldNames = null, params object[] AParams)
  {
    return DBLoadSQLAsync (string.Format (ASQLQuery, AParams), APKFieldNames);
  }

  public Task<bool> DBLoadSQLAsync (string ASQLQuery, params object[] AParams)
  {
    return DBLoadSQLAsync (string.Format (ASQLQuery, AParams), (string[]) null);
  }

  public async Task<bool> DBLoadSQLAsync (string ASQLQuery, string[] APKFieldNames = null)
  {
    var tcs = new TaskCompletionSource<bool>();
    // DBLoadSQL catches its own exceptions, so the result is always set. Rows are changed on a
    // thread-pool thread.
    System.Threading.ThreadPool.QueueUserWorkItem(delegate (Object o) { tcs.SetResult (DBLoadSQL (ASQLQuery, APKFieldNames));});
    return await tcs.Task;
  }

	public bool DBLoadSQL (string ASQLQuery, string[] APKFieldNames = null, params object[] AParams)
  {
    return DBLoadSQL (string.Format (ASQLQuery, AParams), APKFieldNames);
  }

	public bool DBLoadSQL (string ASQLQuery, params object[] AParams)
  {
    return DBLoadSQL (string.Format (ASQLQuery, AParams), (string[]) null);
  }

	public bool DBLoadSQL (string ASQLQuery, string[] APKFieldNames = null)
  {
    try
    {
      BeginLoadData ();
      // Clearing the table name makes DBSaveTable and the key proposal in TableNewRow inactive for
      // tables loaded from a query.
      SQLTableName = "";
      SQLSelectStatement = "";
      SQLWhereStatement = "";
      SaveFailures.Clear ();
      FLoadedColumns.Clear ();
      FDeletedIDs.Clear ();
      PrimaryKey = null;
      // Relations and the primary key are removed first, because columns that take part in them
      // can't be removed by Columns.Clear.
      ParentRelations.Clear ();
      Rows.Clear ();
      Columns.Clear ();
      if (Database.IsMDB ())
      {
        // For Access databases, the SQL Server collation clause is removed and UPPER and LOWER are
        // renamed to UCASE and LCASE.
        ASQLQuery = ASQLQuery.ReplaceCaseInsensitive ("COLLATE SQL_LATIN1_GENERAL_CP1251_CI_AS", "").ReplaceCaseInsensitive ("UPPER", "UCASE").ReplaceCaseInsensitive ("LOWER", "LCASE");
      }
      DataTable dt;
      bool result = Database.sqlToDataTable (ASQLQuery, out dt, null) && (dt != null);
      if (result)
      {
        // create table structure
        foreach (DataColumn c in dt.Columns)
          FLoadedColumns.Add (Columns.Add (c.ColumnName, c.DataType));
        // load rows and create PK array
  		  LoadRows (dt);
        // Key names missing from the result are ignored, and if none match, the table has no
        // primary key.
        if ((APKFieldNames != null) && (APKFieldNames.Count () > 0))
        {
          List<DataColumn> l = new List<DataColumn> ();
          foreach (string s in APKFieldNames)
          {
            if (Columns.Contains (s))
              l.Add (Columns[s]);
          }
          if (l.Count > 0)
            PrimaryKey = l.ToArray ();
        }
      }
  		// Marks the loaded rows Unchanged, so they are not saved back as inserts.
  		AcceptChanges();
      EndLoadData ();
      return result;  
    } catch (Exception)
    {
      // On any exception the table may be left partly cleared, and the method returns false.
      EndLoadData ();
      return false;
    }
  }

  public async Task<bool> DBLoadTableAsync ()
  {
    var tcs = new TaskCompletionSource<bool>();
    // DBLoadTable has no catch of its own, so its exceptions reach the awaiting caller through
    // SetException.
    System.Threading.ThreadPool.QueueUserWorkItem(delegate (Object o) { try { tcs.SetResult (DBLoadTable ()); } catch (Exception e) { tcs.SetException (e); } });
    return await tcs.Task;
  }

  public Task<bool> DBLoadTableAsync (string ASQLTableName, string ASQLWhere = "", string ASQLSelect = "")
  {
    SQLTableName = ASQLTableName;
    SQLSelectStatement = ASQLSelect;
    SQLWhereStatement = ASQLWhere;
    return DBLoadTableAsync ();
  }

  public Task<bool> DBLoadTableAsync (PohodaDB ADatabase, string ASQLTableName, string ASQLWhere = "", string ASQLSelect = "")
  {
    Database = ADatabase;
    return DBLoadTableAsync (ASQLTableName, ASQLWhere, ASQLSelect);
  }

  public bool DBLoadTable ()
  {
    BeginLoadData ();
    SaveFailures.Clear ();
    FLoadedColumns.Clear ();
    PrimaryKey = null;
    Rows.Clear ();
    Columns.Clear ();
    DataTable dt;
    bool result = Database.sqlToDataTable (GetSQLSelectCommand (), out dt, null);
    if (result)
    {
      // create table structure
      foreach (DataColumn c in dt.Columns)
        FLoadedColumns.Add (Columns.Add (c.ColumnName, c.DataType));
      // create PK array 
      try
      {
        // The first column always becomes the key here, unlike DBLoadSQL. Failures while setting
        // it are ignored.
        PrimaryKey = new DataColumn[] {Columns[0]};
        if (SQLTablePKAutoincDB)
          Columns[0].AutoIncrement = true;
      }
      catch {}
      LoadRows (dt);
    }
    // Deletes that were pending before the reload are discarded.
    FDeletedIDs.Clear ();
		AcceptChanges();
    EndLoadData ();
    return result;
  }

  public bool DBLoadTable (string ASQLTableName, string ASQLWhere = "", string ASQLSelect = "")
  {
    SQLTableName = ASQLTableName;
    SQLSelectStatement = ASQLSelect;
    SQLWhereStatement = ASQLWhere;
    return DBLoadTable ();
  }

  public bool DBLoadTable (PohodaDB ADatabase, string ASQLTableName, string ASQLWhere = "", string ASQLSelect = "")
  {
    Database = ADatabase;
    return DBLoadTable (ASQLTableName, ASQLWhere, ASQLSelect);
  }

}
