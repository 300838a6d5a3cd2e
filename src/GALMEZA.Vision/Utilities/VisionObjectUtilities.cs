/*
 * Reorders vision objects and renumbers them in place, setting each object's Name to Blob_n and
 * its BlobInfo.Index to n, its zero-based position in the new list. RearrangeVisionObjs chooses
 * the strategy: a nearest-neighbour chain from a reference point, ascending area, or a directional
 * sweep over axis-aligned enclosing rectangles. The sweep orders objects by one edge, then
 * repeatedly takes the leading object and emits, before it, the remaining objects whose centers
 * fall in its row or column on one side of it. Each path returns a new list that holds the same
 * object instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using GALMEZA.Extensions;
using GALMEZA.Mathematics;

using GALMEZA.Vision.Core.Models;
using GALMEZA.Vision.Models;

using Serilog;

namespace GALMEZA.Vision.Utilities;

public static class VisionObjectUtilities
{
    public static List<VisionObject> RearrangeVisionObjs(
        List<VisionObject> visionObjects,
        BlobCountSweepMode direction,
        Point? referencePoint = null)
    {
        if(direction == BlobCountSweepMode.LocationReference)
        {
            // LocationReference without a point falls back to TopToBottom and logs a warning.
            if (referencePoint == null)
            {
                var mode = BlobCountSweepMode.TopToBottom;

                Log.Warning(
                    messageTemplate: "Sweep mode is set to {SweepDirection} but no reference point was found. Sweep mode '{SweepModeToUse}' will be used instead.",
                    propertyValue0: BlobCountSweepMode.LocationReference,
                    propertyValue1: mode);

                return SweepImageUsingDefinedMode(visionObjects, mode);
            }
            return RearrangeBlobLocationsUsingReference(visionObjects, referencePoint.Value);
        }
        else if (direction == BlobCountSweepMode.ByArea)
        {
            return SweepImageUsingArea(visionObjects);
        }

        // Any other mode goes to the directional sweep, which throws for modes other than its four
        // directions.
        return SweepImageUsingDefinedMode(visionObjects, direction);
    }

    private static List<VisionObject> SweepImageUsingDefinedMode(List<VisionObject> visionObjects, BlobCountSweepMode mode)
    {
        var objects = SweepImageAndRearrangeObjects(visionObjects, mode);
        UpdateOrderedListIndices(objects);
        return objects;
    }

    private static List<VisionObject> SweepImageUsingArea(List<VisionObject> visionObjects)
    {
        // Smallest area comes first; OrderBy is stable, so equal areas keep their input order.
        var objects = visionObjects.OrderBy(x => x.BlobInfo.Area).ToList();
        UpdateOrderedListIndices(objects);
        return objects;
    }

    private static List<VisionObject> SweepImageAndRearrangeObjects(
        List<VisionObject> visionObjects,
        BlobCountSweepMode mode)
    {
        //Variables
        var orderableVObjs = new List<OrderableVisionObj>();

        //Validation and initialization
        foreach (var obj in visionObjects)
        {
            // Every blob must be a RectangleInfo; the check runs before any ordering, so a single
            // bad blob fails the whole call.
            if (obj.BlobInfo is not RectangleInfo blobRect)
                throw new InvalidOperationException("At least one blob is not a valid rectangle.");

            orderableVObjs.Add(new OrderableVisionObj(obj, blobRect.ToEnclosingRectangle()));
        }

        IOrderedEnumerable<OrderableVisionObj> collection;
        // Primary order: top edge ascending, bottom edge descending, left edge ascending or right
        // edge descending.
        switch (mode)
        {
            case BlobCountSweepMode.TopToBottom:
                collection = orderableVObjs.OrderBy(v => v.Top);
                break;
            case BlobCountSweepMode.BottomToTop:
                collection = orderableVObjs.OrderByDescending(v => v.Bottom);
                break;
            case BlobCountSweepMode.LeftToRigth:
                collection = orderableVObjs.OrderBy(v => v.Left);
                break;
            case BlobCountSweepMode.RightToLeft:
                collection = orderableVObjs.OrderByDescending(v => v.Right);
                break;
            default:
                throw new InvalidOperationException($"Direction '{mode}' is not valid.");
        }

        // The record compares by value, so entries with equal owner and rectangle collapse into
        // one.
        HashSet<OrderableVisionObj> objs = collection.ToHashSet();
        List<VisionObject> sortedVObjs = new();

        while (objs.Any())
        {
            // The first remaining entry leads the next row or column and is removed before its
            // neighbours are searched.
            OrderableVisionObj orderableVObj = objs.First();
            objs.Remove(orderableVObj);
            IEnumerable<OrderableVisionObj> itemsToOrder;
            switch (mode)
            {
                case BlobCountSweepMode.TopToBottom:
                case BlobCountSweepMode.BottomToTop:
                    // Row neighbours have centers inside the leader's vertical span and sit at or
                    // left of its left edge. For example, a leader spanning Y 10..50 at Left 100
                    // takes an object with Top 20 and Bottom 40 (center 30) at Left 20, but not
                    // one at Left 200, which later leads its own row.
                    itemsToOrder = objs
                        .Where(s => s.HasCenterInsideYLimits(orderableVObj) && s.Left <= orderableVObj.Left);
                    break;
                case BlobCountSweepMode.LeftToRigth:
                    // Column neighbours have centers inside the leader's horizontal span and tops
                    // at or above its top.
                    itemsToOrder = objs
                        .Where(s => s.HasCenterInsideXLimits(orderableVObj) && s.Top <= orderableVObj.Top);
                    break;
                case BlobCountSweepMode.RightToLeft:
                    // For RightToLeft, column neighbours must have bottoms at or below the
                    // leader's bottom.
                    itemsToOrder = objs
                        .Where(s => s.HasCenterInsideXLimits(orderableVObj) && s.Bottom >= orderableVObj.Bottom);
                    break;
                default:
                    throw new InvalidOperationException($"Direction '{mode}' is not valid.");
            }

            if (!itemsToOrder.Any())
            {
                // A leader with no neighbours is emitted on its own.
                sortedVObjs.Add(orderableVObj.Owner);
                continue;
            }

            switch (mode)
            {
                case BlobCountSweepMode.TopToBottom:
                case BlobCountSweepMode.BottomToTop:
                    collection = itemsToOrder.OrderBy(s => s.Left);
                    break;
                case BlobCountSweepMode.LeftToRigth:
                    collection = itemsToOrder.OrderBy(s => s.Top);
                    break;
                case BlobCountSweepMode.RightToLeft:
                    collection = itemsToOrder.OrderByDescending(s => s.Bottom);
                    break;
                default:
                    throw new InvalidOperationException($"Direction '{mode}' is not valid.");
            }

            // Neighbours come before their leader, so in the row example above the Left 20 object
            // is emitted first, then the leader.
            sortedVObjs.AddRange(collection.Select(s => s.Owner));
            sortedVObjs.Add(orderableVObj.Owner);
            foreach(var x in itemsToOrder)
            {
                objs.Remove(x);
            }
        }

        return sortedVObjs;
    }

    private static List<VisionObject> RearrangeBlobLocationsUsingReference(IEnumerable<VisionObject> visionObjects, Point reference)
    {
        var reArrangedObjs = new List<VisionObject>();
        Point currentPoint = reference;

        // The same instance listed twice is kept only once.
        HashSet<VisionObject> objsCopy = new(visionObjects);

        uint count = 0;

        while (objsCopy.Any())
        {
            // Greedy chain: each step picks the remaining object whose center is closest to the
            // current point, then moves the point to that center, so the result traces a path
            // rather than a global sort.
            var closestToPoint =
                objsCopy.MinBy(
                    x => GeometryUtilities.GetDistanceBetweenPoints(
                            currentPoint.ToFloatPoint(),
                            x.BlobInfo.Center.ToFloatPoint()));

            reArrangedObjs.Add(closestToPoint);
            objsCopy.Remove(closestToPoint);

            UpdateObjectIndex(closestToPoint, count);

            currentPoint = closestToPoint.BlobInfo.Center;
            count++;
        }

        return reArrangedObjs;
    }

    private static void UpdateOrderedListIndices(List<VisionObject> orderedObjectList)
    {
        uint count = 0;

        foreach (var obj in orderedObjectList)
        {
            UpdateObjectIndex(obj, count++);
        }
    }

    private static void UpdateObjectIndex(VisionObject visionObject, uint index)
    {
        if (visionObject == null)
            throw new ArgumentNullException("visionObject");

        // Zero-based, so the first object becomes Blob_0.
        visionObject.Name = $"Blob_{index}";
        visionObject.BlobInfo.Index = index;
    }

    private record OrderableVisionObj(VisionObject Owner, Rectangle Rectangle)
    {
        public int Top => Rectangle.Top;
        public int Left => Rectangle.Left;
        public int Right => Rectangle.Right;
        public int Bottom => Rectangle.Bottom;
        /// <summary>
        /// Centers lie halfway between edges, e.g. Left 3 and Right 8 give 5.5; Right and Bottom
        /// are X+Width and Y+Height, one past the last pixel.
        /// </summary>
        public double CenterX => (Rectangle.Left + Rectangle.Right) / 2d;
        public double CenterY => (Rectangle.Top + Rectangle.Bottom) / 2d;


        public bool HasCenterInsideYLimits(OrderableVisionObj limits)
        {
            if (limits == null)
                throw new ArgumentNullException("limits");

            // Throws when the candidate extends strictly past the leader at both top and bottom,
            // and that aborts the whole sweep.
            if (limits.Top > Top && limits.Bottom < Bottom)
                throw new InvalidOperationException($"Limits cannot be enclosed by the object being validated. Limit top, bottom: ({limits.Top},{limits.Bottom}). Obj top, bottom: ({Top}, {Bottom}).");

            return limits.IsInYRange(CenterY);
        }

        public bool HasCenterInsideXLimits(OrderableVisionObj limits)
        {
            if (limits == null)
                throw new ArgumentNullException("limits");

            // The same rule applies horizontally: a candidate that extends past the leader on both
            // sides throws.
            if (limits.Left > Left && limits.Right < Right)
                throw new InvalidOperationException($"Limits cannot be enclosed by the object being validated. Limit left, right: ({limits.Left},{limits.Right}). Obj left, right: ({Left}, {Right}).");

            return limits.IsInXRange(CenterX);
        }

        private bool IsInXRange(double value)
        {
            // Both bounds are inclusive.
            return Left <= value && Right >= value;
        }

        private bool IsInYRange(double value)
        {
            return Top <= value && Bottom >= value;
        }
    }
}
