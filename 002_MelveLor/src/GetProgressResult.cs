/*
 * Result for a saved progress request: after base parsing it copies the data, file and meta
 * strings and the saved_at number, then logs the save time.
 */
namespace MelveLor
{
    public class GetProgressResult : Result
    {
        public string Data { get; set; }

        public string Meta { get; set; }

        public string File { get; set; }

        public long SavedAt { get; set; }

        protected override void OnParse(JSONObject json)
        {
            base.OnParse(json);

            this.Data = json.GetField("data").str;
            this.File= json.GetField("file").str;
            this.Meta = json.GetField("meta").str;
            // saved_at is parsed from its JSON text with ToInt64, which throws if that text is not
            // a whole number.
            this.SavedAt = System.Convert.ToInt64(json.GetField("saved_at").ToString());

            Out.Log("Save at : " + SavedAt); 
        }
    }
}
