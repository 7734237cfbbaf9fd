/*
 * Reads binary .log files through LogFileReader and turns their messages into log models for the
 * viewer base class. Start first watches each configured log folder and its parent, then scans the
 * folders and passes the matching files to AddLogFiles. AddLogFiles opens each new compatible file
 * in parallel, reads all its messages and keeps the open reader in Files. Refresh later asks every
 * open reader for messages added since its stored CurrentIndex and TopIndex, so each call returns
 * only new entries. Watcher events are posted to the dispatcher, and IgnoreChanges makes them do
 * nothing while CleanUp closes readers and empties Files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Disposables;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.Generics;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Log;
using Core.Shared.Utilities.Process;
using Core.Shared.Utilities.Progress;
using Fei.Infra.LogReader;

namespace FEILoggingLogViewerPlugin
{
    public sealed class FEILoggingLogViewerModel : LogViewerModelBase
    {
        /// <summary>
        /// Produced with nameof, so each constant's text equals its own identifier;
        /// FEISeverityToSeverity matches the reader's severity string against them with an exact,
        /// case-sensitive switch.
        /// </summary>
        private const string Informational = nameof(Informational);
        private const string Warning = nameof(Warning);
        private const string Error = nameof(Error);
        private const string Fatal = nameof(Fatal);

        /// <summary>
        /// CleanUp sets this for as long as it is closing readers, so watcher callbacks and
        /// dispatcher posts queued before or during that time return without touching Files or
        /// FileSystemWatchers.
        /// </summary>
        private bool IgnoreChanges { get; set; }
        protected override bool Started { get; set; }

        /// <summary>
        /// Keyed by the full path of the watched directory; UnwatchFolder looks entries up by the
        /// FullPath of a deletion event.
        /// </summary>
        private Dictionary<string, FileSystemWatcherDetails> FileSystemWatchers { get; } = new Dictionary<string, FileSystemWatcherDetails>();
        /// <summary>
        /// Holds one open reader per loaded file. An entry stays until UnwatchFile or CleanUp
        /// closes it; files that fail to open are never added.
        /// </summary>
        private Dictionary<string, FEILogFileDetails> Files { get; } = new Dictionary<string, FEILogFileDetails>();

        /// <summary>
        /// The details declare .log as the only supported extension and allow GetActiveLogFiles to
        /// be used.
        /// </summary>
        public FEILoggingLogViewerModel(IDisposeStack disposeStack, string parentId, CompositeCounter activeLogModelsCounter, int maxColumnSize, bool ignoreTimeZone)
            : base(disposeStack, parentId, new LogViewerModelDetails {Description = "FEI binary log reader (*.log)", SupportedExtension = ".log", CanReturnActiveFiles = true, DelayedStart = false}, activeLogModelsCounter, maxColumnSize, ignoreTimeZone)
        {
            // Preload
            ForceLoadOfThirdParty();
        }

        protected override bool IsFileCompatible(string fileName)
        {
            // Checks the extension first, so files of any other type are never opened.
            if (!Path.GetExtension(fileName).CompareIgnoreCase(Details.SupportedExtension))
            {
                return false;
            }

            try
            {
                // Opened with FileShare.ReadWrite so a file that another process is still writing
                // can be inspected. Any failure, such as the five-second wait for access running
                // out, ends in the catch and gives false.
                using (var stream = IOUtils.OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, TimeSpan.FromSeconds(5)))
                {
                    // A file shorter than four bytes leaves the unread buffer bytes at zero. The
                    // two accepted signatures differ only in their first byte.
                    var header = new byte[4];
                    stream.Read(header, 0, header.Length);

                    return header.ContentIsSameAs(new byte[] {0xF4, 0x57, 0x42, 0x5F}) || header.ContentIsSameAs(new byte[] {0xF5, 0x57, 0x42, 0x5F});
                }
            }
            catch (Exception)
            {
                // Nothing to do here
            }

            return false;
        }

        protected override LogFilesDetails Start(Action<ProgressDetails> setProgress)
        {
            // Watchers are created before the scan, and Started is set before it, so files that
            // appear while loading still raise events.
            WatchFolders(LogFolders);

            Started = true;

            return LoadLogFiles(setProgress);
        }

        protected override bool Stop()
        {
            // Dispose all Watchers
            foreach (var fileSystemWatcherDetails in FileSystemWatchers.Values)
            {
                // Watchers are disposed first so that no more events arrive while Reset closes the
                // readers. Reset does not delete the files.
                fileSystemWatcherDetails.Dispose();
            }

            FileSystemWatchers.Clear();

            Started = false;

            return Reset();
        }

        /// <summary>
        /// Keeps only compatible names that are not already keys of Files, comparing without regard
        /// to case. Names whose OpenLogFile result is empty are skipped and not stored, so a later
        /// call tries them again. The lock on Files guards both the result list and the dictionary,
        /// because the loop body runs on several threads.
        /// </summary>
        protected override LogFilesDetails AddLogFiles(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel, bool skipCompatibilityCheck = false)
        {
            var logModels = new List<ILogModel>();
            var compatibleFileNames = skipCompatibilityCheck ? fileNames : fileNames.Where(IsFileCompatible).ToList();
            var fileNamesToAdd = compatibleFileNames.Except(Files.Keys, StringComparer.OrdinalIgnoreCase).ToList();
            var combinedProgress = new CombinedProgress<string>(fileNamesToAdd, setProgress);

            Parallel.ForEach(fileNamesToAdd, new ParallelOptions { MaxDegreeOfParallelism = HostingEnvironment.MaxDegreeOfParallelism}, fileName =>
            {
                var logFileDetails = OpenLogFile(fileName);
                if (logFileDetails.IsEmpty)
                {
                    return;
                }

                // A freshly opened file has CurrentIndex -1, so this first read returns every
                // message in the file.
                var tmpLogModels = GetLogModels(logFileDetails, progress => combinedProgress.Update(fileName, (int) progress.Percentage), cancel);
                
                lock (Files)
                {
                    logModels.AddRange(tmpLogModels);
                    Files.Add(fileName, logFileDetails);
                }
            });
            
            combinedProgress.Complete();

            ActiveLogModelsCounter.Reset(nameof(FEILoggingLogViewerModel));

            // The models come only from the files added in this call, but the details cover every
            // file in Files.
            return (logModels, GetAllLogFileDetails());
        }

        /// <summary>
        /// Reads only the messages that each already open file gained since the last read; files
        /// are not rescanned or reopened here. The lock is needed because the parallel bodies all
        /// append to one list.
        /// </summary>
        protected override LogFilesDetails Refresh(Func<bool> cancel)
        {
            var logModels = new List<ILogModel>();

            Parallel.ForEach(Files.Values, new ParallelOptions { MaxDegreeOfParallelism = HostingEnvironment.MaxDegreeOfParallelism}, item =>
            {
                var tmpLogModels = GetLogModels(item, ActionPresets.NoProgress, cancel);

                lock (logModels)
                {
                    logModels.AddRange(tmpLogModels);
                }
            });

            ActiveLogModelsCounter.Reset(nameof(FEILoggingLogViewerModel));

            return (logModels, GetAllLogFileDetails());
        }

        /// <summary>
        /// Uses its own short-lived reader, so previewing never moves the indices of a reader held
        /// in Files. Refresh(0, 0) is called before the counts and time range are read from the
        /// LogFile.
        /// </summary>
        protected override Result<LogPreviewModel> GetPreview(string fileName, Func<bool> cancel)
        {
            if (!File.Exists(fileName))
            {
                return Result.Failed(Core.Shared.Translations.Strings.string_FileNotExist);
            }

            using (var logFileReader = new LogFileReader())
            {
                LogFile logFile = null;
                try
                {
                    logFile = logFileReader.Open(fileName);
                    logFileReader.Refresh(0, 0);

                    return Result.OK(new LogPreviewModel(logFile.MinDateTime, logFile.MaxDateTime, logFile.NumOfMessages, 0, 0, 0, LogPreviewModelUtils.GetDescription));
                }
                catch (Exception e)
                {
                    return Result.Failed(e.Message);
                }
                finally
                {
                    logFileReader.Close(logFile);
                }
            }
        }

        /// <summary>
        /// Returns true whether or not the file was loaded. Folder watchers are left as they are.
        /// </summary>
        protected override bool UnwatchFile(string fileName)
        {
            // Remove it from the Files dictionary and close its reader. There should not be a file system watcher solely for a certain file.
            if (Files.Remove(fileName, out var fileDetails))
            {
                CloseLogFile(fileDetails);
            }
            return true;
        }

        protected override bool Reset()
        {
            return CleanUp(false);
        }

        protected override bool DeleteLogFiles()
        {
            return CleanUp(true);
        }

        protected override ICollection<string> GetActiveLogFiles()
        {
            // Lists the active files that are not yet loaded, comparing names without regard to
            // case.
            return ActiveLogFiles.GetActiveFiles().Except(Files.Keys,  StringComparer.OrdinalIgnoreCase).ToList();
        }

        protected override void ConsolidateDetails(ICollection<LogFileDetails> logFileDetails)
        {
            Files.Values.ConsolidateDetails(logFileDetails);
        }

        /// <summary>
        /// Constructing and disposing a reader is the only effect; the constructor calls it so the
        /// reader library is loaded up front.
        /// </summary>
        private static void ForceLoadOfThirdParty()
        {
            using (new LogFileReader())
            {

            }
        }

        private ICollection<LogFileDetails> GetAllLogFileDetails()
        {
            // Builds the results of AddLogFiles and Refresh, as a list of LogFileDetails produced
            // by CloneTo from each entry in Files.
            return Files.Values.Select(x => x.CloneTo<LogFileDetails>()).ToList();
        }

        /// <summary>
        /// Shared by Reset (deleteFiles false) and DeleteLogFiles (deleteFiles true). CloseLogFile
        /// swallows its own errors, so every entry is processed before Files is cleared and
        /// IgnoreChanges goes back to false.
        /// </summary>
        private bool CleanUp(bool deleteFiles)
        {
            IgnoreChanges = true;

            foreach (var fileDetails in Files.Values)
            {
                CloseLogFile(fileDetails, deleteFiles);
            }

            Files.Clear();

            IgnoreChanges = false;

            return true;
        }

        private LogFilesDetails LoadLogFiles(Action<ProgressDetails> setProgress)
        {
            // With no folders configured, returns empty collections without calling AddLogFiles.
            if (!LogFolders.Any())
            {
                return (Enumerable.Empty<LogModel>(), Enumerable.Empty<LogFileDetails>());
            }

            var fileNames = new List<string>();

            foreach (var logFolder in LogFolders)
            {
                try
                {
                    // Searches only the top level of each folder. A folder that is missing or
                    // invalid is skipped silently, and IsFileCompatible later checks the exact
                    // extension of each name found.
                    fileNames.AddRange(Directory.GetFiles(Path.GetFullPath(logFolder), $"*{Details.SupportedExtension}"));
                }
                catch (Exception)
                {
                    // Ignore
                }
            }

            // FunctionPresets.NoStop is passed as the cancel check for this initial load.
            return AddLogFiles(fileNames, setProgress, FunctionPresets.NoStop);
        }
        
        private FEILogFileDetails OpenLogFile(string fileName)
        {
            // Waits up to five seconds for the file to become accessible, and gives the empty
            // instance if it does not.
            if (!IOUtils.IsFileAccessible(fileName, TimeSpan.FromSeconds(5)))
            {
                return Empty<FEILogFileDetails>.Instance;
            }

            var logFileReader = new LogFileReader();
            LogFile logFile = null;

            try
            {
                logFile = logFileReader.Open(fileName);
            }
            catch (Exception)
            {
                // Mark logFile as failed
            }

            // Open either threw or returned null; the reader is disposed here because no
            // FEILogFileDetails will own it.
            if (logFile == null)
            {
                logFileReader.Dispose();
                return Empty<FEILogFileDetails>.Instance;
            }

            // Starting CurrentIndex and TopIndex at -1 means the next read begins at message 0.
            // The timestamps start at opposite extremes, the usual seed for a running minimum and
            // maximum.
            return new FEILogFileDetails
            {
                Publisher = Id,
                FileName = fileName,
                FileNameIndex = LogModelCache.FileNames.Add(fileName),
                LogFileReader = logFileReader,
                LogFile = logFile,
                MinimumTimeStamp = DateTime.MaxValue,
                MaximumTimeStamp = DateTime.MinValue
            };
        }

        /// <summary>
        /// Any exception is swallowed. If Close throws, Dispose and the delete are skipped for that
        /// file.
        /// </summary>
        private static void CloseLogFile(FEILogFileDetails logFileDetails, bool deleteFile = false)
        {
            try
            {
                logFileDetails.LogFileReader.Close(logFileDetails.LogFile);
                logFileDetails.LogFileReader.Dispose();

                if (deleteFile)
                {
                    File.Delete(logFileDetails.FileName);
                }
            }
            catch (Exception)
            {
                // Nothing to do here
            }
        }
         
        /// <summary>
        /// FromLogMessages is an iterator, so AddRange runs it inside this try. That collects the
        /// models and advances the file's indices before the method returns. A failing Refresh
        /// leaves the list empty and the indices unchanged.
        /// </summary>
        private IEnumerable<ILogModel> GetLogModels(FEILogFileDetails logFileDetails, Action<ProgressDetails> setProgress, Func<bool> cancel)
        {
            var logModels = new List<ILogModel>();

            try
            {
                var refreshResult = logFileDetails.LogFileReader.Refresh(logFileDetails.CurrentIndex, logFileDetails.TopIndex);

                if (refreshResult.NewItemsAdded)
                {
                    SynchronizeRefreshResult(logFileDetails, refreshResult);

                    logModels.AddRange(FromLogMessages(logFileDetails, refreshResult, setProgress, cancel));
                }
            }
            catch (Exception)
            {
                // Ignore
            }

            return logModels;
        }

        /// <summary>
        /// A negative NewTopIndex or NewCurrentIndex means no change. Example: TopIndex 99 and
        /// NewTopIndex 40 set both indices to 40. If LastMessageId now maps to 45, CurrentIndex
        /// becomes 45, and a NewCurrentIndex of 50 would then override it with 50.
        /// </summary>
        private static void SynchronizeRefreshResult(FEILogFileDetails logFileDetails, LogFileReader.RefreshResult result)
        {
            if (result.NewTopIndex >= 0 && result.NewTopIndex != logFileDetails.TopIndex)
            {
                logFileDetails.TopIndex = result.NewTopIndex;
                logFileDetails.CurrentIndex = result.NewTopIndex;

                var newIndex = logFileDetails.LogFileReader.MessageIdToIndex(logFileDetails.LastMessageId);

                if (newIndex >= 0 && newIndex != logFileDetails.CurrentIndex)
                {
                    logFileDetails.CurrentIndex = newIndex;
                }
            }

            if (result.NewCurrentIndex >= 0 && result.NewCurrentIndex != logFileDetails.CurrentIndex)
            {
                logFileDetails.CurrentIndex = result.NewCurrentIndex;
            }
        }

        private IEnumerable<ILogModel> FromLogMessages(FEILogFileDetails logFileDetails, LogFileReader.RefreshResult result, Action<ProgressDetails> setProgress, Func<bool> cancel)
        {
            // Get only the new messages from the file
            var nrOfNewMessages = result.NumOfMessages - logFileDetails.CurrentIndex - 1; // zero-based index. Minus 1 is the last one
           
            if (nrOfNewMessages <= 0)
            {
                yield break;
            }
           
            var progress = new ProgressModel(nrOfNewMessages, setProgress);
          
            for (var i = 0; i < nrOfNewMessages; i++)
            {
                // On cancel the loop ends but TopIndex is still set below, so the next read starts
                // after the last message fetched.
                if (cancel())
                {
                    break;
                }

                LogMessage logMessage = null;

                try
                {
                    // The pre-increment happens before the read, so a null message or a failing
                    // read still moves the index forward, and that message is not fetched again.
                    logMessage = logFileDetails.LogFileReader.GetMessage(++logFileDetails.CurrentIndex);

                    if (logMessage.IsNull)
                    {
                        continue;
                    }
                }
                catch (Exception)
                {
                    // Could happen if file becomes invalid between synchronizing and reading the file - should resolve on next reload
                    continue;
                }

                var logModel = ParseMessage(logMessage, logFileDetails);
                if (logModel.IsEmpty)
                {
                    continue;
                }

                // SynchronizeRefreshResult uses this id to find the same message again after the
                // reader reports a new top index.
                logFileDetails.LastMessageId = logMessage.MessageID;
                
                yield return logModel;
                // Runs only when the consumer asks for the next item, after the yielded model has
                // been taken.
                progress.Increment();

                // Reading stops after a FallbackLogModel. The TopIndex update below still runs, so
                // the next refresh continues after that message.
                if (logModel is FallbackLogModel)
                {
                    break;
                }
            }

            // Reached when the loop ends normally, by cancel or by the fallback break.
            // GetLogModels always drains the iterator, so this line runs on each of its calls that
            // reach FromLogMessages without an exception.
            logFileDetails.TopIndex = logFileDetails.CurrentIndex;
        }

        private ILogModel ParseMessage(LogMessage logMessage, LogFileDetails logFileDetails)
        {
            try
            {
                // The reader's Message is used for the text and class name, not its Text field.
                var (message, className) = LogModelUtils.GetMessageAndClassName(logMessage.Message);

                // Has a Text field, but cannot be used -> Produces weird characters. Used Message instead
                var (severity, text) = FEISeverityToSeverity(logMessage.Severity, message);
                // For Informational messages the text goes through GetSeverity a second time, here
                // as well as inside FEISeverityToSeverity.
                if (severity == Severity.Informational)
                {
                    (severity, text) = LogModelUtils.GetSeverity(text, severity);
                }

                var dateTime = GetUniqueTimeStamp(logFileDetails, logMessage.DateTime);

                var logModel = CreateLogModel((logFileDetails.FileNameIndex, dateTime));
                logModel.Audience = FEICategoryToAudience(logMessage.Category);
                logModel.Severity = severity;
                logModel.ProcessId = (int)logMessage.ProcessID;
                logModel.ThreadId = (int)logMessage.ThreadID;
                logModel.Originator = logMessage.Originator;
                logModel.ClassName = className;
                logModel.Category = logMessage.Category;
                logModel.AppendMessage(text);
                
                // Done after all fields are set, so the file's details are updated from the
                // finished model.
                logFileDetails.UpdateWithLogModel(logModel);

                return logModel;
            }
            catch (Exception)
            {
                // Any parse failure gives the empty model, which FromLogMessages skips without
                // updating LastMessageId.
                return Empty<LogModel>.Instance;
            }
        }
        
        private static Audience FEICategoryToAudience(string category)
        {
            // Only the exact category text "Developer specific 2", ignoring case, maps to
            // Developer; every other category maps to User.
            return category.CompareIgnoreCase("Developer specific 2") ? Audience.Developer : Audience.User;
        }

        private static (Severity Severity, string Message) FEISeverityToSeverity(string severity, string message)
        {
            // Any severity outside the four constants, including a difference in case, maps to
            // Severity.Fallback.
            switch (severity)
            {
                case Informational:
                    return LogModelUtils.GetSeverity(message, Severity.Informational);

                case Warning:
                    return (Severity.Warning, message);

                case Error:
                    return (Severity.Error, message);

                case Fatal:
                    return (Severity.Fatal, message);

                default:
                    return (Severity.Fallback, message);
            }
        }

        /// <summary>
        /// The parent directory is watched with the folder's own name as filter, so the folder
        /// appearing or disappearing is noticed even before it exists. Example: for Logs\App the
        /// parent Logs is watched with filter "App", and Logs\App itself with "*.log" if it exists.
        /// </summary>
        private void WatchFolders(IList<string> logFolders)
        {
            if (!logFolders.Any())
            {
                return;
            }

            foreach (var logFolder in logFolders)
            {
                try
                {
                    var path = Path.GetFullPath(logFolder);

                    // Watch the folder
                    var directory = Path.GetFullPath(Path.Combine(logFolder, ".."));
                    WatchFolder(directory, new DirectoryInfo(logFolder).Name);

                    if (Directory.Exists(path))
                    {
                        WatchFolder(path, $"*{Details.SupportedExtension}");
                    }
                }
                catch (Exception)
                {
                    // Nothing to do here. Could not start watcher -> just continue
                }
            }
        }

        /// <summary>
        /// Pairs subscribing and unsubscribing the Created and Deleted handlers in one
        /// DisposableAction, so disposing the details also detaches them. Any failure while
        /// creating or registering the watcher is swallowed.
        /// </summary>
        private void WatchFolder(string path, string filter)
        {
            FileSystemWatcher fileSystemWatcher;

            try
            {
                fileSystemWatcher = new FileSystemWatcher(path, filter);

                var fileSystemWatcherDetails = new FileSystemWatcherDetails
                {
                    FileSystemWatcher = fileSystemWatcher,
                    Subscriptions = new DisposableAction(() =>
                    {
                        fileSystemWatcher.Created += OnFileCreated;
                        fileSystemWatcher.Deleted += OnFileDeleted;
                    }, () =>
                    {
                        fileSystemWatcher.Created -= OnFileCreated;
                        fileSystemWatcher.Deleted -= OnFileDeleted;
                    })
                };

                fileSystemWatcher.EnableRaisingEvents = true;

                FileSystemWatchers.Add(path, fileSystemWatcherDetails);
            }
            catch (Exception)
            {
                return;
            }
        }

        private void UnwatchFolder(string fullPath)
        {
            // Nothing is done when the path was never watched.
            if (!FileSystemWatchers.TryGetValue(fullPath, out var fileSystemWatcherDetails))
            {
                return;
            }

            fileSystemWatcherDetails.Dispose();

            FileSystemWatchers.Remove(fullPath);
        }

        /// <summary>
        /// Runs on a watcher thread. The work is posted to the dispatcher at low priority, and
        /// IgnoreChanges is checked again there because CleanUp may have begun after the event
        /// arrived.
        /// </summary>
        private void OnFileCreated(object sender, FileSystemEventArgs args)
        {
            // Started & Created
            if (IgnoreChanges)
            {
                return;
            }

            // Created folder
            var isFolder = LogFolders.Any(x => Path.GetFullPath(x) == args.FullPath);
            // A configured log folder was created, so its .log files are now watched; files
            // already in it are not loaded here.
            if (isFolder)
            {
                Dispatcher.Post(() =>
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }

                    // Folder does not yet exist => watch it!
                    WatchFolder(args.FullPath, $"*{Details.SupportedExtension}");
                }, DispatcherPriority.Low);

                return;
            }

            // Created log file
            if (args.FullPath.EndsWith(Details.SupportedExtension))
            {
                Dispatcher.Post(() =>
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }

                    var isAlreadyLoaded = Files.Keys.Any(x => x == args.FullPath);
                    if (isAlreadyLoaded) return;

                    var logFileDetails = OpenLogFile(args.FullPath);
                    if (logFileDetails.IsEmpty)
                    {
                        return;
                    }

                    Files.Add(args.FullPath, logFileDetails);
                }, DispatcherPriority.Low);
            }
        }

        /// <summary>
        /// Handles only the deletion of a configured log folder by dropping its watcher. Deleted
        /// log files are not removed from Files here.
        /// </summary>
        private void OnFileDeleted(object sender, FileSystemEventArgs args)
        {
            // Started & Deleted
            if (IgnoreChanges)
            {
                return;
            }

            // Deleted folder
            var isFolder = LogFolders.Any(x => Path.GetFullPath(x) == args.FullPath);
            if (isFolder)
            {
                Dispatcher.Post(() =>
                {
                    if (IgnoreChanges)
                    {
                        return;
                    }

                    UnwatchFolder(args.FullPath);
                }, DispatcherPriority.Low);
            }
        }

        /// <summary>
        /// Keeps the reader state for one loaded file. CurrentIndex is the zero-based index of the
        /// last message read (-1 when none has been read), TopIndex is the index saved when the
        /// previous read finished, and LastMessageId is the id of the last message turned into a
        /// model.
        /// </summary>
        private class FEILogFileDetails : LogFileDetails
        {
            public LogFileReader LogFileReader { get; set; }
            public LogFile LogFile { get; set; }
            public ulong LastMessageId { get; set; }
            public int CurrentIndex { get; set; } = -1;
            public int TopIndex { get; set; } = -1;
        }
    }
}
