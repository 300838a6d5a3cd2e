using GALMEZA.Vision.DB;
using System.Drawing;

namespace GALMEZA.Vision.Models
{
    // Pairs a camera with a bitmap.
    public record CameraMergeInput(DB.Camera Camera, Bitmap Bitmap);
}
