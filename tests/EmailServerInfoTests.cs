/*
 * Drives the email server table components end to end against an in-process TDS server that
 * SqlClient connects to. One server and scratch directory are shared by the whole class, and each
 * test works in its own catalog so rows never leak between tests. Components run through Flow.Step
 * with a ConnectionString set plus per-test sets. Tests then check the returned path string and
 * the output variables the step writes into the same IData. Table seeds a catalog with three rows,
 * and the later steps in the same test read, update, search and delete those rows.
 */
using System;
using System.IO;
using System.Linq;
using GeneratedComponents.EmailServerInfo;
using LogicBase.Core;
using LogicBase.Components.Default.Security;
using LogicBase.Core.Data;
using Servers.Sql;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>Part 001 (jobs J07-J10) through the host's loader against the SQL Server replacement.</summary>
    public class EmailServerInfoTests : IClassFixture<EmailServerInfoTests.SqlServer>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class before the first test and disposes it after
        /// the last, so every test talks to the same running server.
        /// </summary>
        public sealed class SqlServer : IDisposable
        {
            /// <summary>
            /// A GUID in "N" format (32 hex digits, no hyphens) gives each run its own directory
            /// under the temp path.
            /// </summary>
            public readonly string Directory = Path.Combine(Path.GetTempPath(), "esi-" + Guid.NewGuid().ToString("N"));
            public readonly TdsServer Server;

            public SqlServer()
            {
                // The server is built with port 0; Conn reads the port back from Server.Port
                // rather than assuming one.
                Server = new TdsServer(0, Directory);
                Server.Start();
            }

            public void Dispose()
            {
                // The server is stopped before the directory it was given is deleted recursively.
                Server.Stop();
                System.IO.Directory.Delete(Directory, true);
            }
        }

        private readonly SqlServer sql;

        public EmailServerInfoTests(SqlServer sql)
        {
            this.sql = sql;
        }

        private string Conn(string catalog)
        {
            return "Data Source=127.0.0.1," + sql.Server.Port + ";Initial Catalog=" + catalog + ";User ID=sa;Password=pw";
        }

        private static string Step(IData data, string connection, string component, string sets)
        {
            // The component is named by assembly-qualified type, and the connection set always
            // comes before the caller's sets.
            return Flow.Step(data, "GeneratedComponents.EmailServerInfo." + component + ", GeneratedComponents.EmailServerInfo",
                "<set name=\"ConnectionString\">" + connection + "</set>" + sets);
        }

        private static EmailServerInfoObject Row(int id, string server, int? port, bool? ssl)
        {
            // Every column is derived from the id, so Row(2, ...) yields box2, user2 and pw2; the
            // protocol is always IMAP.
            return new EmailServerInfoObject { MailAccountID = id, EmailServerName = server, EmailMonitoredBoxName = "box" + id, EmailUserName = "user" + id, EmailPassword = "pw" + id, UseSSL = ssl, EmailServerProtocol = "IMAP", EmailServerPort = port };
        }

        private static string[] Names(IData data, string variable)
        {
            // Projects rows to "id:server" strings so order and content are compared in one
            // assertion; the cast throws if the variable holds anything but an
            // EmailServerInfoObject array.
            return ((EmailServerInfoObject[])data[variable]).Select(r => r.MailAccountID + ":" + r.EmailServerName).ToArray();
        }

        // A table with three rows (ids 1-3) in its own catalog.
        private IData Table(string catalog)
        {
            IData data = new DataHolder();
            // Row 3 has an upper-case server name, a null port and SSL flag, and (next line) a
            // null password, which the case-sensitive search and null-condition deletes rely on.
            var rows = new[] { Row(1, "mail.example.org", 993, true), Row(2, "pop.example.org", 110, false), Row(3, "MAIL.example.net", null, null) };
            rows[2].EmailPassword = null;
            data["rows"] = rows;
            // The table has to exist before the insert, and the returned data keeps the "rows"
            // variable.
            Assert.Equal("Table created", Step(data, Conn(catalog), "CreateEmailServerInfo", ""));
            // With NullForIdentitiesFields the ids in the objects are not sent, so the table
            // numbers the rows itself; the later insert of Row(0) coming back as id 4 shows these
            // took 1 to 3.
            Assert.Equal("Data Processed", Step(data, Conn(catalog), "WriteRecordsToEmailServerInfo",
                "<set name=\"Action\">Insert</set><set name=\"NullForIdentitiesFields\">true</set><set name=\"InputVariable\" variable=\"rows\"/>"));
            return data;
        }

        [Fact]
        public void J07_CreatesTableAndTellsWhetherItExists()
        {
            // The connection string is bound through an engine project property instead of a
            // literal, so the variable form of the set is exercised.
            EngineSettings.Set("ProjectProperties.ConnectionString", Conn("j07"));
            IData data = new DataHolder();
            string bound = "<set name=\"ConnectionString\" variable=\"ProjectProperties.ConnectionString\"/>";
            Func<string, string> run = c => Flow.Step(data, "GeneratedComponents.EmailServerInfo." + c + ", GeneratedComponents.EmailServerInfo", bound);
            // The order matters: the check fails before creation, and a second create reports
            // "Table was not created" because the table already exists.
            Assert.Equal("Table does not exist", run("TestIfEmailServerInfoExists"));
            Assert.Equal("Table created", run("CreateEmailServerInfo"));
            Assert.Equal("Table exists", run("TestIfEmailServerInfoExists"));
            Assert.Equal("Table was not created", run("CreateEmailServerInfo"));
        }

        [Fact]
        public void J08_InsertsUpdatesAndReadsBackAddedRows()
        {
            IData data = Table("j08");
            // The id 0 is ignored because identities are sent as null, so the new row gets the
            // next identity, 4.
            data["more"] = new[] { Row(0, "smtp.example.org", 25, false) };
            Assert.Equal("Data Processed", Step(data, Conn("j08"), "WriteRecordsToEmailServerInfo",
                "<set name=\"Action\">Insert</set><set name=\"NullForIdentitiesFields\">true</set><set name=\"ReturnRowsAdded\">true</set><set name=\"InputVariable\" variable=\"more\"/>"));
            // ReturnRowsAdded fills AddedRows with the inserted rows including their generated
            // ids; Single also asserts there is exactly one.
            EmailServerInfoObject added = ((EmailServerInfoObject[])data["AddedRows"]).Single();
            Assert.Equal(new object[] { 4, "smtp.example.org", "pw0", false, 25 }, new object[] { added.MailAccountID, added.EmailServerName, added.EmailPassword, added.UseSSL, added.EmailServerPort });

            data["changed"] = new[] { Row(2, "pop3.example.org", 995, true) };
            // Update matches on MailAccountID 2 and rewrites its other columns; it adds no rows,
            // so AddedRows comes back empty.
            Assert.Equal("Data Processed", Step(data, Conn("j08"), "WriteRecordsToEmailServerInfo",
                "<set name=\"Action\">Update</set><set name=\"NullForIdentitiesFields\">true</set><set name=\"ReturnRowsAdded\">true</set><set name=\"InputVariable\" variable=\"changed\"/>"));
            Assert.Empty((EmailServerInfoObject[])data["AddedRows"]);

            // Under TransactionSupported the step writes in the workflow's open transaction and leaves its connection open.
            using (var shared = new System.Data.SqlClient.SqlConnection(Conn("j08")))
            {
                shared.Open();
                var transaction = shared.BeginTransaction();
                var holder = ThreadDataHolder.GetInstance();
                // The step finds the open connection and transaction by prefix plus the exact
                // connection string it was given, which is why both keys use Conn("j08").
                holder[Constants.CONNECTION_PREFIX + Conn("j08")] = shared;
                holder[Constants.TRANSACTION_PREFIX + Conn("j08")] = transaction;
                data["more"] = new[] { Row(0, "tx.example.org", 25, false) };
                Assert.Equal("Data Processed", Step(data, Conn("j08"), "WriteRecordsToEmailServerInfo",
                    "<set name=\"Action\">Insert</set><set name=\"NullForIdentitiesFields\">true</set><set name=\"TransactionConfiguration\">TransactionSupported</set><set name=\"InputVariable\" variable=\"more\"/>"));
                // The connection is still open after the step, so the step did not close the
                // shared connection.
                Assert.Equal(System.Data.ConnectionState.Open, shared.State);
                // Rolling back discards the "tx" row, so the read at the end sees only ids 1 to 4.
                transaction.Rollback();
                // Both entries are cleared so later steps on this thread do not pick up a disposed
                // connection.
                holder[Constants.CONNECTION_PREFIX + Conn("j08")] = holder[Constants.TRANSACTION_PREFIX + Conn("j08")] = null;
            }

            // InsertUpdate updates an existing key; a new key is an explicit identity value, which SQL Server refuses.
            data["mixed"] = new[] { Row(1, "imap.example.org", 143, false), Row(9, "new.example.org", 1, true) };
            // With no Action set, row 1 is updated and row 9 is rejected, giving "Processed With
            // Errors", a processed count of 1, and the failed row in InvalidRows.
            Assert.Equal("Processed With Errors", Step(data, Conn("j08"), "WriteRecordsToEmailServerInfo", "<set name=\"InputVariable\" variable=\"mixed\"/>"));
            Assert.Equal(1, data["ProcessedRowsCount"]);
            Assert.Equal(new[] { "9:new.example.org" }, Names(data, "InvalidRows"));
            // The first error description carries the server's refusal text.
            Assert.Contains("IDENTITY_INSERT", ((string[])data["ErrorsDescriptions"])[0]);

            Assert.Equal("Data Found", Step(data, Conn("j08"), "ReadAllRecordsFromEmailServerInfo", ""));
            // The read returns ids 1 to 4 in order, with rows 1 and 2 showing their updated names.
            Assert.Equal(new[] { "1:imap.example.org", "2:pop3.example.org", "3:MAIL.example.net", "4:smtp.example.org" }, Names(data, "EmailServerInfoRetrievedData"));
            EmailServerInfoObject two = ((EmailServerInfoObject[])data["EmailServerInfoRetrievedData"])[1];
            // Index 1 is id 2; box2 is unchanged because Row(2) rebuilt the same box name.
            Assert.Equal(new object[] { true, 995, "box2" }, new object[] { two.UseSSL, two.EmailServerPort, two.EmailMonitoredBoxName });
        }

        [Fact]
        public void J09_ReadsAllByKeyAndByExample()
        {
            IData data = Table("j09");
            // SortByColumn takes a string array, written as an <a> element holding <string> items.
            string sortByName = "<set name=\"SortByColumn\"><a><string>EmailServerName</string></a></set>";
            Assert.Equal("Data Found", Step(data, Conn("j09"), "ReadAllRecordsFromEmailServerInfo", "<set name=\"Sort\">Descending</set>" + sortByName + "<set name=\"MaxRowsCount\">2</set>"));
            // Sorting names descending puts pop before mail, and MaxRowsCount 2 drops the third
            // row.
            Assert.Equal(new[] { "2:pop.example.org", "1:mail.example.org" }, Names(data, "EmailServerInfoRetrievedData"));
            EmailServerInfoObject first = ((EmailServerInfoObject[])data["EmailServerInfoRetrievedData"])[1];
            Assert.Equal(new object[] { "box1", "user1", "pw1", true, "IMAP", 993 }, new object[] { first.EmailMonitoredBoxName, first.EmailUserName, first.EmailPassword, first.UseSSL, first.EmailServerProtocol, first.EmailServerPort });

            // MoreOrEqual on id 2 keeps ids 2 and 3, and ascending by name puts MAIL.example.net
            // first.
            Assert.Equal("Data Found", Step(data, Conn("j09"), "ReadRecordsFromEmailServerInfo",
                "<set name=\"MailAccountID\">2</set><set name=\"MailAccountIDCondition\">MoreOrEqual</set><set name=\"Sort\">Ascending</set>" + sortByName));
            Assert.Equal(new[] { "3:MAIL.example.net", "2:pop.example.org" }, Names(data, "EmailServerInfoRetrievedData"));
            // No row has id 7, so the step takes the "Data Not Found" path.
            Assert.Equal("Data Not Found", Step(data, Conn("j09"), "ReadRecordsFromEmailServerInfo", "<set name=\"MailAccountID\">7</set>"));

            // Search by example: the default condition of a text field is "contains", without regard to case.
            Assert.Equal("Data Found", Step(data, Conn("j09"), "SearchEmailData",
                "<set name=\"UseEmailServerName\">true</set><set name=\"EmailServerName\">mail.EXAMPLE</set><set name=\"Sort\">Desc</set>" + sortByName));
            // "mail.EXAMPLE" matches rows 1 and 3 in spite of case, and "Desc" is accepted here as
            // well as "Descending".
            Assert.Equal(new[] { "1:mail.example.org", "3:MAIL.example.net" }, Names(data, "EmailServerInfoRetrievedData"));
        }

        [Fact]
        public void SearchAppliesStringAndScalarConditions()
        {
            IData data = Table("search");
            // Both conditions must hold: ending in ".org" keeps rows 1 and 2, and a port below 500
            // keeps only row 2 (110, against 993); row 3 ends in ".net" and has no port.
            Assert.Equal("Data Found", Step(data, Conn("search"), "SearchEmailData",
                "<set name=\"UseEmailServerName\">true</set><set name=\"EmailServerName\">.org</set><set name=\"EmailServerNameCondition\">EndWith</set>"
                + "<set name=\"UseEmailServerPort\">true</set><set name=\"EmailServerPort\">500</set><set name=\"EmailServerPortCondition\">SmallerThan</set>"));
            Assert.Equal(new[] { "2:pop.example.org" }, Names(data, "EmailServerInfoRetrievedData"));

            // Equal compares text with regard to case.
            string equal = "<set name=\"UseEmailServerName\">true</set><set name=\"EmailServerNameCondition\">Equal</set><set name=\"EmailServerName\">";
            Assert.Equal("Data Found", Step(data, Conn("search"), "SearchEmailData", equal + "MAIL.example.net</set>"));
            Assert.Equal(new[] { "3:MAIL.example.net" }, Names(data, "EmailServerInfoRetrievedData"));
            // The same name in a different case finds nothing under Equal.
            Assert.Equal("Data Not Found", Step(data, Conn("search"), "SearchEmailData", equal + "mail.example.NET</set>"));
        }

        [Fact]
        public void J10_DeletesByObjectsAndByFields()
        {
            IData data = Table("j10");
            // The read by key leaves row 1 in EmailServerInfoRetrievedData; the delete takes that
            // variable's name as plain text, not through a variable binding.
            Assert.Equal("Data Found", Step(data, Conn("j10"), "ReadRecordsFromEmailServerInfo", "<set name=\"MailAccountID\">1</set>"));
            Assert.Equal("Processed", Step(data, Conn("j10"), "DeleteRecordsFromEmailServerInfo", "<set name=\"InputVariable\">EmailServerInfoRetrievedData</set>"));
            Assert.Equal(1, data["DeletedRowsCount"]);

            // The default text condition LIKE deletes the rows that match the pattern.
            Assert.Equal("Deleted", Step(data, Conn("j10"), "DeleteRecordsByFieldsFromEmailServerInfo",
                "<set name=\"UseEmailServerName\">true</set><set name=\"EmailServerName\">pop.%</set>"));
            Assert.Equal(1, data["DeletedRowsCount"]);
            // Row 2 was already removed by the pattern delete, so deleting by its id finds
            // nothing.
            Assert.Equal("Not Deleted", Step(data, Conn("j10"), "DeleteRecordsByFieldsFromEmailServerInfo",
                "<set name=\"UseMailAccountID\">true</set><set name=\"MailAccountID\">2</set>"));
            // The only row left starts with "MAIL", not "example.net", so the starts-with pattern
            // matches nothing.
            Assert.Equal("Not Deleted", Step(data, Conn("j10"), "DeleteRecordsByFieldsFromEmailServerInfo",
                "<set name=\"UseEmailServerName\">true</set><set name=\"EmailServerName\">example.net</set><set name=\"EmailServerNameCondition\">LIKE_INSENS_STARTS_WITH</set>"));
            Assert.Equal("Data Found", Step(data, Conn("j10"), "ReadAllRecordsFromEmailServerInfo", ""));
            // Only row 3 survives the deletes above.
            Assert.Equal(new[] { "3:MAIL.example.net" }, Names(data, "EmailServerInfoRetrievedData"));

            // Null conditions need no value and test the column alone; row 3 has no password.
            Assert.Equal("Not Deleted", Step(data, Conn("j10"), "DeleteRecordsByFieldsFromEmailServerInfo",
                "<set name=\"UseEmailPassword\">true</set><set name=\"EmailPasswordCondition\">IsNotNull</set>"));
            Assert.Equal("Deleted", Step(data, Conn("j10"), "DeleteRecordsByFieldsFromEmailServerInfo",
                "<set name=\"UseEmailPassword\">true</set><set name=\"EmailPasswordCondition\">IsNull</set>"));
            Assert.Equal(1, data["DeletedRowsCount"]);
        }
    }
}
