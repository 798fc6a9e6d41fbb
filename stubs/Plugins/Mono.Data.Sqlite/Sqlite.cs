/*
 * Stand-in for Mono.Data.Sqlite (the SQLite provider that Unity ships): the few types that the
 * app's shelf store uses, handing on to Microsoft.Data.Sqlite. Mono's connection string form
 * "URI=file:<path>" becomes Data Source=<path>. A command runs each execution as a fresh
 * Microsoft command, so one command object may run again while its last reader is still open,
 * and SQLite's errors come out as this namespace's SqliteException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using M = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection : IDisposable
    {
        internal readonly M.SqliteConnection inner;

        public SqliteConnection(string connectionString)
        {
            ConnectionString = connectionString;
            var b = new M.SqliteConnectionStringBuilder();
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                string p = part.Trim();
                int eq = p.IndexOf('=');
                if (p.StartsWith("URI=file:", StringComparison.OrdinalIgnoreCase)) b.DataSource = p.Substring("URI=file:".Length);
                else if (eq > 0) b[p.Substring(0, eq).Trim()] = p.Substring(eq + 1).Trim();
            }
            inner = new M.SqliteConnection(b.ConnectionString);
        }

        public string ConnectionString { get; private set; }
        public ConnectionState State { get { return inner.State; } }
        public void Open() { SqliteException.Run(() => { inner.Open(); return 0; }); }
        public void Close() { inner.Close(); }
        public void Dispose() { inner.Dispose(); }
        public SqliteCommand CreateCommand() { return new SqliteCommand(null, this); }
    }

    public class SqliteCommand : IDisposable
    {
        public SqliteCommand() { Parameters = new SqliteParameterCollection(); }
        public SqliteCommand(string commandText) : this() { CommandText = commandText; }
        public SqliteCommand(string commandText, SqliteConnection connection) : this(commandText) { Connection = connection; }

        public string CommandText { get; set; }
        public SqliteConnection Connection { get; set; }
        public SqliteParameterCollection Parameters { get; private set; }

        M.SqliteCommand Build()
        {
            if (Connection == null) throw new InvalidOperationException("SqliteCommand has no connection");
            var c = new M.SqliteCommand(CommandText ?? "", Connection.inner);
            foreach (SqliteParameter p in Parameters.list) c.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            return c;
        }

        public SqliteDataReader ExecuteReader()
        {
            M.SqliteCommand c = Build();
            try { return SqliteException.Run(() => new SqliteDataReader(c.ExecuteReader(), c)); }
            catch { c.Dispose(); throw; }
        }

        public int ExecuteNonQuery()
        {
            using (M.SqliteCommand c = Build()) return SqliteException.Run(c.ExecuteNonQuery);
        }

        public object ExecuteScalar()
        {
            using (M.SqliteCommand c = Build()) return SqliteException.Run(c.ExecuteScalar);
        }

        public void Cancel() { }
        public void Dispose() { }
    }

    public class SqliteParameter
    {
        public SqliteParameter() { }
        public SqliteParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class SqliteParameterCollection
    {
        internal readonly List<SqliteParameter> list = new List<SqliteParameter>();
        public int Count { get { return list.Count; } }
        public int Add(SqliteParameter parameter) { list.Add(parameter); return list.Count - 1; }
        public SqliteParameter AddWithValue(string parameterName, object value)
        {
            var p = new SqliteParameter(parameterName, value);
            list.Add(p);
            return p;
        }
        public void Clear() { list.Clear(); }
    }

    public class SqliteDataReader : IDisposable
    {
        readonly M.SqliteDataReader _r;
        readonly M.SqliteCommand _command;

        internal SqliteDataReader(M.SqliteDataReader reader, M.SqliteCommand command) { _r = reader; _command = command; }

        public bool Read() { return SqliteException.Run(_r.Read); }
        public bool HasRows { get { return _r.HasRows; } }
        public bool IsClosed { get { return _r.IsClosed; } }
        public int FieldCount { get { return _r.FieldCount; } }
        public int RecordsAffected { get { return _r.RecordsAffected; } }
        public string GetName(int i) { return _r.GetName(i); }
        public int GetOrdinal(string name) { return _r.GetOrdinal(name); }
        public bool IsDBNull(int i) { return _r.IsDBNull(i); }
        public object GetValue(int i) { return _r.GetValue(i); }
        public string GetString(int i) { return _r.GetString(i); }
        public int GetInt32(int i) { return _r.GetInt32(i); }
        public long GetInt64(int i) { return _r.GetInt64(i); }
        public double GetDouble(int i) { return _r.GetDouble(i); }
        public object this[int i] { get { return _r[i]; } }
        public object this[string name] { get { return _r[name]; } }

        public void Close()
        {
            _r.Dispose();
            _command.Dispose();
        }
        public void Dispose() { Close(); }
    }

    /// <summary>An error that SQLite reports; ErrorCode is SQLite's result code.</summary>
    public class SqliteException : DbException
    {
        readonly int _code;
        public SqliteException(string message, Exception inner, int errorCode) : base(message, inner) { _code = errorCode; }
        public override int ErrorCode { get { return _code; } }

        internal static T Run<T>(Func<T> f)
        {
            try { return f(); }
            catch (M.SqliteException e) { throw new SqliteException(e.Message, e, e.SqliteErrorCode); }
        }
    }
}
