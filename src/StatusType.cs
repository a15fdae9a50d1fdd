/*
 * Defines the fixed status pairs, where Item1 is the two-digit code written into responses and
 * Item2 its text. Each getter builds a new Tuple, so codes are compared through Item1, as the form
 * does with ProcessSuccessful, rather than by tuple reference.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace AgnosticPaymentListener
{
    public static class StatusType
    {
        public static Tuple<String, String> ProcessSuccessful { get { return new Tuple<String, String>("00", "Authorized/Captured"); } }
        public static Tuple<String, String> InvalidRequest { get { return new Tuple<String, String>("01", "Invalid Request"); } }
        public static Tuple<String, String> ProcessDenied { get { return new Tuple<String, String>("02", "Denied"); } }
        public static Tuple<String, String> ProcessCanceled { get { return new Tuple<String, String>("04", "Canceled or timeout occurred"); } }
        public static Tuple<String, String> ProcessStarting { get { return new Tuple<String, String>("99", "Processing"); } }
    }
}
