namespace GALMEZA.Vision.ImageProcessing
{
    // The feature matches of the four process types: each finds the key points with its own detector, the one that
    // FeatureMatchParameters takes from the step's process type.

    /// <summary>Feature match with BRISK key points.</summary>
    public class BriskMatchProcessor : FeatureMatchProcessor { }

    /// <summary>Feature match with ORB key points.</summary>
    public class ORBMatchProcessor : FeatureMatchProcessor { }

    /// <summary>Feature match with SIFT key points.</summary>
    public class SIFTMatchProcessor : FeatureMatchProcessor { }

    /// <summary>Feature match with AKAZE key points.</summary>
    public class AKAZEMatchProcessor : FeatureMatchProcessor { }
}
