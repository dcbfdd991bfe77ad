using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Xunit;

namespace ElriVik.Tests
{
    public class RunFlagTests
    {
        [Fact]
        public void OtherTextPausesTheScanAndTrueStartsIt()
        {
            using (Agent agent = new Agent())
            {
                string share = agent.NewFolder();
                Agent.Classify(Path.Combine(share, "a.txt"), "12/01/2026 10:20:30", "<ps><p><n>SSN</n><rl>3</rl></p></ps>");
                agent.WriteProfile(1, "windows", share);
                agent.WriteUnicode("migact.dat", "true\n");
                agent.Start();
                Thread.Sleep(25000);
                Assert.Empty(agent.CacheLines());
                agent.WriteUnicode("migact.dat", "TRUE");
                Assert.True(Agent.WaitFor(() => agent.CacheLines().Length == 1, 60));
            }
        }
    }

    public class ProfileTests
    {
        [Fact]
        public void WindowsProfileIsWalkedAndLinuxProfileIsNot()
        {
            using (Agent agent = new Agent())
            {
                string windowsShare = agent.NewFolder();
                string linuxShare = agent.NewFolder();
                Agent.Classify(Path.Combine(windowsShare, "w.txt"), "12/01/2026 10:20:30", "<ps><p><n>SSN</n><rl>3</rl></p></ps>");
                Agent.Classify(Path.Combine(linuxShare, "l.txt"), "12/01/2026 10:20:30", "<ps><p><n>SSN</n><rl>3</rl></p></ps>");
                agent.WriteProfile(1, "Windows", windowsShare);
                agent.WriteProfile(2, "linux", linuxShare);
                agent.WriteUnicode("migact.dat", "true");
                agent.Start();
                Assert.True(Agent.WaitFor(() => agent.CacheLines().Length > 0, 60));
                Thread.Sleep(6000);
                Assert.Contains("w.txt</fp>", Assert.Single(agent.CacheLines()));
            }
        }
    }

    public class ScanTests
    {
        [Fact]
        public void EachClassifiedFileBecomesOneCacheLine()
        {
            using (Agent agent = new Agent())
            {
                string share = agent.NewFolder();
                Agent.Classify(Path.Combine(share, "a.txt"), "12/01/2026 10:20:30", "<ps><p><n>SSN</n><rl>3</rl></p><p><n>Card</n><rl>5</rl></p></ps>");
                Agent.Classify(Path.Combine(share, "sub", "b.txt"), "01/02/2026 03:04:05", "<ps><p><n>Email</n><rl>1</rl></p></ps>");
                File.WriteAllText(Path.Combine(share, "plain.txt"), "no streams");
                agent.WriteProfile(4, "windows", share);
                agent.WriteUnicode("migact.dat", "true");
                agent.Start();
                Assert.True(Agent.WaitFor(() => agent.CacheLines().Length >= 2, 60));
                Thread.Sleep(6000);
                XmlSerializer serializer = new XmlSerializer(typeof(PatternCollection));
                PatternCollection[] lines = agent.CacheLines().Select(l => (PatternCollection)serializer.Deserialize(new StringReader(l))).OrderBy(p => p.FilePath).ToArray();
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("a.txt", lines[0].FilePath);
                Assert.StartsWith("2026_12_01_10_20_30_", lines[0].LastModificationTime);
                Assert.Equal(new[] { "SSN:3", "Card:5" }, lines[0].Patterns.Select(p => p.Name + ":" + p.RiskLevel));
                Assert.EndsWith("b.txt", lines[1].FilePath);
                Assert.StartsWith("2026_01_02_03_04_05_", lines[1].LastModificationTime);
                Assert.Equal(7, lines[1].LastAccessedTime.Split('_').Length);
                Assert.Equal("srv4", lines[1].ServerName);
                Assert.Equal("4", lines[1].ProfileId);
            }
        }

        [Fact]
        public void ConcurrentScanLosesNoFile()
        {
            using (Agent agent = new Agent())
            {
                string share = agent.NewFolder();
                for (int i = 0; i < 1000; i++)
                {
                    Agent.Classify(Path.Combine(share, "f" + i + ".txt"), "12/01/2026 10:20:30", "<ps><p><n>SSN</n><rl>3</rl></p></ps>");
                }
                agent.WriteProfile(1, "windows", share);
                agent.WriteUnicode("migact.dat", "true");
                agent.Start();
                Agent.WaitFor(() => agent.CacheLines().Length >= 1000, 120);
                Thread.Sleep(6000);
                string[] lines = agent.CacheLines();
                Assert.Equal(1000, lines.Length);
                Assert.Equal(1000, lines.Distinct().Count());
            }
        }
    }

    public class ErrorLogTests
    {
        [Fact]
        public void MissingProfilesFolderIsLoggedOncePerMinute()
        {
            using (Agent agent = new Agent())
            {
                Directory.CreateDirectory(Path.Combine(agent.Folder, "DsrsErrorLogs"));
                agent.Start();
                Assert.True(Agent.WaitFor(() => File.Exists(agent.ErrorLog), 30));
                Thread.Sleep(10000);
                string log = File.ReadAllText(agent.ErrorLog);
                Assert.Contains("DirectoryNotFoundException", log);
                Assert.Equal(1, log.Split(new[] { "Error bgWorkerCheckProfile_DoWork" }, System.StringSplitOptions.None).Length - 1);
            }
        }
    }
}
