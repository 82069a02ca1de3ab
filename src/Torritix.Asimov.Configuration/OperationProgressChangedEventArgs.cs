using System.Linq;

namespace Torritix.Asimov.Configuration
{
    /// <summary>
    /// This class is used to communicate the progress data of the service to the client using a
    /// <c>ServiceStateMonitor</c> object.
    /// </summary>
    public class OperationProgressChangedEventArgs
    {
        /// <summary>
        /// Only code in this assembly can construct these arguments, so clients receive them but
        /// never build them.
        /// </summary>
        internal OperationProgressChangedEventArgs(long progressSequence, string operationId,
            string operationName, string progressItemName, int currentItem, int totalItems,
            long bytesDownloaded, long totalBytesToDownload, float stageCompletion, float completion, string stage,
            ServiceStateMonitor.OperationCategory operationCategory,
            ServiceStateMonitor.EstimatedDuration estimatedDuration, bool completed, bool faulted, bool cancelRequested, bool canceled)
        {
            // Per the property docs, this sequence is shared across all operations, so a gap
            // between two received values means messages were lost, whichever operation they
            // belonged to.
            this.ProgressSequence = progressSequence;
            this.OperationId = operationId;
            this.OperationName = operationName;
            this.ProgressItemName = progressItemName;
            // No check ties CurrentItem to TotalItems; any value pair is stored as given,
            // including zero totals.
            this.CurrentItem = currentItem;
            this.TotalItems = totalItems;
            // Byte counts are not checked against each other either, so a consumer dividing by
            // TotalBytesToDownload must handle zero.
            this.BytesDownloaded = bytesDownloaded;
            this.TotalBytesToDownload = totalBytesToDownload;
            // Category and duration are assigned before the completion values, but the order has
            // no effect because every parameter is stored as given.
            this.OperationCategory = operationCategory;
            this.EstimatedDuration = estimatedDuration;
            // StageCompletion covers the current Stage, while Completion covers the whole
            // operation; the two float values are not range-checked.
            this.StageCompletion = stageCompletion;
            this.Completion = completion;
            this.Stage = stage;
            // These flags are independent; per the Canceled docs, Completed may be true with
            // Canceled false when a cancel arrives too late.
            this.Completed = completed;
            this.Faulted = faulted;
            // CancelRequested can be true while Canceled stays false until the cancel is
            // confirmed.
            this.CancelRequested = cancelRequested;
            this.Canceled = canceled;
        }

        /// <summary>
        /// The progress sequence number. Adjacent messages in this sequence are globally adjacent. 
        /// That is, any message loss will be visible for messages from all operations. 
        /// This allows a service to place limits on the number of entries it maintains in the 
        /// progress queue at any given time.
        /// </summary>
        public long ProgressSequence { get; private set; }

        /// <summary>
        /// The (possibly system generated) unique id for a service operation.
        /// </summary>
        public string OperationId { get; private set; }

        /// <summary>
        /// The operation identifier.
        /// This will be a corporate resource identifier (CRI) in the case of a corporate application 
        /// operation, a unique identifier in the cases of library operations (such as a custom update), 
        /// or a command line for shell execute operations.
        /// </summary>
        public string OperationName { get; private set; }

        /// <summary>
        /// The specific item currently being processed by the oeration.
        /// 
        /// This will be specific to the operation currently in progress. For publishing operations, this 
        /// may be the specific file being operated upon. For application operations, this might be
        /// the CRI of the specific app being targeted.
        /// </summary>
        public string ProgressItemName { get; private set; }

        /// <summary>
        /// The current item count. This is designed such that it may be used to indicate progress out of the 
        /// total number of <c>ProgressItems</c>.
        /// 
        /// Note that for publishing operations, this number might not be the same as the bytes downloaded.
        /// While this field is specifically intended to describe progress as N out of M, it may be used to 
        /// convey any sort of job progress that a service and client choose.
        /// </summary>
        public int CurrentItem { get; private set; }

        /// <summary>
        /// The total number of items involved in the operation. 
        /// 
        /// This may be either a count of publishing items, as in the number of files, or the 
        /// number of targeted endpods for an application operation.
        /// </summary>
        public int TotalItems { get; private set; }

        /// <summary>
        /// Specifically targeted for publishing operations, this field indicates how much has already been 
        /// completed.
        /// </summary>
        public long BytesDownloaded { get; private set; }

        /// <summary>
        /// Specifically targeted for publishing operations, this field indicates how much data is expected 
        /// to be downloaded for the current operation, should all the operation items be complete.
        /// </summary>
        public long TotalBytesToDownload { get; private set; }

        /// <summary>
        /// This value represents the percentage completion of the particular progress.
        /// </summary>
        public float StageCompletion { get; private set; }

        /// <summary>
        /// Identifies the operation category of the currently running operation.
        /// A category of <c>Indeterminate</c> indicates that there's no valid progress indication to 
        /// be given. Watch for this at the start of an operation. An operation won't indicate a valid category
        /// until it's ready for it. 
        /// </summary>
        public ServiceStateMonitor.OperationCategory OperationCategory { get; private set; }

        /// <summary>
        /// This field estimates the time remaining until completion.
        /// </summary>
        public ServiceStateMonitor.EstimatedDuration EstimatedDuration { get; private set; }

        /// <summary>
        /// An overall estimate of the percentage completed so far.
        /// </summary>
        public float Completion { get; private set; }

        /// <summary>
        /// An identifier indicative of the operations current thrust.
        /// </summary>
        public string Stage { get; private set; }

        /// <summary>
        /// Indicates whether the operation is complete.
        /// </summary>
        public bool Completed { get; private set; }

        /// <summary>
        /// Indicates whether an unexpected error occurred during the operation.
        /// </summary>
        public bool Faulted { get; private set; }

        /// <summary>
        /// Indicates whether an attempted cancel operation received a response.
        /// </summary>
        public bool CancelRequested { get; private set; }

        /// <summary>
        /// Indicates that a cancel operation has been positively identified and terminated.
        /// 
        /// Note that it's possible that an operation was completed as an attempt to cancel it was made.
        /// In such circumstances <c>Canceled</c> would be <c>false</c> and 
        /// <c>Completed</c> would be <c>true</c>.
        /// </summary>
        public bool Canceled { get; private set; }
    }
}
