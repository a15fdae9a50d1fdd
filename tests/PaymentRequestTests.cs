using System;
using AgnosticPaymentListener;
using Xunit;

namespace AgnosticPaymentListener.Tests
{
    public class PaymentRequestTests
    {
        [Fact]
        public void TryGetUriAddsTheFilledMembersInOrder()
        {
            var request = new PaymentRequest()
            {
                VendorUrl = "https://vendor.example/pay",
                AutoCloseAcceptedWindowTime = "5",
                ForeignKey = "abc",
                Amount = "12.34",
                Operator = "clerk",
                Sequence = "",
                AdditionValue5 = "z"
            };

            Uri uri;
            Assert.True(request.TryGetUri(out uri));
            Assert.Equal("https://vendor.example/pay?foreignKey=abc&header.Amount=12.34&batchUser=clerk&additionValue5=z", uri.ToString());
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
