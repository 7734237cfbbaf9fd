/*
 * Declares the severity and audience enums, ILogModel for one parsed message, and ILogViewerModel,
 * the contract through which a host drives a log plug-in. As the host and the tests use it, the
 * host fills LogFolders, calls Start, then Refresh or AddLogFiles for new messages; Stop, Reset
 * and DeleteLogFiles end or clear the work.
 */
using System;
using System.Collections.Generic;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Log;

namespace Core.Shared.Interfaces.Log
{
    public enum Severity
    {
        Informational,
        Warning,
        Error,
        Fatal,
        /// <summary>
        /// The tests expect this for a record whose severity text is not a known one, such as
        /// "Debug".
        /// </summary>
        Fallback
    }

    public enum Audience
    {
        User,
        Developer
    }

    public interface ILogModel : IEmpty
    {
        /// <summary>
        /// Index into LogModelCache.FileNames, not the path itself.
        /// </summary>
        int FileNameIndex { get; }
        DateTime TimeStamp { get; }
        Severity Severity { get; }
        Audience Audience { get; }
        int ProcessId { get; }
        int ThreadId { get; }
        string Originator { get; }
        string Category { get; }
        string ClassName { get; }
        string Message { get; }
    }

    public interface ILogViewerModel
    {
        string Id { get; }
        LogViewerModelDetails Details { get; }
        IList<string> LogFolders { get; }

        bool IsFileCompatible(string fileName);
        LogFilesDetails Start(Action<ProgressDetails> setProgress);
        bool Stop();
        LogFilesDetails AddLogFiles(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel, bool skipCompatibilityCheck = false);
        LogFilesDetails Refresh(Func<bool> cancel);
        Result<LogPreviewModel> GetPreview(string fileName, Func<bool> cancel);
        bool UnwatchFile(string fileName);
        bool Reset();
        bool DeleteLogFiles();
        ICollection<string> GetActiveLogFiles();
        void ConsolidateDetails(ICollection<LogFileDetails> logFileDetails);
    }
}
