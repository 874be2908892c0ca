/*
 * Game statistic entry: title, value text and a public flag.
 */
namespace MelveLor
{
    public class GameStat
    {
        public GameStat()
        {
        }

        public string Title { get; set; }
        public string Value { get; set; }
        public bool Public{ get; set; }
    }
}
