/*
 * Computes the mean and population standard deviation of the Rotation values of a non-empty set of
 * shapes. The constructor takes a list copy of the input and rejects null or empty input.
 * RotationStats stays unset until Generate is called, and each call recomputes it from
 * ShapeCollection. The mean is computed first because the deviation pass subtracts it from every
 * rotation.
 */
using GALMEZA.Vision.Models;
using GALMEZA.Vision.Models.Interfaces;
using GALMEZA.Vision.Models.Stats;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GALMEZA.Vision.ImageProcessing.Helpers
{
    public class RotationStatsGenerator
    {
        public List<IShapeInfo> ShapeCollection { get; }
        /// <summary>
        /// Null until Generate has run at least once.
        /// </summary>
        public RotationInfoStats RotationStats { get; private set; }

        public RotationStatsGenerator(IEnumerable<IShapeInfo> rectangles)
        {
            if (rectangles is null)
                throw new ArgumentNullException(nameof(rectangles));
            if (!rectangles.Any())
                throw new ArgumentException("Shapes info collection is empty.");
            // ToList takes a fixed copy, so later Generate calls work on the same set even when
            // the source enumerable is lazy.
            ShapeCollection = rectangles.ToList();
        }

        public void Generate()
        {
            RotationStats = GetBlobRotationStatistics(ShapeCollection);
        }

        private static RotationInfoStats GetBlobRotationStatistics(ICollection<IShapeInfo> shapeInfoCollection)
        {
            var meanRotation = GetMeanRotation(shapeInfoCollection);
            var stdDevRotation = GetStdDevRotation(shapeInfoCollection, meanRotation);
            return new RotationInfoStats(shapeInfoCollection.Count, meanRotation, stdDevRotation);
        }

        private static double GetMeanRotation(ICollection<IShapeInfo> shapeInfoCollection)
        {
            // Returns 0 for null or empty input rather than letting Average throw on an empty
            // sequence.
            if (shapeInfoCollection == null || !shapeInfoCollection.Any())
                return 0;
            return shapeInfoCollection.Average(b => b.Rotation);
        }

        private static double GetStdDevRotation(ICollection<IShapeInfo> shapeInfoCollection, double meanRotation)
        {
            if (shapeInfoCollection == null || !shapeInfoCollection.Any())
                return 0;
            // Divides by Count, not Count - 1, so this is the population deviation: rotations 10,
            // 12, 14 give mean 12, squared deviations 4, 0, 4, sum 8, 8 / 3 ≈ 2.667, root ≈ 1.633.
            return Math.Sqrt(shapeInfoCollection.Sum(shape => Math.Pow(shape.Rotation - meanRotation, 2)) / shapeInfoCollection.Count);
        }
    }
}
