/*
 * Exposes the listener's two web operations: Process creates a result record for a payment request
 * and hands it to the browser form, and GetResults lets the caller poll that record by ForeignKey.
 * Both share the static Requests list. The form later writes into the same record object, so
 * polling sees its updates without any copying. Callers are expected to call Process first, then
 * GetResults with the ForeignKey it returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace AgnosticPaymentListener
{
        /// <summary>
        /// Exposed Service
        /// </summary>
        [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any, Namespace = "PaymentEngineService")]
        public class AgnosticPaymentListenerService : IAgnosticPaymentListenerService
        {
            /// <summary>
            /// Shared by every call and guarded by locking on the list itself; entries are only
            /// added in this class, and the form mutates them afterwards.
            /// </summary>
            private static List<PaymentResultResponse> Requests = new List<PaymentResultResponse>();

            /// <summary>
            /// Processes the specified request.
            /// </summary>
            /// <param name="request">The request.</param>
            /// <returns></returns>
            [WebInvoke]
            public PaymentRequestResponse Process(PaymentRequest request)
            {
                // A null body still gets a reply with a usable key instead of failing on a null
                // dereference.
                if (request == null)
                {
                    request = new PaymentRequest();
                }

                if (String.IsNullOrWhiteSpace(request.ForeignKey))
                {
                    // Format "N" gives 32 hex digits with no hyphens, so a caller that sent no key
                    // still receives one to poll with.
                    request.ForeignKey = Guid.NewGuid().ToString("N");
                }
                Listener.Configuration.Log.Write(request.ForeignKey, "Starting Process --> Request: {0}", request);

                var response = new PaymentRequestResponse();

                // Send back the same ForeignKey
                response.ForeignKey = request.ForeignKey;

                // Immediately respond with a Processing status type
                var returnData = new PaymentResultResponse() { ForeignKey = request.ForeignKey };
                returnData.SetStatus(StatusType.ProcessStarting);
                
                // Add to the collection of requests
                lock (Requests)
                {
                    // Stored before the form exists, so a GetResults poll made right after Process
                    // returns already finds the record.
                    Requests.Add(returnData);
                }

                // Process (in a thread) the request
                Form.ShowForm(request, returnData);

                // Retrieve the Status and Message
                response.Status = returnData.Status;
                // ShowForm only queues the window and returns, so these values are normally the
                // ProcessStarting pair "99"; only a blank or unparsable VendorUrl changes them
                // first, to InvalidRequest "01".
                response.Message = returnData.Message;

                Listener.Configuration.Log.Write(response.ForeignKey, "Finished Process --> Response: {0}", response);
                return response;
            }

            /// <summary>
            /// Gets the results.
            /// </summary>
            /// <param name="ForeignKey">The foreign key.</param>
            /// <returns></returns>
            [WebInvoke]
            public PaymentResultResponse GetResults(String ForeignKey)
            {
                if (String.IsNullOrWhiteSpace(ForeignKey))
                {
                    // The placeholder is what gets logged and echoed back in place of a blank key.
                    ForeignKey = "Invalid ForeignKey value.";
                }

                Listener.Configuration.Log.Write(ForeignKey, "Starting GetResults --> Request: {0}", ForeignKey);

                PaymentResultResponse response = null;
                
                if (!String.IsNullOrWhiteSpace(ForeignKey))
                {
                    // Attempt to find the ForeignKey in the list
                    lock (Requests)
                    {
                        // With an exact invariant-culture match and LastOrDefault, a ForeignKey
                        // reused by a caller resolves to its newest record.
                        response = Requests.LastOrDefault(i => String.Equals(i.ForeignKey, ForeignKey, StringComparison.InvariantCulture));
                    }
                }
                if (response == null)
                {
                    // Unknown keys are answered with "04", the same code a window closed before
                    // any result sets, so a poller cannot tell the two apart.
                    response = new PaymentResultResponse() { ForeignKey = ForeignKey };
                    response.SetStatus(StatusType.ProcessCanceled);
                }

                Listener.Configuration.Log.Write(ForeignKey, "Finished GetResults --> Response: {0}", response);
                return response;
            }
        }
}
