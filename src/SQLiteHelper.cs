/*
 * Runs MyDataStore's statements on its SQLite database. Each method builds one statement from the
 * table and column names and the values it is given, which callers pass as SQL literals, and
 * returns the statement's reader.
 */
using Mono.Data.Sqlite;

public class SQLiteHelper
{
    private SqliteConnection _connection;
    private SqliteCommand _command;

    /// <summary>
    /// Opens the database named by a connection string such as "URI=file:&lt;path&gt;".
    /// </summary>
    public SQLiteHelper(string connectionString)
    {
        _connection = new SqliteConnection(connectionString);
        _connection.Open();
    }

    private SqliteDataReader ExecuteQuery(string queryString)
    {
        _command = _connection.CreateCommand();
        _command.CommandText = queryString;
        return _command.ExecuteReader();
    }

    public void CloseConnection()
    {
        if (_command != null)
        {
            _command.Dispose();
            _command = null;
        }
        if (_connection != null)
        {
            _connection.Close();
            _connection = null;
        }
    }

    public SqliteDataReader CreateTable(string tableName, string[] colNames, string[] colTypes)
    {
        string query = "CREATE TABLE " + tableName + " (" + colNames[0] + " " + colTypes[0];
        for (int i = 1; i < colNames.Length; i++)
        {
            query += ", " + colNames[i] + " " + colTypes[i];
        }
        return ExecuteQuery(query + ")");
    }

    public SqliteDataReader ReadFullTable(string tableName, string extra)
    {
        return ExecuteQuery("SELECT * FROM " + tableName + extra);
    }

    /// <summary>
    /// Selects the columns of the rows where every condition holds: colName[i] operation[i] colValue[i].
    /// </summary>
    public SqliteDataReader ReadTable(string tableName, string[] items, string[] colNames, string[] operations, string[] colValues, string extra)
    {
        return ExecuteQuery("SELECT " + string.Join(", ", items) + " FROM " + tableName + Where(colNames, operations, colValues) + extra);
    }

    public SqliteDataReader InsertValues(string tableName, string[] values)
    {
        return ExecuteQuery("INSERT INTO " + tableName + " VALUES (" + string.Join(", ", values) + ")");
    }

    public SqliteDataReader UpdateValues(string tableName, string[] colNames, string[] colValues, string key, string operation, string value)
    {
        string query = "UPDATE " + tableName + " SET " + colNames[0] + " = " + colValues[0];
        for (int i = 1; i < colNames.Length; i++)
        {
            query += ", " + colNames[i] + " = " + colValues[i];
        }
        return ExecuteQuery(query + " WHERE " + key + " " + operation + " " + value);
    }

    public SqliteDataReader DeleteValuesAND(string tableName, string[] colNames, string[] operations, string[] colValues)
    {
        return ExecuteQuery("DELETE FROM " + tableName + Where(colNames, operations, colValues));
    }

    private static string Where(string[] colNames, string[] operations, string[] colValues)
    {
        string where = " WHERE " + colNames[0] + " " + operations[0] + " " + colValues[0];
        for (int i = 1; i < colNames.Length; i++)
        {
            where += " AND " + colNames[i] + " " + operations[i] + " " + colValues[i];
        }
        return where;
    }
}
