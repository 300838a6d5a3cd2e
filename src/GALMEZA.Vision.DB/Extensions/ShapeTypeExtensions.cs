namespace GALMEZA.Vision.DB.Extensions
{
    public static class ShapeTypeExtensions
    {
        /// <summary>Whether a search zone of this shape can be used by a process of the type.</summary>
        public static bool IsValidForProcess(this ShapeType shapeType, ProcessType processType)
            => ProcessVisionDbCatalog.IsValidForProcess(processType, shapeType);
    }
}
