using mshtml;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AgnosticPaymentListener
{
    public partial class Form : Window
    {
        public static Boolean ShowForm(PaymentRequest request, PaymentResultResponse response)
        {
            Listener.Configuration.Log.Write(request.ForeignKey, "Starting up the Form");
            Uri uri = null;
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
                    window = null;
                    Listener.Configuration.Log.Write(request.ForeignKey, "Form is closed");
                };
            });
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

            BrowserPage.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(OnBroswerLoaded);

            Uri uri = null;
            if (Request.TryGetUri(out uri))
            {
                this.BrowserPage.Navigate(uri);
            }
        }

        private Boolean Cancel()
        {
            Close();
            return true;
        }
    }
}
