/*
 * Lets callers show a plain Android toast of the given text and length in one call.
 */
using Android.Content;
using Android.Widget;

namespace BravaTra.Droid.Fragments
{
    public class ToastCustom
    {
        public static void Show(Context context, string text, ToastLength length)
        {
            Toast.MakeText(context, text, length).Show();
        }
    }
}
