/*
 * Runs a console host around FEILoggingLogViewerModel. Each command-line argument becomes a log
 * folder, and the model is started with a progress printer. After that, each line read from
 * standard input is split into a command word and file names and sent to one model call. Batches
 * are printed sorted by time, followed by their file time ranges. Those ranges are also merged
 * into the static FileDetails list that the "files" command prints. At end of input the dispose
 * stack is disposed, which releases what the model registered on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Log;
using FEILoggingLogViewerPlugin;
using static Core.Shared.Utilities.Lambdas.ActionPresets;
using static Core.Shared.Utilities.Lambdas.FunctionPresets;

namespace LogViewerHost
{
    // Does the host's part: starts the plug-in on the log folders given, then calls it for each command read
    public static class Program
    {
        /// <summary>
        /// Per-file time ranges gathered across commands. ConsolidateDetails overwrites entries
        /// whose file name matches, ignoring case, and adds copies of new ones.
        /// </summary>
        private static List<LogFileDetails> FileDetails { get; } = new List<LogFileDetails>();

        public static void Main(string[] args)
        {
            var disposeStack = new DisposeStack();
            ILogViewerModel model = new FEILoggingLogViewerModel(disposeStack, "LogViewerHost", new CompositeCounter(1000000), 1000, false);
            foreach (var folder in args)
            {
                model.LogFolders.Add(folder);
            }

            Print(model.Start(x => Console.WriteLine($"Progress: {x.Percentage:0}%")));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Empty entries are dropped, so repeated spaces make no empty words. A blank line
                // gives no words, FirstOrDefault then gives null, and the default case prints
                // "Unknown command".
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // File names are the words after the command, so a path containing a space can't
                // be given.
                var fileNames = words.Skip(1).ToList();
                switch (words.FirstOrDefault())
                {
                    case "refresh":
                        Print(model.Refresh(NoStop));
                        break;
                    case "add":
                        Print(model.AddLogFiles(fileNames, NoProgress, NoStop));
                        break;
                    case "preview":
                        // "preview" and "unwatch" need at least one file name after the command;
                        // only the first is used.
                        var preview = model.GetPreview(fileNames[0], NoStop);
                        Console.WriteLine(preview.Succeeded ? preview.Value.Description : preview.Message);
                        break;
                    case "active":
                        Console.WriteLine(string.Join(Environment.NewLine, model.GetActiveLogFiles()));
                        break;
                    case "files":
                        model.ConsolidateDetails(FileDetails);
                        Print(FileDetails);
                        break;
                    case "unwatch":
                        Console.WriteLine(model.UnwatchFile(fileNames[0]));
                        break;
                    case "reset":
                        Console.WriteLine(model.Reset());
                        break;
                    case "delete":
                        Console.WriteLine(model.DeleteLogFiles());
                        break;
                    case "stop":
                        Console.WriteLine(model.Stop());
                        break;
                    default:
                        Console.WriteLine("Unknown command");
                        break;
                }
            }

            // ReadLine returns null at end of input, which ends the loop above.
            disposeStack.Dispose();
        }

        private static void Print(LogFilesDetails logFilesDetails)
        {
            foreach (var logModel in logFilesDetails.LogModels.OrderBy(x => x.TimeStamp))
            {
                // FallbackLogModel is what CreateLogModel returns once the shared counter passes
                // its maximum.
                var fallback = logModel is FallbackLogModel ? "(fallback) " : "";
                // Models store an index into the process-wide LogModelCache.FileNames list rather
                // than the path.
                var fileName = Path.GetFileName(LogModelCache.FileNames[logModel.FileNameIndex]);
                Console.WriteLine($"{fallback}{logModel.TimeStamp:O} {logModel.Severity} {logModel.Audience} {logModel.ProcessId}/{logModel.ThreadId} {logModel.Originator} [{logModel.Category}] {logModel.ClassName}: {logModel.Message} ({fileName})");
            }

            // The batch's ranges are merged into FileDetails, but only this batch's files are
            // printed.
            logFilesDetails.LogFileDetails.ConsolidateDetails(FileDetails);
            Print(logFilesDetails.LogFileDetails);
        }

        private static void Print(IEnumerable<LogFileDetails> logFileDetails)
        {
            foreach (var details in logFileDetails)
            {
                Console.WriteLine($"{details.FileName}: {details.MinimumTimeStamp:s} to {details.MaximumTimeStamp:s}");
            }
        }
    }
}
