/*
 * Tests private rules of ElriVik through reflection, on an instance built without running its
 * constructor. Each test writes a file or sets an environment variable, calls a non-public method
 * by name through Call, and checks the connection string, SQL text or path it returns. Finally
 * blocks delete the files, so no test leaves input behind for another.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Xunit;

namespace ElriVik.Tests
{
    /// <summary>
    /// The rules the stages rest on, called on an ElriVik whose constructor has not run: the
    /// constructor starts threads that never end.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// GetUninitializedObject leaves every field at its default, so any method called here must
        /// not need state the constructor would set.
        /// </summary>
        private readonly ElriVik _agent = (ElriVik)FormatterServices.GetUninitializedObject(typeof(ElriVik));

        private object Call(string name, params object[] args)
        {
            // Single throws unless exactly one non-public instance method has this name and
            // argument count, so overloads are told apart only by arity: GetQuery is called with
            // one argument and with three.
            MethodInfo method = typeof(ElriVik).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(_agent, args);
        }

        [Fact]
        public void ConnectionStringIsReadFromDbInfo()
        {
            string dbInfo = Path.Combine(Common.GetCurrentPath, "dbinfo.dat");
            try
            {
                // The data source comes from the second line, the user from the fourth, the
                // password from the fifth (decrypted to "secret") and the catalog from the
                // seventh; the third line is 0 here, and SQL login is used.
                File.WriteAllText(dbInfo, "central\r\n127.0.0.1,1433\r\n0\r\nsa\r\n" + Agent.EncryptedSecret + "\r\nDSRS\r\nLAST\r\n", Encoding.Unicode);
                string sqlLogin = (string)Call("GetCentralDbConnString");
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(sqlLogin);
                Assert.Equal("127.0.0.1,1433", builder.DataSource);
                Assert.Equal("sa", builder.UserID);
                Assert.Equal("secret", builder.Password);
                Assert.Equal("LAST", builder.InitialCatalog);
                Assert.DoesNotContain("Integrated Security", sqlLogin);

                // With 1 on the third line and only six lines, the result uses SSPI with no user
                // and no catalog line.
                File.WriteAllText(dbInfo, "central\r\nsrv\r\n1\r\nN/A\r\nN/A\r\nDSRS\r\n", Encoding.Unicode);
                string integrated = (string)Call("GetCentralDbConnString");
                Assert.Contains("Integrated Security=SSPI", integrated);
                Assert.Equal(string.Empty, new SqlConnectionStringBuilder(integrated).UserID);

                File.Delete(dbInfo);
                // A missing dbinfo.dat yields an empty string, not an exception.
                Assert.Equal(string.Empty, Call("GetCentralDbConnString"));
            }
            finally
            {
                File.Delete(dbInfo);
            }
        }

        [Fact]
        public void QueryFormatsDatesEscapesQuotesAndProfileId()
        {
            // Dates use underscores and an AM/PM marker, so "2026_12_02_23_21_31_PM" must come out
            // as "2026-12-02 23:21:31".
            PatternCollection patterns = new PatternCollection
            {
                FilePath = @"\\srv\O'Brien\a.txt",
                LastModificationTime = "2026_12_01_10_20_30_AM",
                LastAccessedTime = "2026_12_02_23_21_31_PM",
                ServerName = "s'1",
                ProfileId = "abc",
                Patterns = new List<PatternDDC> { new PatternDDC { Name = "It's", RiskLevel = 4 } }
            };
            string query = ((IEnumerable<string>)Call("GetQuery", patterns)).Single();
            string key = PushTests.Md5(@"It's\\srv\O'Brien\a.txts'1");
            // Each single quote is doubled inside the N'...' literals.
            Assert.Contains(@"Values ('2026-12-01 10:20:30', N'\\srv\O''Brien\a.txt', N'It''s', N'4', N'', '", query);
            Assert.Contains(string.Format("N's''1', N'{0}', {1} , N'Low')", key, @"It's\\srv\O'Brien\a.txts'1".Length), query);
            Assert.Contains(string.Format("Values (N'{0}', N'2026-12-02 23:21:31')", key), query);
            // A ProfileId that is not a number, such as "abc", is written as NULL; a numeric one
            // goes in unquoted.
            Assert.Contains(string.Format("values (N'{0}', NULL)", key), query);

            patterns.ProfileId = "12";
            Assert.Contains(string.Format("values (N'{0}', 12)", key), ((IEnumerable<string>)Call("GetQuery", patterns)).Single());
        }

        [Fact]
        public void CacheFileLinesAreParsedOneByOne()
        {
            string cacheFile = Path.GetTempFileName();
            try
            {
                // The raw "&" would fail a strict XML parser, and the blank line between entries
                // must be skipped.
                File.WriteAllText(cacheFile, "<ps><fp>\\\\a\\1.txt</fp><lmdt>2026_01_01_00_00_00_AM</lmdt><lat>2026_01_01_00_00_00_AM</lat><srv>a</srv><pr>1</pr><p><n>A & B</n><rl>1</rl></p></ps>\n\n"
                    + "<ps><fp>\\\\b\\2.txt</fp><lmdt>2026_01_01_00_00_00_AM</lmdt><lat>2026_01_01_00_00_00_AM</lat><srv>b</srv><pr>2</pr><p><n>C</n><rl>2</rl></p></ps>\n");
                // Passing an array lets the third parameter's new value be read back; it ends as
                // "b", the server of the last line read.
                object[] args = { cacheFile, new SqlCommand(), "" };
                string query = (string)Call("GetQuery", args);
                Assert.Contains(@"N'\\a\1.txt', N'A & B', N'1'", query);
                Assert.Contains(@"N'\\b\2.txt', N'C', N'2'", query);
                Assert.Equal("b", args[2]);
            }
            finally
            {
                File.Delete(cacheFile);
            }
        }

        [Fact]
        public void ShareIsResolvedFromTheShareTable()
        {
            string shares = Path.GetTempFileName();
            try
            {
                // ELRIVIK_SHARES points at this share table; the docs share maps to /srv/docs and
                // the rest of the path is appended with backslashes.
                File.WriteAllText(shares, "[global]\n   workgroup = WG\n[docs]\n   path = /srv/docs\n");
                Environment.SetEnvironmentVariable("ELRIVIK_SHARES", shares);
                Assert.Equal(@"/srv/docs\a\b", _agent.GetLogicalPathFromSharePath(@"\\srv1\docs\a\b", @"DOM\user", "pw"));
                // A path with no share part returns just the server name.
                Assert.Equal("srv1", _agent.GetLogicalPathFromSharePath(@"\\srv1", @"DOM\user", "pw"));
            }
            finally
            {
                // Clearing the variable keeps later tests from reading a deleted file.
                Environment.SetEnvironmentVariable("ELRIVIK_SHARES", null);
                File.Delete(shares);
            }
        }
    }
}
