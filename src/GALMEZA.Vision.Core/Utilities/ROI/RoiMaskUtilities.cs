namespace GALMEZA.Vision.Core.Utilities.ROI
{
    /// <summary>
    /// Limits of rotation handling (degrees, and percent of match yield).
    /// </summary>
    public static class RoiMaskUtilities
    {
        /// <summary>Rotations below this are not applied.</summary>
        public const double MinAllowedRotation = 1;

        /// <summary>Rotations above this are not compensated.</summary>
        public const double MaxAllowedRotation = 45;

        /// <summary>How much a rotated match may fall below the unrotated one before it is rejected.</summary>
        public const double MaxRotatedMatchDiff = 5;

        /// <summary>How much the rotations of the blobs of one image may spread before they are not trusted.</summary>
        public const double MaxAllowedRotationStdDev = 3;
    }
}
