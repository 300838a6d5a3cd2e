namespace GALMEZA.Vision.DB
{
    /// <summary>
    /// Shape of a search zone. <see cref="None"/> is a rectangular zone whose content is taken as connected components.
    /// </summary>
    public enum ShapeType
    {
        None,
        Rectangle,
        DualRectangle,
        Point,
        Annulus
    }
}
