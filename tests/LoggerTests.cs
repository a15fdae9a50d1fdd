/*
 * Checks that Logger names its file folder/name.txt, writes nothing while disabled, and puts the
 * key before each message.
 */
using System.IO;
using AgnosticPaymentListener;
using Xunit;

namespace AgnosticPaymentListener.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WritesTheKeyAndFormattedMessageOnlyWhileEnabled()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var logger = new Logger(folder, "log_test");
            Assert.Equal(Path.Combine(folder, "log_test.txt"), logger.LogFile);

            logger.Write("key1", "hidden {0}", 1);
            Assert.False(File.Exists(logger.LogFile));

            logger.IsEnabled = true;
            // The random folder does not exist yet, so this first enabled Write has to create it
            // along with the file.
            logger.Write("key2", "Amount {0} for {1}", 12.5, "clerk");
            logger.Write(null, "no key");

            var lines = File.ReadAllLines(logger.LogFile);
            Assert.Equal(2, lines.Length);
            // Each line ends with two tabs, the key, a tab and the formatted message, while a null
            // key leaves out the key and its tab.
            Assert.EndsWith("\t\tkey2\tAmount 12.5 for clerk", lines[0]);
            Assert.EndsWith("\t\tno key", lines[1]);
            Directory.Delete(folder, true);
        }
    }
}
