/*
 * List of exchanges built from the "exchanges" array of a response; each item goes through
 * Exchange.Create with isList true, and a missing array yields an empty list.
 */
using System.Collections.Generic;

namespace MelveLor
{
    public class Exchanges : List<Exchange>
    {
        public Exchanges()
        {
        }

        public static Exchanges Create(JSONObject json)
        {
            Exchanges obj = new Exchanges();
            JSONObject Data = json.GetField("exchanges") as JSONObject;

            if (Data != null)
            {
                foreach (JSONObject item in Data.list)
                {
                    Exchange temp = Exchange.Create(item, true);
                    obj.Add(temp);
                }
               
            }

            return obj;
        }
    }
}
