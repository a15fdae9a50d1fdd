/*
 * Checks that Config reads config.ini from beside the test assembly, that Save writes changed
 * values back so a new Config reads them, and that fixed defaults apply when the file is missing.
 * Both tests use the same file, so each one writes or deletes it first.
 */
using System.IO;
using AgnosticPaymentListener;
using Xunit;

namespace AgnosticPaymentListener.Tests
{
    public class ConfigTests
    {
        private static readonly string IniFile = Path.Combine(Path.GetDirectoryName(typeof(ConfigTests).Assembly.Location), "config.ini");

        [Fact]
        public void ReadsConfigIniAndSaveWritesItBack()
        {
            // The key is written as lowercase height but must still fill Height, so key lookup is
            // expected to ignore case.
            File.WriteAllText(IniFile, "[Logging]\nEnabled=true\n\n[Configuration]\nTitle=Front Desk\nPort=8123\nheight=640\nWidth=480\n");

            var config = new Config(1);
            AssertConfig(config, "Front Desk", 8123, 640, 480, true);

            config.Title = "Back Office";
            config.Port = 9001;
            config.Height = 300;
            config.Width = 200;
            config.Log.IsEnabled = false;
            config.Save();

            // A second Config reads the file afresh, so these values can come only from what Save
            // wrote.
            var saved = new Config(2);
            AssertConfig(saved, "Back Office", 9001, 300, 200, false);
        }

        [Fact]
        public void DefaultsStandWithoutConfigIni()
        {
            File.Delete(IniFile);

            var config = new Config(3);
            AssertConfig(config, "Agnostic Payment Listener", 80, 700, 500, false);
        }

        private static void AssertConfig(Config config, string title, int port, double height, double width, bool logging)
        {
            Assert.Equal(title, config.Title);
            Assert.Equal(port, config.Port);
            Assert.Equal(height, config.Height);
            Assert.Equal(width, config.Width);
            Assert.Equal(logging, config.Log.IsEnabled);
        }
    }
}
