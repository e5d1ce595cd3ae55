/*
 * Normalizes identifiers: null becomes empty; otherwise lowercase, drop spaces, dots, hyphens and
 * underscores, then cut at the first '(' and then at the first ':'.
 */
using System;
using System.Linq;

namespace BravaTra.Droid.Utils
{
    public class StringUtil
    {
        public static string SimplifyIdentifier(string id)
        {
            if (id is null)
            {
                return String.Empty;
            }

            id = id.ToLowerInvariant().Replace(" ", String.Empty).Replace(".", String.Empty).Replace("-", String.Empty).Replace("_", String.Empty).Trim();
            // Example: "Foo-Bar (x)" becomes "foobar(x)", then "foobar".
            string[] parts = id.Split("(".ToCharArray());
            if (parts != null && parts.Count() > 1)
            {
                id = parts[0];
            }
            parts = id.Split(":".ToCharArray());
            if (parts != null && parts.Count() > 1)
            {
                id = parts[0];
            }
            return id;
        }
    }
}
