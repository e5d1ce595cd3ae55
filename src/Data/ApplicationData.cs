/*
 * Plain value type pairing a package name with an active flag.
 */
namespace BravaTra.Droid.Data
{
    public struct ApplicationData
    {
        public string PackageName;
        public bool Active;
    }
}
