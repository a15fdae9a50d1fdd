/*
 * Checks that the assembly holding Config embeds Payment.ico under this resource name and that it
 * loads as an Icon.
 */
using System.Drawing;
using AgnosticPaymentListener;
using Xunit;

namespace AgnosticPaymentListener.Tests
{
    public class TrayIconTests
    {
        [Fact]
        public void TheProgramHoldsTheTrayIcon()
        {
            var iconStream = typeof(Config).Assembly.GetManifestResourceStream("AgnosticPaymentListener.Payment.ico");
            Assert.NotNull(new Icon(iconStream));
        }
    }
}
