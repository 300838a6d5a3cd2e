/*
 * Name, index, centre and enclosing rectangle of one object in an execution result.
 */
using System.Drawing;

namespace GALMEZA.Vision.Models
{
    public record ExecutionShapeInfo(string Name, uint Index, Point Center, Rectangle EnclosingRectangle);
}
