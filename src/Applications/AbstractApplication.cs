/*
 * Holds a package name and two reply intent labels, all empty until a subclass assigns the
 * protected fields, and exposes them through getters.
 */
using System;

namespace BravaTra.Droid.Applications
{
    public class AbstractApplication
    {
        protected string Package = String.Empty;
        protected string ReplyIntentLabel = String.Empty;
        protected string ReplyAllIntentLabel = String.Empty;

        public AbstractApplication()
        {
        }

        public string GetPackage()
        {
            return Package;
        }

        public string GetReplyIntentLabel()
        {
            return this.ReplyIntentLabel;
        }

        public string GetReplyAllIntentLabel()
        {
            return this.ReplyAllIntentLabel;
        }
    }
}
