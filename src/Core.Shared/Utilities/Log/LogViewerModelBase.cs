/*
 * Abstract base for log plug-ins. It holds the Id, details, folders and the shared model counter,
 * and exposes its protected abstract operations only through explicit ILogViewerModel
 * implementations. Subclasses build models with CreateLogModel, which switches to FallbackLogModel
 * once the counter passes its maximum, and stamp them with GetUniqueTimeStamp. Construction
 * registers Stop on the dispose stack.
 */
using System;
using System.Collections.Generic;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Utilities.Log
{
    public abstract class LogViewerModelBase : ILogViewerModel
    {
        private int MaxColumnSize { get; }
        private bool IgnoreTimeZone { get; }

        public string Id { get; }
        public LogViewerModelDetails Details { get; }
        public IList<string> LogFolders { get; } = new List<string>();
        /// <summary>
        /// May be shared by several models; its total counts models from all of them.
        /// </summary>
        protected CompositeCounter ActiveLogModelsCounter { get; }
        /// <summary>
        /// Built on the LogFolders list object, so folders added after construction are searched
        /// too. details must not be null.
        /// </summary>
        protected ActiveLogFiles ActiveLogFiles { get; }
        protected abstract bool Started { get; set; }

        protected LogViewerModelBase(IDisposeStack disposeStack, string parentId, LogViewerModelDetails details, CompositeCounter activeLogModelsCounter, int maxColumnSize, bool ignoreTimeZone)
        {
            // Uses the runtime type name, so a subclass named SomeModel under parent "Host" gets
            // "Host.SomeModel".
            Id = $"{parentId}.{GetType().Name}";
            Details = details;
            ActiveLogModelsCounter = activeLogModelsCounter;
            MaxColumnSize = maxColumnSize;
            IgnoreTimeZone = ignoreTimeZone;
            ActiveLogFiles = new ActiveLogFiles(LogFolders, details.SupportedExtension);

            // The model stops when the host disposes its stack
            disposeStack.Push(new DisposableAction(() => { }, () => Stop()));
        }

        protected abstract bool IsFileCompatible(string fileName);
        protected abstract LogFilesDetails Start(Action<ProgressDetails> setProgress);
        protected abstract bool Stop();
        protected abstract LogFilesDetails AddLogFiles(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel, bool skipCompatibilityCheck = false);
        protected abstract LogFilesDetails Refresh(Func<bool> cancel);
        protected abstract Result<LogPreviewModel> GetPreview(string fileName, Func<bool> cancel);
        protected abstract bool UnwatchFile(string fileName);
        protected abstract bool Reset();
        protected abstract bool DeleteLogFiles();
        protected abstract ICollection<string> GetActiveLogFiles();
        protected abstract void ConsolidateDetails(ICollection<LogFileDetails> logFileDetails);

        protected LogModel CreateLogModel((int FileNameIndex, DateTime TimeStamp) key)
        {
            // Every call counts, fallbacks included. With Maximum 2, the first two calls give
            // LogModel and the third (total 3) gives a fallback. Each later call also gives a
            // fallback until a Reset lowers the total.
            if (ActiveLogModelsCounter.Increment(GetType().Name) > ActiveLogModelsCounter.Maximum)
            {
                return new FallbackLogModel(key, MaxColumnSize);
            }

            return new LogModel(key, MaxColumnSize);
        }

        // A time that repeats the previous message's time in that file moves on by one tick
        protected DateTime GetUniqueTimeStamp(LogFileDetails logFileDetails, DateTime dateTime)
        {
            // The time is converted before comparing. With conversion on, three records at
            // 10:00:05 get 10:00:05, one tick later and two ticks later, and a record at 10:00:06
            // keeps its time. Only the immediately previous time is compared.
            var timeStamp = IgnoreTimeZone ? dateTime : dateTime.ToLocalTime();
            var (previous, previousUnique) = logFileDetails.LastTimeStamp;
            var unique = timeStamp == previous ? previousUnique.AddTicks(1) : timeStamp;
            logFileDetails.LastTimeStamp = (timeStamp, unique);

            return unique;
        }

        /// <summary>
        /// The abstract members are protected, so these forwarders are the only way in from
        /// outside.
        /// </summary>
        bool ILogViewerModel.IsFileCompatible(string fileName) => IsFileCompatible(fileName);
        LogFilesDetails ILogViewerModel.Start(Action<ProgressDetails> setProgress) => Start(setProgress);
        bool ILogViewerModel.Stop() => Stop();
        LogFilesDetails ILogViewerModel.AddLogFiles(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel, bool skipCompatibilityCheck) => AddLogFiles(fileNames, setProgress, cancel, skipCompatibilityCheck);
        LogFilesDetails ILogViewerModel.Refresh(Func<bool> cancel) => Refresh(cancel);
        Result<LogPreviewModel> ILogViewerModel.GetPreview(string fileName, Func<bool> cancel) => GetPreview(fileName, cancel);
        bool ILogViewerModel.UnwatchFile(string fileName) => UnwatchFile(fileName);
        bool ILogViewerModel.Reset() => Reset();
        bool ILogViewerModel.DeleteLogFiles() => DeleteLogFiles();
        ICollection<string> ILogViewerModel.GetActiveLogFiles() => GetActiveLogFiles();
        void ILogViewerModel.ConsolidateDetails(ICollection<LogFileDetails> logFileDetails) => ConsolidateDetails(logFileDetails);
    }
}
