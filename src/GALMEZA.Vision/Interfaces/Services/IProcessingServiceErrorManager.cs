using System;
using System.Linq;

namespace GALMEZA.Vision.Interfaces.Services
{
    /// <summary>
    /// Defines methods for managing error states and dispatching error messages within a processing service.
    /// </summary>
    /// <remarks>Implementations of this interface are responsible for coordinating error handling and
    /// communication between background processing operations and user interface components. This allows for thread-safe
    /// updates to error state and ensures that error messages are delivered to the appropriate recipients, such as
    /// message logs or UI dispatchers. Use this interface to decouple error management from specific service
    /// implementations and to facilitate testing or replacement of error handling logic.</remarks>
    public interface IProcessingServiceErrorManager
    {
        /// <summary>
        /// Sets the current processing error state to true and logs or displays the specified exception.
        /// </summary>
        /// <remarks>This method can be used to set the processing error state from any thread. When
        /// dispatching to the UI thread, it is typically called from background processing handlers to safely update UI
        /// components as needed.</remarks>
        /// <param name="ex">The exception that indicates the error that occurred.</param>
        /// <param name="useDispatcher">True if the error state should be set on the UI thread using its dispatcher; otherwise, false.</param>
        void SetProcessingErrorState(Exception ex, bool useDispatcher);

        /// <summary>
        /// Reports an error message to the message log.
        /// </summary>
        /// <remarks>This method can be used to report errors from any thread. When dispatching is
        /// required, it is typically called from background processing handlers to safely update UI components.</remarks>
        /// <param name="message">The error message to be added in the logger.</param>
        /// <param name="useDispatcher">True if the error message should be added using the UI dispatcher; otherwise, false.</param>
        void ReportErrorMessage(string message, bool useDispatcher);
    }
}
