/*
 * Tests that Definitions writes and rereads its XML settings, falls back to defaults on a missing
 * or broken file, keeps its values after a failed write, and appends log lines. Each test works on
 * Definitions.Instance, so the constructor points its configFile at a new temp file and Dispose
 * deletes that file.
 */
using System;
using System.IO;
using System.Linq;
using KnobsterToMelbetraAaoBridge.Settings;
using Xunit;

namespace KnobsterToMelbetraAaoBridge.Tests
{
    public class DefinitionsTests : IDisposable
    {
        private readonly Definitions profile = Definitions.Instance;
        private readonly string tempFile = Path.GetTempFileName();

        public DefinitionsTests()
        {
            profile.configFile = tempFile;
        }

        public void Dispose()
        {
            File.Delete(tempFile);
        }

        [Fact]
        public void SettingsWrittenByWriteXmlComeBackFromReadXml()
        {
            profile.WebApiID = 901;
            profile.WebApiIP = "aao.example";
            profile.WebApiPort = 9123;
            profile.ForceKeyUp = true;
            profile.WriteXML();

            // Overwrite every value with a different one, so the asserts pass only if ReadXML
            // reloads them from the file.
            profile.WebApiID = 1;
            profile.WebApiIP = "other";
            profile.WebApiPort = 2;
            profile.ForceKeyUp = false;
            profile.ReadXML();

            Assert.Equal(901, profile.WebApiID);
            Assert.Equal("aao.example", profile.WebApiIP);
            Assert.Equal(9123, profile.WebApiPort);
            Assert.True(profile.ForceKeyUp);
        }

        [Fact]
        public void FailedWriteXmlKeepsTheSettings()
        {
            profile.WebApiID = 901;
            // A directory path cannot be opened as a file, so WriteXML fails here, and the test
            // expects WebApiID to stay 901 afterwards.
            profile.configFile = Path.GetTempPath();

            profile.WriteXML();

            Assert.Equal(901, profile.WebApiID);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<Parameters><webApiPort>not a number")]
        public void MissingOrMalformedConfigGivesDefaults(string content)
        {
            // A null case means no file at all; otherwise the file holds truncated XML with a
            // non-numeric port.
            if (content == null)
                File.Delete(tempFile);
            else
                File.WriteAllText(tempFile, content);
            // Non-default values, so the asserts pass only if ReadXML resets them.
            profile.WebApiID = 1;
            profile.ForceKeyUp = true;

            profile.ReadXML();

            Assert.Equal(772, profile.WebApiID);
            Assert.Equal("127.0.0.1", profile.WebApiIP);
            Assert.Equal(9080, profile.WebApiPort);
            Assert.False(profile.ForceKeyUp);
        }

        [Fact]
        public void LogItAppendsToThisRunsLogFile()
        {
            string first = "first " + Guid.NewGuid();
            string second = "second " + Guid.NewGuid();

            profile.logIt(first);
            profile.logIt(second);

            // Matching on the unique first marker with Single picks the one log file this run
            // wrote, even when older BridgeLog files sit in configPath.
            string log = Directory.GetFiles(profile.configPath, "BridgeLog_*.txt")
                .Select(File.ReadAllText)
                .Single(text => text.Contains(first));
            // Both lines land in the same file, in call order.
            Assert.True(log.IndexOf(first) < log.IndexOf(second));
        }
    }
}
