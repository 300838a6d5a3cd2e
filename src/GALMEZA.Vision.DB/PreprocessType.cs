/*
 * Preprocessing method types. Aliases share one numeric value, so turning a value back into a name
 * yields only one of its aliases.
 */
namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// The pre-processing methods. Names from several versions that mean the same method are aliases.
    /// </summary>
    public enum PreprocessType
    {
        /// <summary>
        /// None is 0, which is what an unset PreprocessType field such as PreprocessMethod.Type
        /// holds.
        /// </summary>
        None,
        ExtractPlane,
        ToGrayscale,
        Binarize,
        SetBrightnessContrastGamma,
        /// <summary>
        /// The _Clone variants are separate values, not aliases of the methods they follow.
        /// </summary>
        SetBrightnessContrastGamma_Clone,
        SetBrightnessContrastGammaPerChannel,
        SetBrightnessContrastGammaPerChannel_Clone,
        Denoise,
        AdaptiveFilterDenoise,
        BilateralFilterDenoise,
        SelectBitwiseOperation,
        SelectMorphoOperation,
        /// <summary>
        /// These aliases take SelectMorphoOperation's value, so SelectComparisonOperation still
        /// gets the next number after it.
        /// </summary>
        MorphologicalOperation = SelectMorphoOperation,
        MorphologicalOperations = SelectMorphoOperation,
        Morphology = SelectMorphoOperation,
        SelectComparisonOperation,
        SelectMathOperation,
        SelectAdvancedMorphoOperation,
        SelectEdgeDetectionOperation,
        SelectTransformImage,
        Sharpen,
        HistogramEqualization,
        SetColorThreshold,
        SetGrayThreshold,
        SetThinning,
        LocalVarianceThreshold,
        Normalize,
        HysteresisThreshold,
        AdaptiveThreshold,
        AdaptiveHistogramEqualization,
        SkewCorrection,
        UnsharpMasking,
        DCTDenoise
    }
}
