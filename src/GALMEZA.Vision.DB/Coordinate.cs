/*
 * One stored point of a search zone; Position orders the points within the zone.
 */
namespace GALMEZA.Vision.DB
{
    public class Coordinate
    {
        public int Id { get; set; }
        public int Position { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int SearchZoneId { get; set; }
    }
}
