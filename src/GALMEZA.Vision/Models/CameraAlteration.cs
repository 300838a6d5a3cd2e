using GALMEZA.Vision.DB;
using System.Drawing;

namespace GALMEZA.Vision.Models
{
    // Pairs a camera with a bitmap.
    public record CameraMergeInput(Camera Camera, Bitmap Bitmap);
}
