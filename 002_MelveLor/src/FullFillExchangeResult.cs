/*
 * Result that, after base parsing, reads the fulfilled exchange from the response's nested
 * "exchange" object.
 */
namespace MelveLor
{
    public class FullFillExchangeResult : Result
    {
        public Exchange Exchange { get; set; }

        protected override void OnParse(JSONObject json)
        {
            base.OnParse(json);

            this.Exchange = Exchange.Create(json);
        }
    }
}
