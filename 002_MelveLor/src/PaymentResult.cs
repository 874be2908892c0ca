/*
 * Parses one game-item payment entry from JSON into typed properties. Unlike PaymentDetail.Create,
 * every key is read with no presence check, so game_id, transaction_id, item_id,
 * exchange_option_identifier, item_name, amount and created_date must all exist.
 */
using System.Globalization;
using MelveLor;

namespace MelveLor
{
    public class PaymentResult
    {
        public static PaymentResult Create(JSONObject json, bool isList = false)
        {
            PaymentResult paymentResult = new PaymentResult();

            paymentResult.game_id = json.GetField("game_id").str;
            // The JSON key transaction_id feeds the write-only transaction_payment_id property,
            // which stores it in _transactionPaymentId.
            paymentResult.transaction_payment_id = json.GetField("transaction_id").ToString();
            paymentResult.item_id = json.GetField("item_id").ToString();
            paymentResult.exchange_option_identifier = json.GetField("exchange_option_identifier").str;
            paymentResult.item_name = json.GetField("item_name").str;
            // The amount is parsed from its JSON text with the invariant culture.
            paymentResult.amount = double.Parse( json.GetField("amount").ToString(), CultureInfo.InvariantCulture);
            paymentResult.created_date = json.GetField("created_date").ToString();
            return paymentResult;
        }

        string _transactionPaymentId;

        public PaymentResult()
        {
        }

        public string transaction_payment_id { set { _transactionPaymentId = value; } }

        public string game_id { get; set; }
        public string exchange_option_identifier { get; set; }
        public string item_id { get; set; }
        public double amount { get; set; }
        public string item_name { get; set; }
        public string created_date { get; set; }
    }
}
