/*
 * Stands in for System.Data.OleDb.OleDbParameter, OleDbParameterCollection and OleDbType (SQL Server
 * OLE DB provider, not implemented on Mono). Parameters are positional ("?" in the statement), as
 * with OLE DB; each one is handed on as an OdbcParameter of the matching ODBC type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Binary = 128,
        Date = 7,
        Integer = 3,
        VarChar = 200,
    }

    public sealed class OleDbParameter
    {
        private OleDbType? type;

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OleDbParameter(string name, OleDbType dbType)
        {
            ParameterName = name;
            type = dbType;
        }

        public OleDbParameter(string name, OleDbType dbType, int size, string sourceColumn) : this(name, dbType)
        {
            Size = size;
            SourceColumn = sourceColumn;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }

        public int Size { get; set; }

        /// <summary>Kept for the callers that set it; the ODBC parameter takes its scale from the value.</summary>
        public byte Scale { get; set; }

        public string SourceColumn { get; set; }

        internal OdbcParameter ToOdbc(bool forAdapter)
        {
            OdbcParameter p = new OdbcParameter { ParameterName = ParameterName };
            if (type.HasValue)
            {
                switch (type.Value)
                {
                    case OleDbType.Binary: p.OdbcType = OdbcType.VarBinary; break;
                    case OleDbType.Date: p.OdbcType = OdbcType.DateTime; break;
                    case OleDbType.Integer: p.OdbcType = OdbcType.Int; break;
                    case OleDbType.VarChar: p.OdbcType = OdbcType.VarChar; break;
                }
            }
            if (Size > 0)
                p.Size = Size;
            if (forAdapter && !string.IsNullOrEmpty(SourceColumn))
                p.SourceColumn = SourceColumn;
            else
                p.Value = Value;
            return p;
        }
    }

    public sealed class OleDbParameterCollection : IEnumerable
    {
        private readonly List<OleDbParameter> items = new List<OleDbParameter>();

        public int Count
        {
            get { return items.Count; }
        }

        public OleDbParameter Add(OleDbParameter value)
        {
            items.Add(value);
            return value;
        }

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            return Add(new OleDbParameter(parameterName, value));
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
