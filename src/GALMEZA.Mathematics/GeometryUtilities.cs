using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GALMEZA.Mathematics.Interfaces;

namespace GALMEZA.Mathematics
{
    public static class GeometryUtilities
    {
        /// <summary>
        /// The line in the mean direction of <paramref name="lines"/> through the mean of their defining points,
        /// i.e. their angles and their offsets (measured across that direction) averaged.
        /// </summary>
        public static LineDefinition GetAverageSimilarLine(IEnumerable<LineDefinition> lines)
        {
            double sumX = 0, sumY = 0, sumCos = 0, sumSin = 0;
            var count = 0;
            foreach (var line in lines)
            {
                double dx = line.P2.X - line.P1.X, dy = line.P2.Y - line.P1.Y, lengthSquared = dx * dx + dy * dy;
                // Each direction counts as its doubled angle (cos 2a, sin 2a), so a line counts the same whichever way it runs.
                sumCos += (dx * dx - dy * dy) / lengthSquared;
                sumSin += 2 * dx * dy / lengthSquared;
                sumX += line.P1.X + line.P2.X;
                sumY += line.P1.Y + line.P2.Y;
                count++;
            }

            // Halve the mean doubled angle; both forms give the same direction, each is exact for its half (vertical: (0, y)).
            var r = Math.Sqrt(sumCos * sumCos + sumSin * sumSin);
            var (dirX, dirY) = sumCos >= 0 ? (r + sumCos, sumSin) : (sumSin, r - sumCos);
            var centre = new PointF((float)(sumX / (2 * count)), (float)(sumY / (2 * count)));
            return new LineDefinition(centre, new PointF(centre.X + (float)dirX, centre.Y + (float)dirY));
        }

        /// <summary>The segment halfway between two segments: from the midpoint of their P1s to the midpoint of their P2s.</summary>
        public static LineSegment GetCentralizedLine(ILineSegment line1, ILineSegment line2)
        {
            return new LineSegment(GetMidPoint(line1.P1, line2.P1), GetMidPoint(line1.P2, line2.P2));
        }

        /// <summary>Even-odd rule: a point on an edge may fall either way.</summary>
        public static bool IsPointInPolygon(List<PointF> polygon, PointF point)
        {
            var inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                PointF a = polygon[i], b = polygon[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }

            return inside;
        }

        /// <summary>The segment from line.P1 toward line.P2 with the length <paramref name="targetLength"/>.</summary>
        public static LineSegment GetProjectedLine(ILineSegment line, double targetLength)
        {
            var scale = targetLength / line.Length;
            var end = new PointF((float)(line.P1.X + (line.P2.X - line.P1.X) * scale), (float)(line.P1.Y + (line.P2.Y - line.P1.Y) * scale));
            return new LineSegment(line.P1, end.ToIntegerPoint());
        }

        /// <summary>
        /// The angle in degrees at <paramref name="vertex"/> between the rays to <paramref name="p1"/> and <paramref name="p2"/>:
        /// unsigned in [0, 180]; signed in (-180, 180], the turn from the ray to p2 onto the ray to p1,
        /// positive clockwise on screen (image coordinates, y growing downward).
        /// </summary>
        public static double GetAngle(Point p1, Point p2, Point vertex, bool signed)
        {
            var angle = GetFormattedAngleTo180(GetDirection(vertex, p1) - GetDirection(vertex, p2));
            return signed ? angle : Math.Abs(angle);
        }

        /// <summary>Normalises an angle in degrees into (-180, 180].</summary>
        public static double GetFormattedAngleTo180(double angle)
        {
            var result = angle.GetFormattedAngleTo360();
            return result > 180 ? result - 360 : result;
        }

        /// <summary>Normalises an angle in degrees into [0, 360).</summary>
        public static double GetFormattedAngleTo360(this double angle) => (angle % 360 + 360) % 360;

        /// <summary>The intersection, rounded, of the infinite lines through the first two segments; null when parallel.</summary>
        public static Point? GetIntersection(IEnumerable<ILineSegment> lines)
        {
            var definitions = lines.Take(2).Select(l => new LineDefinition(l.P1, l.P2)).ToList();
            return definitions[0].GetIntersection(definitions[1])?.ToIntegerPoint();
        }

        public static double GetDistanceBetweenPoints(PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static Point GetMidPoint(Point a, Point b) => new PointF((a.X + b.X) / 2f, (a.Y + b.Y) / 2f).ToIntegerPoint();

        private static double GetDirection(Point from, Point to) => Math.Atan2(to.Y - from.Y, to.X - from.X) * 180 / Math.PI;
    }
}
