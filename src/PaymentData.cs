/*
 * Defines the payment service's data contracts in the "PaymentEngineService" namespace. A
 * PaymentRequest carries the payment fields and can turn them into a vendor URL with a query
 * string. Its response returns a status, a message and a ForeignKey. That key goes back in a
 * PaymentResultRequest, and the PaymentResultResponse returns the outcome with tender and card
 * details. Each class renders its public properties reflectively in ToString for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;


namespace AgnosticPaymentListener
{
    /// <summary>
    /// XmlRoot names the root element "Object" when XmlSerializer is used. DataContract covers
    /// DataContractSerializer, where the Order values below set the element sequence from Operator
    /// (1) to ForeignKey (18).
    /// </summary>
    [XmlRoot("Object")]
    [DataContract(Namespace = "PaymentEngineService")]
    public class PaymentRequest
    {
        /// <summary>
        /// Only VendorUrl starts as an empty string; every other property starts null and is
        /// therefore left out of TryGetUri's query.
        /// </summary>
        public PaymentRequest()
        {
            VendorUrl = string.Empty;
        }

        /// <summary>
        /// Starts from VendorUrl and appends, in a fixed order, one query parameter for each
        /// non-blank field. Each value is escaped with Uri.EscapeDataString, so "a b" becomes
        /// "a%20b". The first parameter is joined with '?' and the rest with '&amp;'. For example,
        /// with a VendorUrl of V, Amount "12.34" and PaymentTypeCode "9999", the result is
        /// V?header.Amount=12.34&amp;header.paymentTypeCode=9999. Any exception yields false with
        /// uri null.
        /// </summary>
        public bool TryGetUri(out Uri uri)
        {
            uri = null;

            try
            {
                var paramList = new List<string>();
                if (!string.IsNullOrWhiteSpace(ForeignKey)) { paramList.Add("foreignKey=" + Uri.EscapeDataString(ForeignKey)); }
                if (!string.IsNullOrWhiteSpace(DesktopPayment)) { paramList.Add("desktopPayment=" + Uri.EscapeDataString(DesktopPayment)); }
                if (!string.IsNullOrWhiteSpace(SPSSystem)) { paramList.Add("spsSystem=" + Uri.EscapeDataString(SPSSystem)); }
                if (!string.IsNullOrWhiteSpace(PaymentMethodCategory)) { paramList.Add("paymentMethodCategory=" + Uri.EscapeDataString(PaymentMethodCategory)); }
                if (!string.IsNullOrWhiteSpace(Amount)) { paramList.Add("header.Amount=" + Uri.EscapeDataString(Amount)); }
                if (!string.IsNullOrWhiteSpace(PaymentTypeCode)) { paramList.Add("header.paymentTypeCode=" + Uri.EscapeDataString(PaymentTypeCode)); }

                // These parameter names differ from the property names: Operator becomes
                // batchUser, Date batchDate, Nbr batchNumber, Receipt receiptNumber and Sequence
                // tenderSequence.
                if (!string.IsNullOrWhiteSpace(Operator)) { paramList.Add("batchUser=" + Uri.EscapeDataString(Operator)); }
                if (!string.IsNullOrWhiteSpace(Date)) { paramList.Add("batchDate=" + Uri.EscapeDataString(Date)); }
                if (!string.IsNullOrWhiteSpace(Nbr)) { paramList.Add("batchNumber=" + Uri.EscapeDataString(Nbr)); }
                if (!string.IsNullOrWhiteSpace(Receipt)) { paramList.Add("receiptNumber=" + Uri.EscapeDataString(Receipt)); }
                if (!string.IsNullOrWhiteSpace(Sequence)) { paramList.Add("tenderSequence=" + Uri.EscapeDataString(Sequence)); }
                if (!string.IsNullOrWhiteSpace(AdditionValue1)) { paramList.Add("additionValue1=" + Uri.EscapeDataString(AdditionValue1)); }
                if (!string.IsNullOrWhiteSpace(AdditionValue2)) { paramList.Add("additionValue2=" + Uri.EscapeDataString(AdditionValue2)); }
                if (!string.IsNullOrWhiteSpace(AdditionValue3)) { paramList.Add("additionValue3=" + Uri.EscapeDataString(AdditionValue3)); }
                if (!string.IsNullOrWhiteSpace(AdditionValue4)) { paramList.Add("additionValue4=" + Uri.EscapeDataString(AdditionValue4)); }
                if (!string.IsNullOrWhiteSpace(AdditionValue5)) { paramList.Add("additionValue5=" + Uri.EscapeDataString(AdditionValue5)); }

                // VendorUrl and AutoCloseAcceptedWindowTime never become query parameters;
                // VendorUrl is only the base.
                StringBuilder urlpath = new StringBuilder(VendorUrl);
                for (int i = 0; i < paramList.Count; i++)
                {
                    if (i == 0)
                    {
                        urlpath.AppendFormat("?{0}", paramList[i]);
                    }
                    else
                    {
                        urlpath.AppendFormat("&{0}", paramList[i]);
                    }
                }
                // The Uri constructor needs an absolute URI, so an empty or relative VendorUrl
                // throws here and the method returns false.
                uri = new Uri(urlpath.ToString());

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// VendorUrl sits at position 12 in the serialized order, after the payment fields numbered
        /// 6 to 11 and before the five AdditionValue fields numbered 13 to 17.
        /// </summary>
        [DataMember(Order = 12)]
        public string VendorUrl { get; set; }

        [DataMember(Order = 7)]
        public string AutoCloseAcceptedWindowTime { get; set; }

        [DataMember(Order = 18)]
        public string ForeignKey { get; set; }

        [DataMember(Order = 8)]
        public string DesktopPayment { get; set; }

        [DataMember(Order = 11)]
        public string SPSSystem { get; set; }

        [DataMember(Order = 9)]
        public string PaymentMethodCategory { get; set; }

        [DataMember(Order = 6)]
        public string Amount { get; set; }

        [DataMember(Order = 10)]
        public string PaymentTypeCode { get; set; }

        [DataMember(Order = 1)]
        public string Operator { get; set; }

        [DataMember(Order = 2)]
        public string Date { get; set; }

        [DataMember(Order = 3)]
        public string Nbr { get; set; }

        [DataMember(Order = 4)]
        public string Receipt { get; set; }

        [DataMember(Order = 5)]
        public string Sequence { get; set; }


        [DataMember(Order = 13)]
        public string AdditionValue1 { get; set; }

        [DataMember(Order = 14)]
        public string AdditionValue2 { get; set; }

        [DataMember(Order = 15)]
        public string AdditionValue3 { get; set; }

        [DataMember(Order = 16)]
        public string AdditionValue4 { get; set; }

        [DataMember(Order = 17)]
        public string AdditionValue5 { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Includes every public property, with nothing skipped. AppendFormat prints a null
            // property as empty text, so an unset field shows as "Name:".
            StringBuilder result = new StringBuilder();

            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .ToList()
                     .ForEach(prop =>
                     {
                         if (result.Length > 0)
                         {
                             result.Append(", ");
                         }
                         result.AppendFormat("{0}:{1}", prop.Name, prop.GetValue(this, null));
                     }
                     );

            return result.ToString();
        }
    }


    [DataContract(Namespace = "PaymentEngineService")]
    public class PaymentRequestResponse
    {
        /// <summary>
        /// All three fields start as empty strings, so a response left unfilled serializes empty
        /// text rather than null.
        /// </summary>
        public PaymentRequestResponse()
        {
            Status = string.Empty;
            Message = string.Empty;
            ForeignKey = string.Empty;
        }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string ForeignKey { get; set; }

        /// <summary>
        /// Item1 becomes Status and Item2 becomes Message; passing a null tuple throws
        /// NullReferenceException.
        /// </summary>
        public void SetStatus(Tuple<string, string> status)
        {
            Status = status.Item1;
            Message = status.Item2;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Produces a line such as "Status:..., Message:..., ForeignKey:...", with the order
            // following reflection.
            StringBuilder result = new StringBuilder();

            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .ToList()
                     .ForEach(prop =>
                     {
                         if (result.Length > 0)
                         {
                             result.Append(", ");
                         }
                         result.AppendFormat("{0}:{1}", prop.Name, prop.GetValue(this, null));
                     }
                     );

            return result.ToString();
        }
    }

    [DataContract(Namespace = "PaymentEngineService")]
    public class PaymentResultRequest
    {
        public PaymentResultRequest()
        {
            // ForeignKey is the only field and starts empty; it has to carry the key returned in
            // PaymentRequestResponse for the lookup to refer to that request.
            ForeignKey = string.Empty;
        }

        [DataMember]
        public string ForeignKey { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .ToList()
                     .ForEach(prop =>
                                 {
                                     if (result.Length > 0)
                                     {
                                         result.Append(", ");
                                     }
                                     result.AppendFormat("{0}:{1}", prop.Name, prop.GetValue(this, null));
                                 }
                     );

            return result.ToString();
        }
    }

    [DataContract(Namespace = "PaymentEngineService")]
    public class PaymentResultResponse
    {
        /// <summary>
        /// Every field starts as an empty string, so any field the service does not fill still
        /// serializes as empty text.
        /// </summary>
        public PaymentResultResponse()
        {
            ForeignKey = string.Empty;
            Status = string.Empty;
            Message = string.Empty;
            TenderAmount = string.Empty;
            ReferenceNumber = string.Empty;
            TenderName = string.Empty;
            Cardtype = string.Empty;
            CardNumber = string.Empty;
            AuthCode = string.Empty;
            ServiceFee = string.Empty;
        }

        [DataMember]
        public string ForeignKey { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string TenderAmount { get; set; }

        [DataMember]
        public string ReferenceNumber { get; set; }

        [DataMember]
        public string TenderName { get; set; }

        [DataMember]
        public string Cardtype { get; set; }

        [DataMember]
        public string CardNumber { get; set; }

        [DataMember]
        public string AuthCode { get; set; }

        [DataMember]
        public string ServiceFee { get; set; }

        /// <summary>
        /// Works like PaymentRequestResponse.SetStatus: the first tuple item goes to Status and the
        /// second to Message.
        /// </summary>
        public void SetStatus(Tuple<string, string> status)
        {
            Status = status.Item1;
            Message = status.Item2;
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Writes all ten fields as Name:Value pairs, in reflection order, separated by ", ".
            StringBuilder result = new StringBuilder();

            GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                     .ToList()
                     .ForEach(prop =>
                     {
                         if (result.Length > 0)
                         {
                             result.Append(", ");
                         }
                         result.AppendFormat("{0}:{1}", prop.Name, prop.GetValue(this, null));
                     }
                     );

            return result.ToString();
        }
    }
}
