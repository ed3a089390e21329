// Stand-in for the closed licence and version library TF.Llt (see README): not the real library.
namespace TF.Llt
{
    /// <summary>
    /// Result of the licence and version check.
    /// </summary>
    public class LltResult
    {
        public bool DBVersionSufficient { get; set; }

        public bool APSServerVersionSufficient { get; set; }

        /// <summary>
        /// Always false: the stand-in grants no licence.
        /// </summary>
        public bool LicensesSufficient { get; set; }
    }
}
