/*
 * Builds a PaymentDetail from a payment JSON object. The string fields come from its nested
 * "payment_response" object, and the item list comes from "gameitem_responses". Each field is
 * copied only when its key is present, so absent keys leave the empty-string defaults, while
 * created_date and payment_results stay null.
 */
using MelveLor;

namespace MelveLor
{
    // BraroLin Payment Detail
    public class PaymentDetail
    {
        public static PaymentDetail Create(JSONObject json)
        {
            PaymentDetail paymentDetail = new PaymentDetail();
            // Without "payment_response", no string field is filled.
            if (json.GetField("payment_response") != null)
            {
                JSONObject json1 = json.GetField("payment_response");
                if (json1.GetField("short_description"))
                {
                    paymentDetail.short_description = json1.GetField("short_description").str;
                }
                
                if (json1.GetField("playtoken"))
                {
                    // playtoken and created_date take the node's text from ToString rather than
                    // its str value, unlike the other fields.
                    paymentDetail.playtoken = json1.GetField("playtoken").ToString();
                }
                if (json1.GetField("payment_id"))
                {
                    paymentDetail.payment_id = json1.GetField("payment_id").str;
                }
                if (json1.GetField("created_date"))
                {
                    paymentDetail.created_date = json1.GetField("created_date").ToString();
                }
                if (json1.GetField("status"))
                {
                    paymentDetail.status = json1.GetField("status").str;
                }
                if (json1.GetField("status_message"))
                {
                    paymentDetail.status_message = json1.GetField("status_message").str;
                }
                if (json1.GetField("private_info"))
                {
                    paymentDetail.private_info = json1.GetField("private_info").str;
                }
            }

            // Item results are parsed by PaymentResults.Create, which expects each listed entry to
            // carry all of the item keys.
            if (json.GetField("gameitem_responses") != null)
            {
                paymentDetail.payment_results = PaymentResults.Create(json.GetField("gameitem_responses"));
            }
            return paymentDetail;
        }

		public string created_date;

		public PaymentResults payment_results;

		public string payment_response = System.String.Empty;

		public string short_description = System.String.Empty;

		public string playtoken = System.String.Empty;

		public string payment_id = System.String.Empty;

		public string status = System.String.Empty;

		public string status_message = System.String.Empty;

		public string private_info = System.String.Empty;
    }
}
