/*
 * Result that, after the base parse, builds a PaymentDetail from the same JSON.
 */
using MelveLor;


namespace MelveLor
{
    public class PaymentDetailResult : Result
    {
        public PaymentDetail paymentDetail;

        protected override void OnParse(JSONObject json)
        {
            base.OnParse(json);
            paymentDetail = PaymentDetail.Create(json);
        }
    }
}
