// Stand-in for the Jet OLE DB provider, which exists only on Windows: the System.Data.OleDb
// members that PriceDatabase calls, backed by an SQLite file (Mono.Data.Sqlite) at the connection
// string's Data Source. It accepts PriceDatabase's Jet SQL and answers with Jet's types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Boolean,
        Date,
        Double
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbParameter
    {
        public OleDbType OleDbType { get; set; }

        public object Value { get; set; }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
    }

    public class OleDbConnection
    {
        /// <summary>Dates are stored as sortable text, so that = and range comparisons hold.</summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public string ConnectionString { get; set; }

        internal SqliteConnection Sqlite { get; private set; }

        public void Open()
        {
            var dataSource = ConnectionString.Split(';')
                .Select(x => x.Split(new char[] { '=' }, 2))
                .First(x => x[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1];
            Sqlite = new SqliteConnection("Data Source=" + dataSource + ";Version=3");
            Sqlite.Open();
        }

        public void Close()
        {
            // Calling Close before Open throws here because Sqlite is still null, while the real
            // OleDbConnection.Close does nothing in that case.
            Sqlite.Close();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Sqlite.BeginTransaction());
        }

        /// <summary>
        /// Only the Tables schema: a row per table, with Jet's TABLE_NAME and TABLE_TYPE columns.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            // The schema and restrictions arguments are ignored, and every table in the file comes
            // back with TABLE_TYPE TABLE. The real call answers the named schema and filters its
            // rows by the restrictions.
            var table = new DataTable();
            table.Columns.Add("TABLE_NAME");
            table.Columns.Add("TABLE_TYPE");
            using (var command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", Sqlite))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    table.Rows.Add(reader.GetString(0), "TABLE");
                }
            }
            return table;
        }
    }

    public class OleDbTransaction
    {
        internal SqliteTransaction Sqlite { get; private set; }

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            Sqlite = transaction;
        }

        public void Commit()
        {
            Sqlite.Commit();
        }

        public void Rollback()
        {
            Sqlite.Rollback();
        }
    }

    public class OleDbCommand : IDisposable
    {
        public OleDbParameterCollection Parameters { get; private set; }

        private SqliteCommand _command;

        public OleDbCommand(string sql, OleDbConnection connection, OleDbTransaction transaction)
        {
            Parameters = new OleDbParameterCollection();
            // Jet's counter column becomes SQLite's integer primary key.
            _command = new SqliteCommand(Regex.Replace(sql, @"\bAUTOINCREMENT\b", "INTEGER", RegexOptions.IgnoreCase),
                connection.Sqlite, transaction != null ? transaction.Sqlite : null);
        }

        /// <summary>
        /// Binds the ? markers in order.
        /// </summary>
        internal SqliteCommand Prepare()
        {
            _command.Parameters.Clear();
            // OleDbType is never read, so each value is converted by its runtime type alone. The
            // real provider converts each value to the declared OleDbType.
            foreach (var parameter in Parameters)
            {
                object value = parameter.Value;
                if (value is DateTime)
                {
                    value = ((DateTime)value).ToString(OleDbConnection.DateFormat, CultureInfo.InvariantCulture);
                }
                else if (value is bool)
                {
                    value = (bool)value ? 1 : 0;
                }
                _command.Parameters.Add(new SqliteParameter() { Value = value });
            }
            return _command;
        }

        public int ExecuteNonQuery()
        {
            return Prepare().ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    public class OleDbDataAdapter : IDisposable
    {
        private OleDbCommand _command;

        public OleDbDataAdapter(OleDbCommand command)
        {
            _command = command;
        }

        public int Fill(DataTable table)
        {
            using (var reader = _command.Prepare().ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Every column is typed object and added anew, so a table that already has a
                    // column of that name throws. The real Fill types its columns and reuses
                    // columns that already exist.
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        values[i] = ToJet(reader.GetValue(i), reader.GetDataTypeName(i));
                    }
                    table.Rows.Add(values);
                }
            }
            return table.Rows.Count;
        }

        /// <summary>
        /// Jet's types: yesno as Boolean, counters and counts as Int32, dates as DateTime.
        /// </summary>
        private static object ToJet(object value, string declaredType)
        {
            DateTime date;
            if (value is DBNull)
            {
                return value;
            }
            if (string.Equals(declaredType, "yesno", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToInt64(value) != 0;
            }
            if (value is long)
            {
                return (int)(long)value;
            }
            if (value is string && DateTime.TryParseExact((string)value, OleDbConnection.DateFormat,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return value;
        }

        public void Dispose()
        {
        }
    }
}
