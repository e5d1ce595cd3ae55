namespace BravaTra.Droid.Constants
{
    /// <summary>
    /// A messaging app that can be switched on in Applications: its package, in lower case, and
    /// its name.
    /// </summary>
    public class SupportedApplication
    {
        public string Package;
        public string Name;

        public SupportedApplication(string package, string name)
        {
            Package = package;
            Name = name;
        }
    }
}
