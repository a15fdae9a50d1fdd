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
            File.WriteAllText(IniFile, "[Logging]\nEnabled=true\n\n[Configuration]\nTitle=Front Desk\nPort=8123\nheight=640\nWidth=480\n");

            var config = new Config(1);
            Assert.Equal("Front Desk", config.Title);
            Assert.Equal(8123, config.Port);
            Assert.Equal(640, config.Height);
            Assert.Equal(480, config.Width);
            Assert.True(config.Log.IsEnabled);

            config.Title = "Back Office";
            config.Port = 9001;
            config.Height = 300;
            config.Width = 200;
            config.Log.IsEnabled = false;
            config.Save();

            var saved = new Config(2);
            Assert.Equal("Back Office", saved.Title);
            Assert.Equal(9001, saved.Port);
            Assert.Equal(300, saved.Height);
            Assert.Equal(200, saved.Width);
            Assert.False(saved.Log.IsEnabled);
        }

        [Fact]
        public void DefaultsStandWithoutConfigIni()
        {
            File.Delete(IniFile);

            var config = new Config(3);
            Assert.Equal("Agnostic Payment Listener", config.Title);
            Assert.Equal(80, config.Port);
            Assert.Equal(700, config.Height);
            Assert.Equal(500, config.Width);
            Assert.False(config.Log.IsEnabled);
        }
    }
}
