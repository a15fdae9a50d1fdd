using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace AgnosticPaymentListener
{
    /// <summary>
    /// Main Interface that exposes its operations
    /// </summary>
    [ServiceContract(Namespace = "PaymentEngineService")]
    public interface IAgnosticPaymentListenerService
    {
        /// <summary>
        /// Processes the payment.
        /// </summary>
        /// <param name="PaymentRequest">The payment request.</param>
        [OperationContract]
        PaymentRequestResponse Process(PaymentRequest PaymentRequest);

        /// <summary>
        /// Gets the payment results.
        /// </summary>
        /// <param name="ForeignKey">The foreign key.</param>
        [OperationContract]
        PaymentResultResponse GetResults(String ForeignKey);
    }
}
