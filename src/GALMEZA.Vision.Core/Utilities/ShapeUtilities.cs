/*
 * Rounds a shape's values in place and returns the same instance, so it can be used inside
 * expressions.
 */
using GALMEZA.Vision.Models.Interfaces;

namespace GALMEZA.Vision.Core.Utilities
{
    public static class ShapeUtilities
    {
        public static IShapeInfo ApplyRound(IShapeInfo shapeInfo, int decimals)
        {
            shapeInfo.ApplyRound(decimals);
            return shapeInfo;
        }
    }
}
