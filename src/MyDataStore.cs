/*
 * A lazily created singleton over a local SQLite file holding a BookShelf table of book IDs, a
 * type number and a time. The constructor reads a version number from a side text file. With no
 * file, it deletes any existing database, creates the table (retrying once after deleting again on
 * failure) and writes the version. An older version goes through UpdateDB. Each public method
 * opens its own SQLiteHelper, runs its queries, then closes the reader and connection, and changes
 * record BookShelfChangeTime.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using UnityEngine;

/// <summary>
/// 本地收藏特写等数据存储
/// </summary>
public class MyDataStore
{
    private static MyDataStore _instance;

    /// <summary>
    /// Realtime seconds at the last shelf change; an add of an existing pair without updateTime
    /// leaves it unchanged.
    /// </summary>
    public float BookShelfChangeTime;
    
    /// <summary>
    /// Schema version written to the version file; a stored value below it triggers UpdateDB.
    /// </summary>
    private int version = 1;
    
    /// <summary>
    /// Connection string form of the same file path held in iOSDataBasePath.
    /// </summary>
    private string SqlPath = "URI=file:" + System.IO.Path.Combine(AppConfig.DATA_PATH, "MyDataStore.db");
    public string iOSDataBasePath = System.IO.Path.Combine(AppConfig.DATA_PATH, "MyDataStore.db");
    
    private string VersionTextPath = System.IO.Path.Combine(AppConfig.DATA_PATH, "MyDataStoreVersion");
    
    private MyDataStore()
    {
        //检测数据库版本 
        int dbVersion = GetVersion();
        if (dbVersion == 0)
        {
            //从无到有
            //判断数据库文件是否存在，存在就删除 
            if (System.IO.File.Exists(iOSDataBasePath))
            {
                System.IO.File.Delete(iOSDataBasePath);
            }
            try
            {
                CreateDB();
                Debug.Log("创建成功");
            }
            catch (Exception e)
            {
                Debug.Log("创建有误，删除数据库后新建");
                if (System.IO.File.Exists(iOSDataBasePath))
                {
                    System.IO.File.Delete(iOSDataBasePath);
                }
                CreateDB();
                Debug.LogWarning(e);
            }

            SetVersion(version);
        }
        else if (dbVersion < version)
        {
            //更新
            UpdateDB(dbVersion);
            Debug.Log("更新数据库成功");
            //保存版本号
            SetVersion(version);
        }
    }

    public static MyDataStore Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new MyDataStore();
            }
            return _instance;
        }
    }

    public SQLiteHelper GetSQL()
    {
        return new SQLiteHelper(SqlPath);
    }

    /// <summary>
    /// Wraps a value in single quotes and doubles any inner quote, so a'b becomes 'a''b'; null
    /// becomes ''.
    /// </summary>
    private static string QuoteSql(string value)
    {
        return "'" + (value == null ? string.Empty : value.Replace("'", "''")) + "'";
    }

    /// <summary>
    /// Returns 0 when the version file is missing; otherwise the trimmed text goes through
    /// StringUtils.GetNumber.
    /// </summary>
    private int GetVersion()
    {
        if (!System.IO.File.Exists(VersionTextPath))
        {
            Debug.Log("MyDataStoreVersion，不存在");
            return 0;
        }

        System.IO.StreamReader strReader = new System.IO.StreamReader(VersionTextPath);
        string version = string.Empty;
        if (strReader != null)
        {
            version = strReader.ReadToEnd().Trim();
        }
        strReader.Close();
        strReader.Dispose();
        return StringUtils.GetNumber(version);
    }

    private void SetVersion(int v)
    {
        System.IO.StreamWriter str = new System.IO.StreamWriter(VersionTextPath, false);
        str.WriteLine(v + string.Empty);
        str.Close();
        str.Dispose();
    }

    private void UpdateDB(int from)
    {

    }

    //创建数据库
    private void CreateDB() 
    {
        SQLiteHelper sql = GetSQL();

        // id is an autoincrement key, and time is kept as text.
        SqliteDataReader reader = sql.CreateTable("BookShelf", new string[] { "id", "bookID", "type", "time" },
            new string[] { "integer PRIMARY KEY autoincrement", "varchar(32)", "INTEGER", "varchar(32)" });
        reader.Close();
        
        sql.CloseConnection();
    }

    /// <summary>
    /// 检测本地已经是否加入书架
    /// </summary>
    /// <param name="bookid"></param>
    /// <param name="type">检测是什么列表  0 诗单  1 特写</param>
    /// <returns></returns>
    public bool CheckAlreadyExistBookShelf(string bookid, int type)
    {
        SQLiteHelper sql = GetSQL();
        // bookid goes in quoted and type as a bare number; one matching row means the pair exists.
        SqliteDataReader reader = sql.ReadTable("BookShelf", new string[] {"id"}, new string[]{"bookID","type"}, new string[]{"=","="}, 
            new string[]{QuoteSql(bookid),"" + type},string.Empty);
        if (reader.Read())
        {
            reader.Close();
            sql.CloseConnection();
            return true;
        }
        else
        {
            reader.Close();
            sql.CloseConnection();
            return false;
        }
    }
    
    public void RemoveBookShelf(string bookid, int type)
    {
        SQLiteHelper sql = GetSQL();
        SqliteDataReader reader = sql.DeleteValuesAND("BookShelf", new string[]{"bookID","type"}, new string[]{"=","="}, 
            new string[] {QuoteSql(bookid),"" + type});
        reader.Close();
        sql.CloseConnection();
        BookShelfChangeTime = Time.realtimeSinceStartup;
    }
    
    public void AddBookShelf(string bookid, int type, bool updateTime = false)
    {
        SQLiteHelper sql = GetSQL();
        SqliteDataReader reader = sql.ReadTable("BookShelf", new string[] {"id"}, new string[]{"bookID","type"}, new string[]{"=","="}, 
            new string[]{QuoteSql(bookid),"" + type},string.Empty);
        if (reader.Read())
        {
            Debug.Log("该条目已经加入书架了,是否更新时间" + updateTime);
            if (updateTime)
            {
                //当创建时间更新
                int id = reader.GetInt32(reader.GetOrdinal("id"));
                // The new time is DateTime.Now.ToFileTime(), written as quoted text.
                sql.UpdateValues("BookShelf", new string[] { "time" }, 
                    new string[] { "'" + DateTime.Now.ToFileTime() + "'" }, "id", "=", "'" + id + "'");
                BookShelfChangeTime = Time.realtimeSinceStartup;
            }
        }
        else
        {
            // null lets SQLite assign the autoincrement id.
            sql.InsertValues("BookShelf", new string[] { "null", QuoteSql(bookid), "" + type, "'" + DateTime.Now.ToFileTime() + "'" });
            Debug.Log("加入书架成功");
            BookShelfChangeTime = Time.realtimeSinceStartup;
        }
        reader.Close();
        sql.CloseConnection();
    }

    public List<LocalDBBook> GetBookShelf()
    {
        List<LocalDBBook> list = new List<LocalDBBook>();
        SQLiteHelper sql = GetSQL();
        // Rows come back ordered by time, descending.
        SqliteDataReader reader = sql.ReadFullTable("BookShelf", " order by time desc");
        while (reader.Read())
        {
            LocalDBBook book = new LocalDBBook();
            book.id = reader.GetInt32(reader.GetOrdinal("id"));
            book.bookID = reader.GetString(reader.GetOrdinal("bookID"));
            book.type = reader.GetInt32(reader.GetOrdinal("type"));
            list.Add(book);
        }
        reader.Close();
        sql.CloseConnection();
        return list;
    }

    /// <summary>
    /// Adds three type-0 rows and one type-1 row; repeat calls leave them unchanged because
    /// AddBookShelf skips existing pairs.
    /// </summary>
    public void test()
    {
        AddBookShelf("3",0);
        AddBookShelf("5",0);
        AddBookShelf("7",0);
        AddBookShelf("8",1);
        SQLiteHelper sql = GetSQL();
        sql.CloseConnection();
    }
}
