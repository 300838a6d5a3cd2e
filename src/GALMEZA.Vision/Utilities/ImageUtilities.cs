/*
 * Draws the rotated rectangles of a set of vision objects onto an image in place: a lazy filter
 * keeps only objects whose blob info is a RectangleInfo, and each rectangle's vertices go to the
 * imaging routine with a line thickness of 2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;

using Emgu.CV;

using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.Utilities;

[SupportedOSPlatform("Windows")]
public static class ImageUtilities
{
    public static void DrawRectanglesOnImage<TColor, TDepth>(
        ref Image<TColor, TDepth> image, 
        IEnumerable<VisionObject> blobs, 
        Color color) where TColor : struct, IColor where TDepth : new()
    {
        // An empty input is a no-op, while a non-empty input with no rectangle blobs throws below.
        if (!blobs.Any()) return;

        //Get only rectangularInfo
        IEnumerable<RectangleInfo> rectangles = GenerateRectangleCollection(blobs);

        if (!rectangles.Any())
            throw new InvalidOperationException("There is no rectangle info to draw.");

        //Draw if any
        foreach (var rect in rectangles)
        {
            for (int j =0; j < rect.Vertices.Count; j++)
            {
                rect.Vertices[j] = new Point
                {
                    X = rect.Vertices[j].X,
                    Y = rect.Vertices[j].Y
                };
            }

            GALMEZAImaging.DrawRotatedRectangle(ref image, rect.Vertices, color, 2);
        }
    }

    private static IEnumerable<RectangleInfo> GenerateRectangleCollection(IEnumerable<VisionObject> visionObjects)
    {
        if (!visionObjects.Any()) yield break;

        foreach (var obj in visionObjects)
        {
            // Objects with null or non-rectangular blob info are skipped.
            if (obj.BlobInfo is RectangleInfo rectInfo)
                yield return rectInfo;
        }
    }
}
