/*
 * Contract exposing a package string plus reply and reply-all intent labels.
 */
namespace BravaTra.Droid.Applications
{
    public interface IApplication
    {
        string GetPackage();
        string GetReplyIntentLabel();
        string GetReplyAllIntentLabel();
    }
}
