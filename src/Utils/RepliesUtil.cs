/*
 * Rebuilds the shared reply list from the "reply_type" setting. It uses the user's single own text
 * or the fun or generic string array, and numbers each entry by its position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using BravaTra.Droid.Data;

namespace BravaTra.Droid.Utils
{
    /// <summary>
    /// Holds the replies of the chosen reply type, in the current language.
    /// </summary>
    public class RepliesUtil
    {
        public static List<ReplyValuePair> Replies = new List<ReplyValuePair>();

        public static void RefreshReplies()
        {
            var settings = Application.Context.GetSharedPreferences("settings", FileCreationMode.Private);
            string[] texts;
            // A missing or unrecognised type falls through to the generic replies.
            switch (settings.GetString("reply_type", null))
            {
                case "own":
                    // An own reply that was never saved still gives a list of one entry, holding
                    // an empty string.
                    texts = new string[] { settings.GetString("own_reply", string.Empty) };
                    break;
                case "fun":
                    texts = Application.Context.Resources.GetStringArray(Resource.Array.replies_fun);
                    break;
                default:
                    texts = Application.Context.Resources.GetStringArray(Resource.Array.replies_generic);
                    break;
            }

            var replies = new List<ReplyValuePair>();
            // Ids are array positions, so the third text gets Id 2.
            for (var i = 0; i < texts.Length; i++)
            {
                replies.Add(new ReplyValuePair { Id = i, Reply = texts[i] });
            }
            // The whole list is swapped in one assignment, so code still holding the previous list
            // keeps seeing it unchanged.
            Replies = replies;
        }
    }
}
