// Stand-in for the maker's licence service, which grants rmSolve's licence and cannot be had
// here. It always refuses: no licence, no feature bits and no key, whatever is asked.
namespace rmLicense
{
    public static class LicenseService
    {
        public static bool TryGetLicense(out short featureBits)
        {
            featureBits = 0;
            return false;
        }

        public static bool RequestKey()
        {
            return false;
        }
    }
}
