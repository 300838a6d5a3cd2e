/*
 * Blob-count processor whose blobs are the chessboard tiles that
 * GALMEZAImaging.LocateChessboardTiles finds in the source image.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.Vision.Core.ImageProcessing;
using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.ImageProcessing
{
    /// <summary>
    /// Counts the tiles of an upright chessboard, indexed as blobs.
    /// </summary>
    public class ChessboardTilesCountProcessor : BlobCountProcessorBase<BlobDetectionParameters>
    {
        public override bool IsObjectManagerRequired => false;

        /// <summary>
        /// Only the source image reaches the tile search; the returned image and tile list go back
        /// to BlobCountProcessorBase.
        /// </summary>
        protected override Image<Bgr, byte> LocateBlobs(Image<Bgr, byte> source, BlobDetectionParameters parameters, out List<VisionObject> detectedBlobs)
            => GALMEZAImaging.LocateChessboardTiles(source, out detectedBlobs);
    }
}
