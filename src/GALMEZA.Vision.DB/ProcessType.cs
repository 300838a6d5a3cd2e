namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// The vision process methods. Names from older versions that mean the same method are aliases.
    /// </summary>
    public enum ProcessType
    {
        EdgeFind,
        Search,
        TemplateMatch,
        ReferenceMatch = TemplateMatch,
        RANGE_DETECTION = TemplateMatch,
        FiducialIdentification,
        ReferenceMatch2 = FiducialIdentification,
        Color,
        Intensity,
        AutoFocus,
        Fiducial,
        ContourBlobCount,
        WaterShedBlobCount,
        LineCount,
        BlobColor,
        BlobInfo,
        BlobIntensity,
        TilesCount,
        TextRecognition,
        PointerCenterLine,
        PointerAngle,
        BriskTemplateMatch,
        ORBTemplateMatch,
        SIFTTemplateMatch,
        AKAZETemplateMatch
    }
}
