// Stands in for the helpdesk web service (/helpdesk/WebService.asmx) behind HelpdeskWS.WebService: runs the queries it is sent on its own SQLite database of work items.
using System;
using System.Data;
using System.Xml.Linq;
using Mono.Data.Sqlite;

namespace Servers.Helpdesk
{
    public class HelpdeskServer : IDisposable
    {
        public const string ServicePath = "/helpdesk/WebService.asmx";
        public const string Namespace = "http://alvovio.example/workflow/helpdesk/";

        readonly SqliteConnection db = new SqliteConnection("Data Source=:memory:");

        // The database lives in memory, filled from data/workitems.xml when the service starts.
        public HelpdeskServer(string dataDirectory)
        {
            db.Open();
            new SqliteCommand("CREATE TABLE workitem (number INTEGER NOT NULL, version INTEGER NOT NULL, comment TEXT, PRIMARY KEY (number, version))", db).ExecuteNonQuery();
            foreach (XElement item in XDocument.Load(Services.DataFile(dataDirectory, "workitems.xml")).Root.Elements("workitem"))
            {
                var insert = new SqliteCommand("INSERT INTO workitem (number, version, comment) VALUES (@number, @version, @comment)", db);
                insert.Parameters.AddWithValue("@number", (long)item.Attribute("number"));
                insert.Parameters.AddWithValue("@version", (long)item.Attribute("version"));
                insert.Parameters.AddWithValue("@comment", (string)item.Attribute("comment"));
                insert.ExecuteNonQuery();
            }
        }

        // Answers the rows of the query's result (at most maxRows) as table "Table" of a DataSet.
        public DataSet ExecuteQuery(string sql, int maxRows)
        {
            var table = new DataTable("Table");
            lock (db)
            {
                using (var command = new SqliteCommand(sql, db))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }
                    var values = new object[reader.FieldCount];
                    while (table.Rows.Count < maxRows && reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
            }
            var result = new DataSet("NewDataSet");
            result.Tables.Add(table);
            return result;
        }

        public void Dispose()
        {
            db.Dispose();
        }
    }
}
