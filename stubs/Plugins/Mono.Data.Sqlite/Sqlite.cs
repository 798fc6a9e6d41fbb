/*
 * Stand-in for Mono.Data.Sqlite (the SQLite provider that Unity ships): the few members that the
 * app's shelf store uses, handing on to Microsoft.Data.Sqlite. Mono's connection string form
 * "URI=file:<path>" becomes Data Source=<path>.
 */
using M = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public class SqliteConnection
    {
        readonly M.SqliteConnection _c;

        public SqliteConnection(string connectionString)
        {
            const string uri = "URI=file:";
            // A connection string without the URI=file: prefix is taken whole as the file path in
            // this stub, whereas Mono.Data.Sqlite parses it as key=value pairs such as Data
            // Source.
            string path = connectionString.StartsWith(uri) ? connectionString.Substring(uri.Length) : connectionString;
            _c = new M.SqliteConnection(new M.SqliteConnectionStringBuilder { DataSource = path }.ToString());
        }

        public void Open() { _c.Open(); }
        public void Close() { _c.Close(); }
        public SqliteCommand CreateCommand() { return new SqliteCommand(_c.CreateCommand()); }
    }

    public class SqliteCommand
    {
        readonly M.SqliteCommand _c;
        internal SqliteCommand(M.SqliteCommand c) { _c = c; }

        public string CommandText { get { return _c.CommandText; } set { _c.CommandText = value; } }
        public SqliteDataReader ExecuteReader() { return new SqliteDataReader(_c.ExecuteReader()); }
        public void Dispose() { _c.Dispose(); }
    }

    public class SqliteDataReader
    {
        readonly M.SqliteDataReader _r;
        internal SqliteDataReader(M.SqliteDataReader r) { _r = r; }

        public bool Read() { return _r.Read(); }
        public int GetOrdinal(string name) { return _r.GetOrdinal(name); }
        public int GetInt32(int i) { return _r.GetInt32(i); }
        public string GetString(int i) { return _r.GetString(i); }
        public void Close() { _r.Dispose(); }
    }
}
