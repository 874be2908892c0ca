/*
 * Result holding the unfulfilled exchanges, built after base parsing from the response's
 * "exchanges" array; a missing array gives an empty list.
 */
namespace MelveLor
{
    public class GetUnFullFilledExchangesResult : Result
    {
        public Exchanges Exchanges { get; set; }

        protected override void OnParse(JSONObject json)
        {
            base.OnParse(json);

            this.Exchanges = Exchanges.Create(json);
        }
    }
}
