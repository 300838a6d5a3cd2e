/*
 * The advanced morphology operations on blobs: border rejection, size filtering, contour filling,
 * convex hull.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum AdvancedMorphoOperation
    {
        RejectBlobsOnImageBorder,
        RemoveSmallObjects,
        RemoveBigObjects,
        FillContours,
        ConvexHull
    }
}
