/*
 * Holds string constants for one-to-one and group WhatsApp sender kinds.
 */
namespace BravaTra.Droid.Constants
{
    public class WhatsAppSender
    {
        public const string ONE_TO_ONE = "s.whatsapp.net";
        public const string GROUP = "g.us";
    }
}
