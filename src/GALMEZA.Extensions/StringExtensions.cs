using System;
using System.Collections.Generic;
using System.IO;

namespace GALMEZA.Extensions
{
    public static class StringExtensions
    {
        private static readonly HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".bmp", ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".gif"
        };

        /// <summary>Whether the path ends in a common image file extension (the file itself is not looked at).</summary>
        public static bool IsImageFilepath(this string path)
        {
            return !string.IsNullOrWhiteSpace(path) && ImageExtensions.Contains(Path.GetExtension(path));
        }
    }
}
