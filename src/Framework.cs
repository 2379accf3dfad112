/*
 * Loads query definitions from a SQLite database and builds a filtered SELECT statement from them,
 * with caption lookups and request fields for the task that runs it. A ZZTrans is both the open
 * connection and a parameter dictionary. ZZRefx, ZZSQLStatement and ZZQLite write named values
 * into that dictionary, and every QueryRows.Open binds all values present at that moment. ZZRefx
 * resolves a definition code to a statement code and its filter mappings. ZZSQLStatement then
 * loads that statement's FROM text and columns into a ZZQLite, and ZZQLite.Make builds the final
 * SQL once the filters are added.
 */
using Dot.StreamObject;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ixlelin.Framework
{
    /// <summary>
    /// Base of a runnable task: the host fills the properties, then calls OnInit and then Process.
    /// </summary>
    public abstract class BBTask
    {
        public ZZLiveBlock ZZLiveBlock { get; set; }
        public ZZTrans Trans { get; set; }
        public string ZZLOGON_ID { get; set; }
        public string UID_CODE { get; set; }

        public virtual void OnInit()
        {
        }

        public abstract void Process();
    }

    public class ZZLiveBlock
    {
    }

    public class ZZDataPermission
    {
    }

    /// <summary>
    /// The open connection to DbName, with the parameter values that queries and filters add.
    /// </summary>
    public class ZZTrans : SqliteConnection
    {
        /// <summary>
        /// The constructor opens the connection, so a ZZTrans can run queries against the file
        /// named by dbName as soon as it exists.
        /// </summary>
        public ZZTrans(string dbName) : base("Data Source=" + dbName)
        {
            DbName = dbName;
            Open();
        }

        public string DbName { get; }
        /// <summary>
        /// Entries are added or overwritten but never removed here, so values set for earlier
        /// queries stay bound to later ones on the same connection.
        /// </summary>
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();
    }

    public class QueryRows
    {
        private ZZTrans _Trans;
        private SqliteDataReader _Reader;

        public QueryRows(ZZTrans trans)
        {
            _Trans = trans;
        }

        public string CommandText { get; set; }
        public bool EOF { get; set; }
        public object this[int index] { get { return _Reader.GetValue(index); } }

        /// <summary>
        /// Binds every entry of the shared Parameters dictionary and then steps to the first row,
        /// so EOF is already true after Open when the query returns nothing.
        /// </summary>
        public void Open()
        {
            SqliteCommand command = new SqliteCommand(CommandText, _Trans);
            command.Parameters.AddRange(_Trans.Parameters.Select(p => new SqliteParameter(p.Key, p.Value)));
            _Reader = command.ExecuteReader();
            MoveNext();
        }

        public void MoveNext()
        {
            EOF = !_Reader.Read();
        }
    }

    public class ZZMapping
    {
        public string ACCESS_TABLE_NAME { get; set; }
        public string ACCESS_COLUMN_NAME { get; set; }
        public string TABLE_NAME { get; set; }
        public string COLUMN_NAME { get; set; }
    }

    /// <summary>
    /// Reads the query definition UGET_CODE: its SQL statement's code and its filter mappings.
    /// </summary>
    public class ZZRefx
    {
        public string UGET_CODE { get; set; }
        public ZZTrans Trans { get; set; }
        public string USQL_CODE { get; set; }
        public List<ZZMapping> Ref_Mapping { get; } = new List<ZZMapping>();

        public void Refx()
        {
            // The code goes into the shared dictionary, and both queries below pick it up from
            // there.
            Trans.Parameters["@UGET_CODE"] = UGET_CODE;
            QueryRows rows = new QueryRows(Trans) { CommandText = "SELECT USQL_CODE FROM ZZREFX WHERE UGET_CODE = @UGET_CODE" };
            rows.Open();
            // Reads the first row without checking EOF, so a ZZREFX row for UGET_CODE must exist.
            USQL_CODE = rows[0].ToString();
            rows = new QueryRows(Trans) { CommandText = "SELECT ACCESS_TABLE_NAME, ACCESS_COLUMN_NAME, TABLE_NAME, COLUMN_NAME FROM ZZREFX_MAPPING WHERE UGET_CODE = @UGET_CODE ORDER BY SEQ" };
            // Mappings are appended in SEQ order, and since Ref_Mapping is not cleared, a second
            // call adds them again.
            for (rows.Open(); !rows.EOF; rows.MoveNext())
            {
                Ref_Mapping.Add(new ZZMapping { ACCESS_TABLE_NAME = rows[0].ToString(), ACCESS_COLUMN_NAME = rows[1].ToString(), TABLE_NAME = rows[2].ToString(), COLUMN_NAME = rows[3].ToString() });
            }
        }
    }

    public class ZZSQLStatement
    {
        public ZZTrans Trans { get; set; }
        public ZZLiveBlock ZZLiveBlock { get; set; }
        public string UID_CODE { get; set; }
        public ZZQLite oZZQLite { get; set; }

        public void Process(string usqlCode)
        {
            Trans.Parameters["@USQL_CODE"] = usqlCode;
            QueryRows rows = new QueryRows(Trans) { CommandText = "SELECT FROM_TEXT FROM ZZSQL WHERE USQL_CODE = @USQL_CODE" };
            rows.Open();
            // The new ZZQLite shares this Trans, so its filter parameters land in the same
            // dictionary the finished statement is run with.
            oZZQLite = new ZZQLite { Trans = Trans, FROM_TEXT = rows[0].ToString() };
            rows = new QueryRows(Trans) { CommandText = "SELECT NAME, CAPTION FROM ZZSQL_COLUMN WHERE USQL_CODE = @USQL_CODE ORDER BY SEQ" };
            for (rows.Open(); !rows.EOF; rows.MoveNext())
            {
                oZZQLite.AttributeMappings.Add(new AttributeMapping { Name = rows[0].ToString(), Caption = rows[1].ToString() });
            }
        }
    }

    public class ZZQLite
    {
        private List<string> _Where = new List<string>();

        public ZZLiveBlock ZZLiveBlock { get; set; }
        public ZZTrans Trans { get; set; }
        public string FROM_TEXT { get; set; }
        public List<AttributeMapping> AttributeMappings { get; } = new List<AttributeMapping>();
        public string SQLStatement { get; set; }

        public void AddXWhereClause(string table, string column, string value)
        {
            // Null or empty values add no condition, so a request field that XRequest returns as
            // "" leaves that column unfiltered.
            if (!string.IsNullOrEmpty(value))
            {
                // The name comes from the dictionary's size: with @UGET_CODE and @USQL_CODE
                // already present, the first filter gets @p2 and the next gets @p3.
                string name = "@p" + Trans.Parameters.Count;
                Trans.Parameters[name] = value;
                // Table and column go into the SQL text as given; only the value is passed as a
                // parameter.
                _Where.Add(table + "." + column + " = " + name);
            }
        }

        public void Make()
        {
            // Call Make after every AddXWhereClause. For example, names A and B, FROM_TEXT T and
            // one filter on T.X give "SELECT A, B FROM T WHERE T.X = @p2".
            SQLStatement = "SELECT " + string.Join(", ", AttributeMappings.Select(m => m.Name)) + " FROM " + FROM_TEXT;
            if (_Where.Count > 0)
            {
                SQLStatement += " WHERE " + string.Join(" AND ", _Where);
            }
        }
    }

    public class ZZCaptions
    {
        private ZZTrans _Trans;

        public ZZLiveBlock ZZLiveBlock { get; set; }
        public string DbName { get; set; }

        public string Caption(string key)
        {
            // Looks the key up under an empty UID_CODE.
            return Caption("", key);
        }

        public string Caption(string uidCode, string key)
        {
            // ZZCaptions opens its own connection to DbName on the first call and reuses it
            // afterwards.
            _Trans ??= new ZZTrans(DbName);
            _Trans.Parameters["@UID_CODE"] = uidCode;
            _Trans.Parameters["@CAPTION_KEY"] = key;
            QueryRows rows = new QueryRows(_Trans) { CommandText = "SELECT CAPTION FROM ZZCAPTION WHERE UID_CODE = @UID_CODE AND CAPTION_KEY = @CAPTION_KEY" };
            rows.Open();
            // With no matching row the key itself is returned, so a key TOTAL with no caption
            // comes back as TOTAL.
            return rows.EOF ? key : rows[0].ToString();
        }
    }
}

namespace Ixlelin.Framework.Util
{
    /// <summary>
    /// The fields of the current request, which the host fills.
    /// </summary>
    public static class ZZGeneral
    {
        public static Dictionary<string, string> Request { get; } = new Dictionary<string, string>();

        public static string XRequest(string name)
        {
            // A missing field gives "" rather than null.
            return Request.GetValueOrDefault(name, "");
        }
    }

    public static class ZZTrace
    {
        public static void Debug(string fileName, string message)
        {
            // fileName becomes the trace category of the message.
            Trace.WriteLine(message, fileName);
        }
    }

    public class XConvert
    {
        public ZZLiveBlock ZZLiveBlock { get; set; }
        public ZZTrans Trans { get; set; }
    }
}
