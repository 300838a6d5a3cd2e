/*
 * Edge detection choices: horizontal or vertical lines, or Sobel, Laplacian or Canny edges.
 */
namespace GALMEZA.Vision.Core.Models
{
    public enum EdgeDetectionOperation
    {
        DetectHorizontalLines,
        DetectVerticalLines,
        DetectEdgesSobel,
        DetectEdgesLaplacian,
        DetectEdgesCanny
    }
}
