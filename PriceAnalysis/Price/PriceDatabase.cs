/*
 * Wraps an OLE DB connection to a Jet database file holding daily price tables whose names the
 * caller supplies. Connect must run before any query. Every command is created with the current
 * transaction, which BeginTransaction sets and CommitTransaction or RollbackTransaction clear.
 * AddData writes one row per timestamp and leaves rows already marked final untouched.
 * GetPriceDatas and GetLastDate read rows back. Table names are placed directly into the SQL text,
 * while row values go in as positional parameters.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace PriceAnalysis.Price
{
    public class PriceDatabase
    {
        private string _dbFullPath = string.Empty;
        /// <summary>
        /// Returns null when no path was given, which makes the Open call in Connect fail.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                if (_dbFullPath.Length == 0)
                {
                    return null;
                }
                return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _dbFullPath +
                    ";Persist Security Info=False";
            }
        }
        private bool _isOpened = false;
        /// <summary>
        /// Created by the first Connect and reused by later calls, so Close followed by Connect
        /// reopens the same object.
        /// </summary>
        private OleDbConnection _con = null;
        public OleDbConnection Connection { get { return _con; } }
        /// <summary>
        /// Null outside a transaction. Every command is built with it, so commands join an open
        /// transaction without further steps.
        /// </summary>
        private OleDbTransaction _trn = null;

        public PriceDatabase(string dbFullPath)
        {
            _dbFullPath = dbFullPath;
        }

        public void Connect()
        {
            try
            {
                if (_con == null)
                {
                    _con = new OleDbConnection();
                }
                // Any failure, including an empty path, is rethrown as a plain Exception with the
                // original as InnerException.
                _con.ConnectionString = ConnectionString;
                _con.Open();
                _isOpened = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Connect Error", ex);
            }
        }

        public DataTable ExecSql(string sql)
        {
            DataTable dt = new DataTable();
            // Runs the SQL text with no parameters, so any values must already be in the string.
            OleDbCommand com = new OleDbCommand(sql, _con, _trn);
            OleDbDataAdapter adapter = new OleDbDataAdapter(com);
            adapter.Fill(dt);
            adapter.Dispose();
            com.Dispose();

            return dt;
        }

        private DataTable ExecSql(string sql, OleDbParameter[] parameters)
        {
            DataTable dt = new DataTable();
            OleDbCommand com = new OleDbCommand(sql, _con, _trn);
            // OLE DB binds parameters to ? markers by position, not by name, so the array order
            // must follow the markers in the SQL.
            com.Parameters.AddRange(parameters);
            OleDbDataAdapter adapter = new OleDbDataAdapter(com);
            adapter.Fill(dt);
            adapter.Dispose();
            com.Dispose();

            return dt;
        }

        public bool ExecNonQuery(string sql)
        {
            OleDbCommand cmd = new OleDbCommand(sql, _con, _trn);
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            // Always returns true. A failing statement throws instead.
            return true;
        }

        private bool ExecNonQuery(string sql, OleDbParameter[] parameters)
        {
            OleDbCommand cmd = new OleDbCommand(sql, _con, _trn);
            cmd.Parameters.AddRange(parameters);
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            return true;
        }

        private static OleDbParameter CreateParameter(OleDbType type, object value)
        {
            OleDbParameter param = new OleDbParameter();
            param.OleDbType = type;
            param.Value = value;
            return param;
        }

        public void BeginTransaction()
        {
            try
            {
                // Uses _con, so Connect must have run first. The returned transaction is what
                // every later command is built with.
                _trn = _con.BeginTransaction();
            }
            catch (Exception ex)
            {
                throw new Exception("BeginTransaction Error", ex);
            }
        }

        public void CommitTransaction()
        {
            try
            {
                if (_trn != null)
                {
                    _trn.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("CommitTransaction Error", ex);
            }
            finally
            {
                // _trn is cleared even when Commit throws, so later commands run outside any
                // transaction.
                _trn = null;
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                if (_trn != null)
                {
                    _trn.Rollback();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("RollbackTransaction Error", ex);

            }
            finally
            {
                // As in CommitTransaction, _trn is cleared whether or not Rollback succeeds.
                _trn = null;
            }
        }

        public void Dispose()
        {
            // Closes only after a successful Connect. The connection object is kept, so Connect
            // can open it again.
            if (_con != null && _isOpened)
            {
                _con.Close();
                _isOpened = false;
            }
        }

        private DataTable GetSchemaTable()
        {
            // The restriction array holds catalog, schema, table name and table type. Only the
            // type is set, so the result lists all user tables but not views or system tables.
            return _con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
                                    new object[] { null, null, null, "TABLE" });//取得するスキーマを指定
        }

        public bool IsContainTable(string tableName)
        {
            DataTable dt = this.GetSchemaTable();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    // Matches the name against every column of the schema row, not just the table
                    // name column, ignoring case as Jet does.
                    if (string.Compare(dr[j].ToString(), tableName, true) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void CreateTable(string tableName)
        {
            // Creates an autonumber Id primary key, a Tm datetime, the doubles Lo, Hi, Op, Cl, Vol
            // and Adj, and an IsFinal yes/no flag. The statement fails if the table already
            // exists, so IsContainTable can be checked first.
            string sql = "CREATE TABLE " + tableName + "(" +
                "Id AUTOINCREMENT CONSTRAINT PrimaryKey PRIMARY KEY," +
                "Tm datetime," +
                "Lo double," +
                "Hi double," +
                "Op double," +
                "Cl double," +
                "Vol double," +
                "Adj double," +
                "IsFinal yesno)";
            ExecNonQuery(sql);
        }

        public int GetDataCount(string tableName, DateTime time, bool isFinal)
        {
            // Counts rows whose Tm equals the given time exactly and whose IsFinal matches. A row
            // at another time of day on the same date is not counted.
            string sql = "SELECT COUNT(*) AS Expr1 " +
            "FROM " + tableName + " " +//tablename 
            "WHERE " +
            "(((" + tableName +
            ".Tm)=?) " + //Date
           "And " +
           tableName + ".IsFinal = ?)";//isFinal

            DataTable dt = ExecSql(sql, new OleDbParameter[] {
                CreateParameter(OleDbType.Date, time),
                CreateParameter(OleDbType.Boolean, isFinal) });
            // COUNT always returns one row, so Rows[0] is present even when nothing matches.
            return (int)dt.Rows[0][0];
        }

        public void AddData(string tableName, PriceData data)
        {
            // Rows already flagged final are never overwritten. Once a timestamp has a final row,
            // later calls return without writing.
            if (GetDataCount(tableName, data.Tm, true) > 0)
            {
                return;
            }

            string sql;
            // A non-final row at that time is updated in place with the new values and flag. For
            // example, a provisional row later sent with IsFinal true becomes final, and further
            // calls for that time are then skipped.
            if (GetDataCount(tableName, data.Tm, false) > 0)
            {
                sql = "UPDATE " + tableName + " SET " +
                    "Lo = ?," +
                    "Hi = ?," +
                    "Op = ?," +
                    "Cl = ?," +
                    "Vol = ?," +
                    "Adj = ?," +
                    "IsFinal = ? " +
                    "WHERE (((" + tableName + ".Tm)=?))";
                // The WHERE clause matches only Tm, so every row at that time is rewritten; the
                // check above means none of them is final here. Tm goes last in the array because
                // its ? comes last in the statement.
                ExecNonQuery(sql, new OleDbParameter[] {
                    CreateParameter(OleDbType.Double, data.Lo),
                    CreateParameter(OleDbType.Double, data.Hi),
                    CreateParameter(OleDbType.Double, data.Op),
                    CreateParameter(OleDbType.Double, data.Cl),
                    CreateParameter(OleDbType.Double, data.Vol),
                    CreateParameter(OleDbType.Double, data.Adj),
                    CreateParameter(OleDbType.Boolean, data.IsFinal),
                    CreateParameter(OleDbType.Date, data.Tm) });
            }
            else
            {
                // No row exists at that time yet, so one is inserted and Id is left to the
                // autonumber.
                sql = "INSERT INTO " + tableName +
                " (Tm, Lo, Hi, Op, Cl, Vol, Adj, IsFinal) " +
                "VALUES " +
                "(?, ?, ?, ?, ?, ?, ?, ?)";
                ExecNonQuery(sql, new OleDbParameter[] {
                    CreateParameter(OleDbType.Date, data.Tm),
                    CreateParameter(OleDbType.Double, data.Lo),
                    CreateParameter(OleDbType.Double, data.Hi),
                    CreateParameter(OleDbType.Double, data.Op),
                    CreateParameter(OleDbType.Double, data.Cl),
                    CreateParameter(OleDbType.Double, data.Vol),
                    CreateParameter(OleDbType.Double, data.Adj),
                    CreateParameter(OleDbType.Boolean, data.IsFinal) });
            }
        }

        /// <summary>
        /// Same flow as the other AddData, but the stored IsFinal comes from the argument, and
        /// data.IsFinal is not used.
        /// </summary>
        public void AddData(string tableName, PriceData data, bool isFinal)
        {
            if (GetDataCount(tableName, data.Tm, true) > 0)
            {
                return;
            }

            string sql;
            if (GetDataCount(tableName, data.Tm, false) > 0)
            {
                sql = "UPDATE " + tableName + " SET " +
                    "Lo = ?," +
                    "Hi = ?," +
                    "Op = ?," +
                    "Cl = ?," +
                    "Vol = ?," +
                    "Adj = ?," +
                    "IsFinal = ? " +
                    "WHERE (((" + tableName + ".Tm)=?))";
                ExecNonQuery(sql, new OleDbParameter[] {
                    CreateParameter(OleDbType.Double, data.Lo),
                    CreateParameter(OleDbType.Double, data.Hi),
                    CreateParameter(OleDbType.Double, data.Op),
                    CreateParameter(OleDbType.Double, data.Cl),
                    CreateParameter(OleDbType.Double, data.Vol),
                    CreateParameter(OleDbType.Double, data.Adj),
                    CreateParameter(OleDbType.Boolean, isFinal),
                    CreateParameter(OleDbType.Date, data.Tm) });
            }
            else
            {
                sql = "INSERT INTO " + tableName +
                " (Tm, Lo, Hi, Op, Cl, Vol, Adj, IsFinal) " +
                "VALUES " +
                "(?, ?, ?, ?, ?, ?, ?, ?)";
                ExecNonQuery(sql, new OleDbParameter[] {
                    CreateParameter(OleDbType.Date, data.Tm),
                    CreateParameter(OleDbType.Double, data.Lo),
                    CreateParameter(OleDbType.Double, data.Hi),
                    CreateParameter(OleDbType.Double, data.Op),
                    CreateParameter(OleDbType.Double, data.Cl),
                    CreateParameter(OleDbType.Double, data.Vol),
                    CreateParameter(OleDbType.Double, data.Adj),
                    CreateParameter(OleDbType.Boolean, isFinal) });
            }
        }


        public List<PriceData> GetPriceDatas(string tableName, DateTime fromDate, DateTime toDate, bool isFinalOnly)
        {

            // Without the final-only filter, this is the plain date-range query.
            if (!isFinalOnly)
            {
                return GetPriceDatas(tableName, fromDate, toDate);
            }

            string sql = "SELECT * FROM " + tableName + " " +
            "WHERE (((" + tableName + ".Tm) >= ?)) And " +
                   "(((" + tableName + ".Tm) <= ?)) And " +
                          "(" + tableName + ".IsFinal = true) " +
            "ORDER BY " + tableName + ".Tm";

            // Both bounds are cut to midnight with .Date and compared inclusively. A row at
            // midnight on day D is returned when toDate falls on day D, but a row later that day
            // is not.
            return GetPriceDatasSub(sql, new OleDbParameter[] {
                CreateParameter(OleDbType.Date, fromDate.Date),
                CreateParameter(OleDbType.Date, toDate.Date) });
        }

        public List<PriceData> GetPriceDatas(string tableName, DateTime fromDate, DateTime toDate)
        {

            string sql = "SELECT * FROM " + tableName + " " +//tablename 
            "WHERE (((" + tableName + ".Tm) >= ?)) And" +//fromDate
           "(((" + tableName + ".Tm) <= ?)) " + //todate
            "ORDER BY " + tableName + ".Tm";

            return GetPriceDatasSub(sql, new OleDbParameter[] {
                CreateParameter(OleDbType.Date, fromDate.Date),
                CreateParameter(OleDbType.Date, toDate.Date) });
        }

        /// <summary>
        /// Runs the query and copies each row's columns into a new PriceData, keeping the Tm order.
        /// An empty result gives an empty list.
        /// </summary>
        private List<PriceData> GetPriceDatasSub(string sql, OleDbParameter[] parameters)
        {
            List<PriceData> retData = new List<PriceData>();

            DataTable dt = ExecSql(sql, parameters);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                PriceData data = new PriceData();
                DataRow row = dt.Rows[i];
                // Casts assume no NULL columns; a NULL field would throw InvalidCastException.
                data.Id = (int)row["Id"];
                data.Tm = (DateTime)row["Tm"];

                data.Lo = (double)row["Lo"];
                data.Hi = (double)row["Hi"];
                data.Op = (double)row["Op"];
                data.Cl = (double)row["Cl"];
                data.Vol = (double)row["Vol"];
                data.Adj = (double)row["Adj"];
                data.IsFinal = (bool)row["IsFinal"];

                retData.Add(data);
            }

            return retData;
        }

        public DateTime? GetLastDate(string tableName)
        {
            // MAX covers only final rows, so provisional rows never move the last date.
            string sql = "SELECT MAX(Tm) FROM " + tableName + " " +//tablename 
                        "WHERE (" + tableName + ".IsFinal = true)";
            DataTable dt = ExecSql(sql);

            if (dt.Rows.Count > 0)
            {
                // An aggregate returns one row even when no rows qualify, and its NULL arrives as
                // DBNull. The as cast turns that into null, so callers get null when there is no
                // final data.
                return dt.Rows[0][0] as DateTime?;
            }

            return null;
        }




    }
}
