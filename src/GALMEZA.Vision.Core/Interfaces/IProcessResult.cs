using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using GALMEZA.CommonModels.Columnizable;
using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.Core.Interfaces
{
    /// <summary>
    /// The result of a vision process: its image, the objects found, and how it is judged.
    /// </summary>
    public interface IProcessResult
    {
        JudgementType JudgeType { get; }
        string Details { get; set; }
        List<VisionObject> Objects { get; set; }
        Bitmap Bitmap { get; }
        Image<Bgr, byte> Image { get; set; }

        bool Judge();
        bool Judge(object context);
        JudgeResult DetailedJudge();
        JudgeResult DetailedJudge(object context);
        void ChangeRange(object newMin, object newMax);
        void SetComparisonValue(object newValue);
        object GetComparisonValue();
        void SetMin(object newMin);
        void SetMax(object newMax);
        ExecutionResult ToExecutionResult();

        /// <summary>Adds the objects that the result does not hold yet.</summary>
        void MergeWithObjectSet(IEnumerable<VisionObject> objects)
        {
            Objects ??= new List<VisionObject>();
            Objects.AddRange(objects.Where(o => !Objects.Contains(o)).ToList());
        }

        void SetNewObjectSet(IEnumerable<VisionObject> objects) => Objects = objects.ToList();

        void ReplaceImage(Image<Bgr, byte> image) => Image = image;

        /// <summary>One row per object: its index, its name and its shape's values.</summary>
        IEnumerable<RowColumnValueSet> GetPresentableData()
        {
            return (Objects ?? new List<VisionObject>()).Select(o => new RowColumnValueSet(
                o.BlobInfo?.Index,
                o.Name,
                o.BlobInfo == null ? null : new Dictionary<string, object>
                {
                    ["Center X"] = o.BlobInfo.Center.X,
                    ["Center Y"] = o.BlobInfo.Center.Y,
                    ["Area"] = o.BlobInfo.Area,
                    ["Rotation"] = o.BlobInfo.Rotation
                }));
        }
    }
}
