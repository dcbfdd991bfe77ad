using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ElriVik.Tests
{
    public class PushTests
    {
        private const string LeftCacheLine = "<ps><fp>\\\\old\\x.txt</fp><lmdt>2025_01_02_03_04_05_AM</lmdt><lat>2025_02_03_04_05_06_AM</lat>"
            + "<srv>oldsrv</srv><pr>3</pr><p><n>Old</n><rl>2</rl></p></ps>";

        [Fact]
        public void EachPatternReachesTheServerAndTheCacheFileIsDeleted()
        {
            using (Agent agent = new Agent())
            {
                string log = Path.Combine(agent.NewFolder(), "sql.log");
                agent.WriteDbInfo(agent.StartSqlServer(log), Agent.EncryptedSecret);
                string share = agent.NewFolder();
                Agent.Classify(Path.Combine(share, "a.txt"), "12/01/2026 10:20:30", "<ps><p><n>SSN</n><rl>3</rl></p><p><n>Card</n><rl>5</rl></p></ps>");
                agent.WriteProfile(6, "netapp", share);
                agent.WriteUnicode("migact.dat", "true");
                agent.Start();
                string serverDetails = "insert into ServerDetails([FileServer]) Values('srv6')";
                Assert.True(Agent.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains(serverDetails), 90));
                string sql = File.ReadAllText(log);
                string filePath = Regex.Match(sql, @"N'([^']*a\.txt)'").Groups[1].Value;
                foreach (string[] pattern in new[] { new[] { "SSN", "3" }, new[] { "Card", "5" } })
                {
                    string key = Md5(pattern[0] + filePath + "srv6");
                    string insert = string.Format("Values ('2026-12-01 10:20:30', N'{0}', N'{1}', N'{2}'", filePath, pattern[0], pattern[1]);
                    Assert.Contains(insert, sql);
                    Assert.Contains(string.Format("N'srv6', N'{0}', {1} , N'Low')", key, (pattern[0] + filePath + "srv6").Length), sql);
                    Assert.Contains(string.Format("values (N'{0}', 6)", key), sql);
                    Assert.True(sql.IndexOf(insert) < sql.IndexOf(serverDetails));
                }
                Assert.True(Agent.WaitFor(() => agent.CacheLines().Length == 0, 10));
            }
        }

        [Fact]
        public void CacheFileLeftFromAnEarlierRunIsPushedAndDeleted()
        {
            using (Agent agent = new Agent())
            {
                string log = Path.Combine(agent.NewFolder(), "sql.log");
                agent.WriteDbInfo(agent.StartSqlServer(log), Agent.EncryptedSecret);
                Directory.CreateDirectory(agent.CacheFolder);
                string left = Path.Combine(agent.CacheFolder, "left.pdg");
                File.WriteAllText(left, LeftCacheLine + "\n");
                agent.WriteUnicode("migact.dat", "true");
                agent.Start();
                Assert.True(Agent.WaitFor(() => !File.Exists(left), 60));
                string sql = File.ReadAllText(log);
                Assert.Contains("Values ('2025-01-02 03:04:05', N'\\\\old\\x.txt', N'Old', N'2'", sql);
                Assert.Contains(string.Format("Values (N'{0}', N'2025-02-03 04:05:06')", Md5("Old\\\\old\\x.txtoldsrv")), sql);
                Assert.Contains("Values('oldsrv')", sql);
            }
        }

        [Fact]
        public void WrongPasswordKeepsTheCacheFileAndLogsTheError()
        {
            using (Agent agent = new Agent())
            {
                string log = Path.Combine(agent.NewFolder(), "sql.log");
                // "wrong", encrypted as Common.DecryptString reads it.
                agent.WriteDbInfo(agent.StartSqlServer(log), "byejR9VbyUIrgv3wpqjd9w==");
                Directory.CreateDirectory(agent.CacheFolder);
                Directory.CreateDirectory(Path.Combine(agent.Folder, "DsrsErrorLogs"));
                string left = Path.Combine(agent.CacheFolder, "left.pdg");
                File.WriteAllText(left, LeftCacheLine + "\n");
                agent.WriteUnicode("migact.dat", "true");
                agent.Start();
                Assert.True(Agent.WaitFor(() => File.Exists(agent.ErrorLog) && File.ReadAllText(agent.ErrorLog).Contains("Error bgWorkerPushToDb_DoWork"), 60));
                Assert.Contains("Login failed for user 'sa'", File.ReadAllText(agent.ErrorLog));
                Assert.True(File.Exists(left));
                Assert.False(File.Exists(log));
            }
        }

        internal static string Md5(string text)
        {
            StringBuilder hash = new StringBuilder();
            foreach (byte b in MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text)))
            {
                hash.Append(b.ToString("x2"));
            }
            return hash.ToString();
        }
    }
}
