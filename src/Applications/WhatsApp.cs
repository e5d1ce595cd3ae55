/*
 * Derives from AbstractApplication without setting any field, so it keeps the base defaults.
 */
namespace BravaTra.Droid.Applications
{
    public class WhatsApp : AbstractApplication
    {
        public WhatsApp() : base()
        {
        }
    }
    
}
