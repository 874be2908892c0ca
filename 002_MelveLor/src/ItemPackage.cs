/*
 * Holds one package entry read from a JSON object. Every field is a string and defaults to empty
 * until Create fills it.
 */
namespace MelveLor {
	/**
     *  Class đối tượng package trả về
     */
 
    public class ItemPackage {
        public string id = string.Empty;
        public string name = string.Empty;
        public string icon = string.Empty;
        public string value = string.Empty;
        public string game_Name = string.Empty;
        public string currency = string.Empty;
        public string exchange_option_identifier = string.Empty;

        public ItemPackage () { }

        /// <summary>
        /// A null json yields an item with all fields empty. id and value are taken with ToString()
        /// while the other fields use .str. icon and currency are never filled here, so they stay
        /// empty.
        /// </summary>
        public static ItemPackage Create(JSONObject json, bool isList = false) {
            ItemPackage item = new ItemPackage();
            if ( json != null ) {
                item.id = json.GetField("package_id").ToString();
                item.name = json.GetField("package_name").str;
                item.value = json.GetField("play_token_value").ToString();
                item.game_Name = json.GetField("game_name").str;
                item.exchange_option_identifier = json.GetField("exchange_option_identifier").str;
            }
            return item;
        }
    }
}
