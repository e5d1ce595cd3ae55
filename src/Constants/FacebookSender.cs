/*
 * Holds string constants for one-to-one and group Facebook sender kinds.
 */
namespace BravaTra.Droid.Constants
{
    public class FacebookSender
    {
        public const string ONE_TO_ONE = "one_to_one";
        public const string GROUP = "group";
    }
}
