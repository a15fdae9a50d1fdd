/*
 * Checks IniParser on a temporary file, covering sections, comments, repeated keys and lookups
 * that find nothing, plus the error for a missing file.
 */
using System.IO;
using AgnosticPaymentListener;
using Xunit;

namespace AgnosticPaymentListener.Tests
{
    public class IniParserTests
    {
        [Fact]
        public void ReadsSectionsSkipsCommentsAndKeepsTheLastValue()
        {
            var path = Path.GetTempFileName();
            // A key before any section lands in root, lines starting with // are skipped, and
            // spaces around = are trimmed. Keys ignore case, so port=8080 replaces Port=80. The
            // line novalue has no = and is not stored, leaving Configuration with one setting.
            File.WriteAllText(path, "Loose = first\n// Port=1\n[Configuration]\nPort=80\n// Port=2\nport = 8080\nnovalue\n[Other]\nPort=90\n");

            var parser = new IniParser(path);
            Assert.Equal("first", parser.GetSetting("root", "LOOSE"));
            Assert.Equal("8080", parser.GetSetting("CONFIGURATION", "Port"));
            Assert.Equal("90", parser.GetSetting("Other", "Port"));
            Assert.Single(parser.GetSettings("Configuration"));
            Assert.Null(parser.GetSetting("Configuration", "Title"));
            Assert.Null(parser.GetSettings("Missing"));
            File.Delete(path);
        }

        [Fact]
        public void MissingFileThrows()
        {
            Assert.Throws<FileNotFoundException>(() => new IniParser(Path.Combine(Path.GetTempPath(), "no-such-config.ini")));
        }
    }
}
