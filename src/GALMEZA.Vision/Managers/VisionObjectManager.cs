using GALMEZA.Extensions;
using GALMEZA.Vision.Core.Interfaces;
using GALMEZA.Vision.Models;

namespace GALMEZA.Vision.Managers;

/// <summary>
///     Represents a manager for the <see cref="VisionObject">VisionObject</see> associated with a given step.
/// </summary>
public class VisionObjectManager : IVisionObjectManager
{
    /// <summary>
    ///     Represents data related to VisionObject and that data is also linked.
    /// </summary>
    public record VisionObjectLinkableData
    {
        /// <summary>
        ///     Creates an instance of <see cref="VisionObjectLinkableData" /> record.
        /// </summary>
        /// <param name="passed"> Return value of of judgement. </param>
        /// <param name="objects"> VisionObject list </param>
        public VisionObjectLinkableData(bool passed, IEnumerable<VisionObject> objects)
        {
            Passed = passed;
            // The sequence is copied, so later changes to the source collection do not alter the
            // stored list.
            Objects = objects.ToList();
        }

        /// <summary>
        ///     Return value of of judgement.
        /// </summary>
        public bool Passed { get; }

        /// <summary>
        ///     VisionObject list.
        /// </summary>
        public IReadOnlyList<VisionObject> Objects { get; }
    }

    /// <summary>
    /// Holds one entry per step id. Adding the same id again replaces the earlier entry.
    /// </summary>
    private readonly Dictionary<int, VisionObjectLinkableData> _objects;

    /// <summary>
    ///     Delegate declaration for simple events.
    /// </summary>
    public delegate void SimpleEvDelegate();

    /// <summary>
    ///     Delegate declaration for complex events.
    /// </summary>
    /// <param name="key"> Updated step's id. </param>
    public delegate void ComplexEvDelegate(int key);

    /// <summary>
    ///     Event that occurs after data cleanup.
    /// </summary>
    public event SimpleEvDelegate? EvCleared;

    /// <summary>
    ///     Events that occur after data is assigned.
    /// </summary>
    public event ComplexEvDelegate? EvUpdated;

    /// <summary>
    ///     Creates an instance of <see cref="VisionObjectManager" /> class.
    /// </summary>
    public VisionObjectManager()
    {
        _objects = new Dictionary<int, VisionObjectLinkableData>();
    }

    /// <summary>
    ///     Adds or replace object by key or index.
    /// </summary>
    /// <param name="key"> Key to replace or index to use when adding. </param>
    /// <param name="result"> Vision process' result that contains objects to register. </param>
    /// <exception cref="ArgumentNullException"> Exception thrown when given result is null. </exception>
    public void AddOrReplace(int key, IProcessResult result)
    {
        // The check sits outside the try, so a null result throws without raising EvUpdated.
        if (result is null)
            throw new ArgumentNullException(nameof(result));

        try
        {
            _objects.AddOrReplace(key,
                new VisionObjectLinkableData(result.Judge(), result.Objects.ToList()));
        }
        finally
        {
            // The event is raised in finally so subscribers hear about the key even when Judge()
            // or reading Objects throws. In that case the previous entry, if any, stays in place
            // and the exception still reaches the caller.
            EvUpdated?.Invoke(key);
        }
    }

    /// <summary>
    ///     Adds or replaces the objects of a step, registered as passed.
    /// </summary>
    public void AddOrReplace(uint stepId, IEnumerable<VisionObject> objects)
    {
        // The uint id is cast unchecked, so ids above int.MaxValue wrap to negative keys, e.g.
        // 4294967295 becomes -1. Objects added here are always stored as passed.
        _objects.AddOrReplace((int)stepId, new VisionObjectLinkableData(true, objects));
        EvUpdated?.Invoke((int)stepId);
    }

    /// <summary>
    ///     Gets the objects of a step, or null when the step has none registered.
    /// </summary>
    public IReadOnlyList<VisionObject> GetValue(uint stepId)
    {
        // Unlike GetRegisteredObjects, this returns null instead of throwing for an unregistered
        // step.
        return Contains((int)stepId) ? GetRegisteredObjects((int)stepId) : null;
    }

    /// <summary>
    ///     Verify if manager contains any object associated with a given step.
    /// </summary>
    /// <param name="stepId"> Id of the step that is associated with. </param>
    /// <returns></returns>
    public bool Contains(int stepId)
    {
        return _objects.ContainsKey(stepId);
    }

    /// <summary>
    ///     Gets VisionObject instances associated with a given step.
    /// </summary>
    /// <param name="stepId"> Id of the step that is associated with. </param>
    /// <returns></returns>
    public IReadOnlyList<VisionObject> GetRegisteredObjects(int stepId)
    {
        return GetRegisteredData(stepId).Objects;
    }

    /// <summary>
    ///     Gets a value indicating whether associated step was successful.
    /// </summary>
    /// <param name="stepId"> Id of the step that is associated with. </param>
    /// <returns></returns>
    public bool GetRegisteredResult(int stepId)
    {
        return GetRegisteredData(stepId).Passed;
    }
    
    /// <summary>
    ///     Removes registered objects and result of the step if found.
    /// </summary>
    /// <param name="stepId"> Id of the step that is associated with. </param>
    /// <returns> Return true if any values has removed, otherwise false. </returns>
    public bool Remove(int stepId)
    {
        // No event is raised here, so subscribers are not told about a removal, unlike
        // AddOrReplace and Clear.
        return _objects.Remove(stepId);
    }

    /// <summary>
    ///     Clears all step's results and associated objects.
    /// </summary>
    public void Clear()
    {
        _objects.Clear();
        // Raised after clearing so handlers see an empty manager.
        EvCleared?.Invoke();
    }


    /// <summary>
    ///     Gets all available <see cref="VisionObject">VisionObject</see>.
    /// </summary>
    /// <returns></returns>
    public List<VisionObject> GetAllObjects()
    {
        // Concatenates every step's objects. The order follows dictionary enumeration, which is
        // not guaranteed, and no objects give an empty list.
        return _objects.Values.SelectMany(o => o.Objects).ToList();
    }

    /// <summary>
    ///     Gets collection of <see cref="VisionObject">VisionObject</see> associated with the <see cref="Vision" /> given
    ///     step.
    /// </summary>
    /// <param name="stepId"> Id of the step that is associated with. </param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">
    ///     Exception thrown when step with a given Id has been removed or has not been
    ///     registered yet.
    /// </exception>
    /// <remarks>Call <see cref="Contains" /> method to verify if step has been registered correctly.</remarks>
    private VisionObjectLinkableData GetRegisteredData(int stepId)
    {
        // Throws for a step that was never registered or has been removed.
        if (!_objects.TryGetValue(stepId, out var data))
            throw new InvalidOperationException($"No step result registered for object with value '{stepId}'.");

        return data;
    }
}
