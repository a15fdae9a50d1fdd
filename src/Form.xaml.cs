/*
 * Hosts the vendor's payment page in a WPF window and copies the page's outcome into the shared
 * result record. ShowForm checks the request's URL and then queues window creation on the
 * application dispatcher. The constructor navigates the embedded browser, and OnBrowserLoaded runs
 * after every page load to hook the page's cancel buttons and read result fields by element id.
 * The Response object passed in is the one held in the service's Requests list, so writes here are
 * what GetResults reports. Closing the window before a result was read marks the record canceled.
 */
using mshtml;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace AgnosticPaymentListener
{
    public partial class Form : Window
    {
        public static Boolean ShowForm(PaymentRequest request, PaymentResultResponse response)
        {
            Listener.Configuration.Log.Write(request.ForeignKey, "Starting up the Form");
            Uri uri = null;
            // TryGetUri is reached only for a non-blank VendorUrl, because the OR short-circuits;
            // the parsed value is not kept, and the constructor parses it again.
            if (String.IsNullOrWhiteSpace(request.VendorUrl) || (!request.TryGetUri(out uri)))
            {
                if (String.IsNullOrWhiteSpace(request.VendorUrl))
                {
                    Listener.Configuration.Log.Write(request.ForeignKey, "Setting request to Invalid, because VendorUrl is not invalid");
                }
                else
                {
                    Listener.Configuration.Log.Write(request.ForeignKey, "Setting request to Invalid, because invalid/unexpected data within the parameters");
                }

                // Set synchronously, before returning, so Process copies InvalidRequest into its
                // immediate reply.
                response.SetStatus(StatusType.InvalidRequest);
                return false;
            }

            var showForm = new Action(() =>
            {
                Form window = new Form(request, response);
                window.Show();
                window.Activate();
                window.WindowState = WindowState.Normal;

                Listener.Configuration.Log.Write(request.ForeignKey, "Form is shown");

                window.Closed += (sender, e) =>
                {
                    // HasCompleted becomes true only once a page exposed a Status, so a window
                    // closed after payment, by the user or the timer, keeps the page's outcome
                    // instead of turning into "04".
                    if (!window.HasCompleted)
                    {
                        response.SetStatus(StatusType.ProcessCanceled);
                    }
                    window = null;
                    Listener.Configuration.Log.Write(request.ForeignKey, "Form is closed");
                };
            });
            // BeginInvoke does not wait: the window is built later on the UI thread, which lets
            // the web call return while the form is still running.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, showForm);
            return true;

        }
        private PaymentRequest Request { get; set; }
        private PaymentResultResponse Response { get; set; }
        private Boolean HasCompleted { get; set; }

        private List<mshtml.HTMLButtonElementEvents_Event> CancelButtonEvents;

        public Form(PaymentRequest request, PaymentResultResponse response)
        {
            this.Request = request;
            this.Response = response;
            InitializeComponent();
            Title = Listener.Configuration.Title;
            Height = Listener.Configuration.Height;
            Width = Listener.Configuration.Width;

            // Subscribed before Navigate so the first page load also raises the handler.
            BrowserPage.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(OnBrowserLoaded);

            Uri uri = null;
            if (Request.TryGetUri(out uri))
            {
                this.BrowserPage.Navigate(uri);
            }
        }

        private void OnBrowserLoaded(object sender, NavigationEventArgs e)
        {
            Listener.Configuration.Log.Write(Request.ForeignKey, "Page loaded --> {0}", e.Uri);
            // The cast gives null when no HTML document is loaded, and then nothing is hooked or
            // read for this load.
            var document = BrowserPage.Document as IHTMLDocument3;
            if (document == null)
            {
                return;
            }

            // Let the page's cancel buttons close the Form
            CancelButtonEvents = new List<HTMLButtonElementEvents_Event>();
            // The list is rebuilt on every load because each navigation produces new button
            // elements; it keeps the hooked event wrappers referenced by the window.
            foreach (IHTMLElement button in document.getElementsByTagName("button"))
            {
                var names = String.Join(" ", button.id, button.getAttribute("name"), button.innerText);
                // For example, id "btnCancel", no name and text "Back" join to a string containing
                // "cancel", so that button is hooked; a button whose text is "Cancellation" also
                // matches.
                if (names.IndexOf("cancel", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var buttonEvents = (HTMLButtonElementEvents_Event)button;
                    buttonEvents.onclick += Cancel;
                    CancelButtonEvents.Add(buttonEvents);
                }
            }

            // Take the outcome of the payment, once the page shows one
            var status = GetElementValue(document, "Status");
            // Pages without a non-blank Status element count as still in progress, so intermediate
            // pages leave the record untouched.
            if (String.IsNullOrWhiteSpace(status))
            {
                return;
            }

            Response.Status = status;
            Response.Message = GetElementValue(document, "Message");
            Response.TenderAmount = GetElementValue(document, "TenderAmount");
            Response.ReferenceNumber = GetElementValue(document, "ReferenceNumber");
            Response.TenderName = GetElementValue(document, "TenderName");
            Response.Cardtype = GetElementValue(document, "Cardtype");
            Response.CardNumber = GetElementValue(document, "CardNumber");
            Response.AuthCode = GetElementValue(document, "AuthCode");
            Response.ServiceFee = GetElementValue(document, "ServiceFee");
            HasCompleted = true;
            Listener.Configuration.Log.Write(Request.ForeignKey, "Payment outcome --> {0}", Response);

            UInt32 seconds = 0;
            // Auto-close needs status "00" and an AutoCloseAcceptedWindowTime that parses as a
            // whole non-negative number; "10" closes the window ten seconds after this load, while
            // "" or "-1" leaves it open.
            if ((status == StatusType.ProcessSuccessful.Item1) && UInt32.TryParse(Request.AutoCloseAcceptedWindowTime, out seconds))
            {
                var timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(seconds) };
                timer.Tick += (timerSender, timerArgs) =>
                {
                    // Stopped first so the timer fires only once.
                    timer.Stop();
                    Close();
                };
                timer.Start();
            }
        }

        private static String GetElementValue(IHTMLDocument3 document, String id)
        {
            var element = document.getElementById(id);
            if (element == null)
            {
                // Missing fields become empty strings rather than null.
                return String.Empty;
            }

            var value = Convert.ToString(element.getAttribute("value"));
            // Inputs carry their data in the value attribute; other elements, such as spans, fall
            // back to their visible text.
            return String.IsNullOrEmpty(value) ? element.innerText : value;
        }

        private Boolean Cancel()
        {
            // Raised by the hooked cancel buttons; Close runs the Closed handler, which marks the
            // record canceled unless a Status was already read.
            Close();
            return true;
        }
    }
}
