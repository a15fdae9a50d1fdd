/*
 * Checks how PaymentRequest builds the vendor URL from its members and how it fails.
 */
using System;
using AgnosticPaymentListener;
using Xunit;

namespace AgnosticPaymentListener.Tests
{
    public class PaymentRequestTests
    {
        [Fact]
        public void TryGetUriAddsTheFilledMembersInOrderEscaped()
        {
            var request = new PaymentRequest()
            {
                VendorUrl = "https://vendor.example/pay",
                AutoCloseAcceptedWindowTime = "5",
                ForeignKey = "abc",
                Amount = "12.34",
                Operator = "a&b=c#d%e",
                Sequence = "",
                AdditionValue5 = "z"
            };

            Uri uri;
            Assert.True(request.TryGetUri(out uri));
            // Each filled member becomes a query pair under its own name, such as Operator as
            // batchUser and Amount as header.Amount. The empty Sequence and
            // AutoCloseAcceptedWindowTime add nothing, and &, =, # and % are escaped as %26, %3D,
            // %23 and %25.
            Assert.Equal("https://vendor.example/pay?foreignKey=abc&header.Amount=12.34&batchUser=a%26b%3Dc%23d%25e&additionValue5=z", uri.AbsoluteUri);
        }

        [Fact]
        public void TryGetUriFailsForAVendorUrlThatIsNoUrl()
        {
            Uri uri;
            Assert.False(new PaymentRequest() { VendorUrl = "not a url", Amount = "1" }.TryGetUri(out uri));
            Assert.Null(uri);
        }
    }
}
