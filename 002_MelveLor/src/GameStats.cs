/*
 * List of game stats that serializes itself into a JSON array string, one object per stat with
 * title, value and public fields.
 */
using System.Collections.Generic;

namespace MelveLor
{
    public class GameStats : List<GameStat>
    {
        public GameStats()
        {
        }

        public string ToJson()
        {
            JSONObject arrList = new JSONObject(JSONObject.Type.ARRAY);

            foreach (GameStat item in this)
            {
                JSONObject jsonItem = new JSONObject(JSONObject.Type.OBJECT);
                jsonItem.AddField("title", item.Title);
                jsonItem.AddField("value", item.Value);
                jsonItem.AddField("public", item.Public);
                arrList.Add(jsonItem);
            }

            // Print(false) requests output without pretty formatting.
            return arrList.Print(false);
        }
    }
}
