/*
 * Plain value type pairing an integer id with a reply string.
 */
namespace BravaTra.Droid.Data
{
    public struct ReplyValuePair
    {
        public int Id;
        public string Reply;
    }
}
