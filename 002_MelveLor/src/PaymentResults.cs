/*
 * List of PaymentResult built from a JSON array. A null argument yields an empty list; otherwise
 * each element of data.list is parsed in order and appended.
 */
using MelveLor;
using System.Collections.Generic;

namespace MelveLor
{
    public class PaymentResults : List<PaymentResult>
    {
        public static PaymentResults Create(JSONObject data)
        {
            PaymentResults paymentResults = new PaymentResults();

            if (data != null)
            {
                foreach (JSONObject json in data.list)
                {
                    PaymentResult paymentResult = PaymentResult.Create(json, true);
                    paymentResults.Add(paymentResult);
                }
            }
            return paymentResults;
        }
    }

}
