/*
 * Stands in for System.Data.OleDb.OleDbDataAdapter and OleDbDataReader (SQL Server OLE DB provider,
 * not implemented on Mono): Fill and Update run through an OdbcDataAdapter built from the OleDb
 * commands; the reader hands on an OdbcDataReader.
 */
using System.Data.Odbc;

namespace System.Data.OleDb
{
    /// <summary>
    /// Fill and Update build a new OdbcDataAdapter from the OleDb commands on each call; after
    /// Fill, the columns are renamed to the spelling used in the select statement through
    /// SqlDialect.ColumnName, and the reader's GetName does the same.
    /// </summary>
    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
            : this(new OleDbCommand(selectCommandText, selectConnection))
        {
        }

        public OleDbCommand SelectCommand { get; set; }

        public OleDbCommand InsertCommand { get; set; }

        /// <summary>Adds the result's rows to the data set's first table (named "Table", made when missing).</summary>
        public int Fill(DataSet dataSet)
        {
            int before = dataSet.Tables.Count;
            using (OdbcDataAdapter da = new OdbcDataAdapter(SelectCommand.ToOdbc(false)))
            {
                try
                {
                    int rows = da.Fill(dataSet);
                    for (int i = before; i < dataSet.Tables.Count; i++)
                        NameColumns(dataSet.Tables[i]);
                    return rows;
                }
                catch (OdbcException e) { throw new OleDbException(e); }
            }
        }

        public int Fill(DataTable dataTable)
        {
            bool newColumns = dataTable.Columns.Count == 0;
            using (OdbcDataAdapter da = new OdbcDataAdapter(SelectCommand.ToOdbc(false)))
            {
                try
                {
                    int rows = da.Fill(dataTable);
                    // Only a table that had no columns before the fill is renamed, so columns the
                    // caller already set keep their names.
                    if (newColumns)
                        NameColumns(dataTable);
                    return rows;
                }
                catch (OdbcException e) { throw new OleDbException(e); }
            }
        }

        // the columns' names as the statement spells them
        private void NameColumns(DataTable table)
        {
            foreach (DataColumn c in table.Columns)
            {
                string name = SqlDialect.ColumnName(SelectCommand.CommandText, c.ColumnName);
                if (name != c.ColumnName)
                    c.ColumnName = name;
            }
        }

        /// <summary>Runs the insert command once for each added row, its parameters taken from the row's source columns.</summary>
        public int Update(DataTable dataTable)
        {
            using (OdbcDataAdapter da = new OdbcDataAdapter())
            {
                if (InsertCommand != null)
                    da.InsertCommand = InsertCommand.ToOdbc(true);
                try { return da.Update(dataTable); }
                catch (OdbcException e) { throw new OleDbException(e); }
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private readonly OdbcDataReader reader;
        private readonly string sql;

        internal OleDbDataReader(OdbcDataReader reader, string sql)
        {
            this.reader = reader;
            this.sql = sql;
        }

        public int FieldCount
        {
            get { return reader.FieldCount; }
        }

        public object this[int i]
        {
            get { return reader[i]; }
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public string GetName(int i)
        {
            return SqlDialect.ColumnName(sql, reader.GetName(i));
        }

        public bool Read()
        {
            try { return reader.Read(); }
            catch (OdbcException e) { throw new OleDbException(e); }
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
