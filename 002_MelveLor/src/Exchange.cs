/*
 * Builds an exchange record from JSON. Create reads either the nested "exchange" object or, for
 * list items, the object itself, and fills properties whose setters store private fields. Most
 * properties are write-only, so values set here cannot be read back through them.
 */
using System;

namespace MelveLor
{
    public class Exchange
    {
        public Exchange()
        {
        }

        public Guid TransactionId { get; set; }
        private ExchangeOptionTypes exchangeType;
        public ExchangeOptionTypes ExchangeType
        {
            set { exchangeType = value; }
        }
        public string ExchangeOptionIdentifier { get; set; }
        private decimal _fenroRiaTokenValue;
        public decimal FenroRiaTokenValue
        {
            set { _fenroRiaTokenValue = value; }
        }
        private int quantity;
        public int Quantity
        {
            set { quantity = value; }
        }
        private bool _isFree;
        public bool IsFree
        {
            set { _isFree = value; }
        }
        private string _segregation;
        public string Segregation
        {
            set { _segregation = value; }
        }

        public static Exchange Create(JSONObject json, bool isList = false)
        {
            Exchange obj = new Exchange();
            // Exchanges.Create passes each array item with isList true; a single response wraps
            // the record under "exchange".
            JSONObject Data = isList == false ? json["exchange"] : json;

            if (Data != null)
            {
                // A missing or malformed field here throws instead of defaulting; only the
                // segregation read below is guarded.
                obj.TransactionId = new Guid(Data.GetField("transaction_id").str);
                // A type string with no matching description falls back to Credit instead of
                // failing.
                obj.ExchangeType = Converter.EnumFromDescription<ExchangeOptionTypes>(Data.GetField("exchange_option_type").ToString()) ?? ExchangeOptionTypes.Credit;
                obj.ExchangeOptionIdentifier = Data.GetField("exchange_option_identifier").str;
                obj.FenroRiaTokenValue = Convert.ToDecimal(Data.GetField("fenroria_token_value").ToString());
                obj.Quantity = Convert.ToInt32(Data.GetField("quantity").ToString());
                obj.IsFree = Convert.ToBoolean(Data.GetField("is_free").str);
                // Segregation is optional: any exception while reading it leaves an empty string.
                try
                {
                    obj.Segregation = Data.GetField("game_segregation_category").str;
                }
                catch (Exception)
                {
                    obj.Segregation = string.Empty;
                }
            }

            // When Data is null the object keeps all defaults, including an empty Guid.
            return obj;
        }
    }
}
