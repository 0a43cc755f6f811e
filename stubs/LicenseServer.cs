// Stand-in for the licence server. The real server cannot be reached from here, so this one
// refuses every serial, trial request and registration: no check of the program is passed.
namespace Daldevel.Licensing
{
    public static class LicenseServer
    {
        /// <summary>
        /// Always false: the serial is refused.
        /// </summary>
        public static bool Validate(string serial) => false;
    }
}
