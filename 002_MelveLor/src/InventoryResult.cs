/*
 * Parses a server result whose "data" field holds item package records into an ItemPackages list,
 * after the base Result parsing has run.
 */
using System.Collections.Generic;


namespace MelveLor
{
    public class ItemPackageResult : Result
    {
        public ItemPackages items;

        protected override void OnParse(JSONObject json)
        {
            base.OnParse(json);
            items = ItemPackages.Create(json);
        }
    }

    public class ItemPackages : List<ItemPackage>
    {
        public ItemPackages() : base() { }

        public static ItemPackages Create(JSONObject json)
        {
            var ins = new ItemPackages();
            var resultField = json.GetField("data");
            // Without a "data" field the list stays empty rather than null; otherwise each element
            // is built by ItemPackage.Create and added in order.
            if (null != resultField)
            {
                using (var com = resultField.list.GetEnumerator())
                {
                    while (com.MoveNext())
                    {
                        var item = com.Current;
                        var com_acc = ItemPackage.Create(item, true);
                        ins.Add(com_acc);
                    }
                }
            }
            return ins;
        }
    }
}
