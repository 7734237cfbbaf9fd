/*
 * Data types for parsed logs. LogModel is one message keyed by file index and time, with its text
 * capped; FallbackLogModel marks one made past the counter's limit. LogFileDetails holds a file's
 * time range and last timestamp, and LogFilesDetails bundles a batch. FileNameList turns paths
 * into indexes shared through LogModelCache. LogModelUtils reads a severity prefix and a bracketed
 * class name from message text. ConsolidateDetails merges file ranges into a host's list, and
 * ActiveLogFiles lists files with one extension in the given folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities.Generics;

namespace Core.Shared.Utilities.Log
{
    public class LogModel : ILogModel
    {
        /// <summary>
        /// This is zero when a model is built with the parameterless constructor, as
        /// Empty&lt;LogModel&gt; is; AppendMessage then leaves an empty message.
        /// </summary>
        private int MaxColumnSize { get; }

        public int FileNameIndex { get; }
        public DateTime TimeStamp { get; }
        public Severity Severity { get; set; }
        public Audience Audience { get; set; }
        public int ProcessId { get; set; }
        public int ThreadId { get; set; }
        public string Originator { get; set; }
        public string Category { get; set; }
        public string ClassName { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Only the shared Empty&lt;LogModel&gt;.Instance is empty; any other model, even one with
        /// no fields set, is not.
        /// </summary>
        public bool IsEmpty => ReferenceEquals(this, Empty<LogModel>.Instance);

        public LogModel()
        {
        }

        public LogModel((int FileNameIndex, DateTime TimeStamp) key, int maxColumnSize)
        {
            (FileNameIndex, TimeStamp) = key;
            MaxColumnSize = maxColumnSize;
        }

        /// <summary>
        /// Lines are joined with Environment.NewLine, and the joined text is cut to MaxColumnSize.
        /// With a limit of 10, appending "ghij" to "abcdef" on Windows, where the line break is two
        /// characters, keeps "abcdef", the break and "gh".
        /// </summary>
        public void AppendMessage(string text)
        {
            var message = string.IsNullOrEmpty(Message) ? text : Message + Environment.NewLine + text;
            Message = message.Length > MaxColumnSize ? message.Substring(0, MaxColumnSize) : message;
        }
    }

    public class FallbackLogModel : LogModel
    {
        /// <summary>
        /// Adds nothing; the type alone marks a model made past the counter's limit.
        /// </summary>
        public FallbackLogModel((int FileNameIndex, DateTime TimeStamp) key, int maxColumnSize) : base(key, maxColumnSize)
        {
        }
    }

    public class LogFileDetails : IEmpty
    {
        public string Publisher { get; set; }
        public string FileName { get; set; }
        public int FileNameIndex { get; set; }
        public DateTime MinimumTimeStamp { get; set; }
        public DateTime MaximumTimeStamp { get; set; }
        public bool IsEmpty => string.IsNullOrEmpty(FileName);

        /// <summary>
        /// The last raw time and the unique time given for it, kept by GetUniqueTimeStamp to bump
        /// repeats. The property is not public, so CloneTo skips it.
        /// </summary>
        internal (DateTime TimeStamp, DateTime UniqueTimeStamp) LastTimeStamp { get; set; }

        /// <summary>
        /// The bounds only widen. Starting from defaults, MinimumTimeStamp stays DateTime.MinValue,
        /// so a caller must seed both bounds from the first model.
        /// </summary>
        public void UpdateWithLogModel(LogModel logModel)
        {
            MinimumTimeStamp = logModel.TimeStamp < MinimumTimeStamp ? logModel.TimeStamp : MinimumTimeStamp;
            MaximumTimeStamp = logModel.TimeStamp > MaximumTimeStamp ? logModel.TimeStamp : MaximumTimeStamp;
        }
    }

    public class LogFilesDetails
    {
        public IEnumerable<ILogModel> LogModels { get; private set; }
        public IEnumerable<LogFileDetails> LogFileDetails { get; private set; }

        /// <summary>
        /// Lets a method return a (models, file details) tuple as LogFilesDetails. The sequences
        /// are stored as given, so a lazy one is evaluated each time it is read.
        /// </summary>
        public static implicit operator LogFilesDetails((IEnumerable<ILogModel> LogModels, IEnumerable<LogFileDetails> LogFileDetails) details)
        {
            return new LogFilesDetails { LogModels = details.LogModels, LogFileDetails = details.LogFileDetails };
        }
    }

    public class LogViewerModelDetails
    {
        public string Description { get; set; }
        public string SupportedExtension { get; set; }
        public bool CanReturnActiveFiles { get; set; }
        public bool DelayedStart { get; set; }
    }

    public class LogPreviewModel
    {
        public DateTime Start { get; }
        public DateTime End { get; }
        public int NumberOfMessages { get; }
        public string Description { get; }

        public LogPreviewModel(DateTime start, DateTime end, int numberOfMessages, int numberOfWarnings, int numberOfErrors, int numberOfFatals, Func<LogPreviewModel, string> getDescription)
        {
            Start = start;
            End = end;
            NumberOfMessages = numberOfMessages;
            // Set last, after Start, End and NumberOfMessages, because getDescription reads them
            // from this.
            Description = getDescription(this);
        }
    }

    public static class LogPreviewModelUtils
    {
        public static string GetDescription(LogPreviewModel preview)
        {
            return $"{preview.NumberOfMessages} messages from {preview.Start:s} to {preview.End:s}";
        }
    }

    public static class LogModelCache
    {
        /// <summary>
        /// One list for the whole process; indexes stay valid because entries are only added.
        /// </summary>
        public static FileNameList FileNames { get; } = new FileNameList();
    }

    public class FileNameList
    {
        private List<string> Names { get; } = new List<string>();

        public string this[int index]
        {
            get
            {
                lock (Names)
                {
                    return Names[index];
                }
            }
        }

        public int Add(string fileName)
        {
            lock (Names)
            {
                // Exact, case-sensitive match: Add("a") gives 0, Add("b") gives 1, and Add("a")
                // again gives 0.
                var index = Names.IndexOf(fileName);
                if (index < 0)
                {
                    index = Names.Count;
                    Names.Add(fileName);
                }

                return index;
            }
        }
    }

    public static class LogModelUtils
    {
        /// <summary>
        /// Matches "[Name] text". Singleline lets the text span lines, and the name can't contain
        /// ']'.
        /// </summary>
        private static Regex ClassNameRegex { get; } = new Regex(@"^\[(?<className>[^\]]+)\]\s*(?<message>.*)$", RegexOptions.Singleline);

        public static (string Message, string ClassName) GetMessageAndClassName(string message)
        {
            var match = ClassNameRegex.Match(message);
            // "[Stage] moved" gives ("moved", "Stage"). Text without a leading bracket comes back
            // whole, with an empty class name.
            return match.Success ? (match.Groups["message"].Value, match.Groups["className"].Value) : (message, string.Empty);
        }

        /// <summary>
        /// Checks for "Warning:", "Error:" and "Fatal:" at the very start, ignoring case, then
        /// strips the prefix and trims, so "Error: cut" gives (Error, "cut"). Otherwise the given
        /// severity and the untouched text are returned.
        /// </summary>
        public static (Severity Severity, string Message) GetSeverity(string text, Severity severity)
        {
            foreach (var candidate in new[] { Severity.Warning, Severity.Error, Severity.Fatal })
            {
                var prefix = $"{candidate}:";
                if (text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return (candidate, text.Substring(prefix.Length).Trim());
                }
            }

            return (severity, text);
        }
    }

    public static class LogFileDetailsExtensions
    {
        public static void ConsolidateDetails(this IEnumerable<LogFileDetails> source, ICollection<LogFileDetails> target)
        {
            foreach (var details in source)
            {
                var found = false;
                // Every target entry with the same file name, ignoring case, has its range
                // overwritten, not widened. Null names compare without throwing.
                foreach (var entry in target.Where(x => x.FileName.CompareIgnoreCase(details.FileName)))
                {
                    entry.MinimumTimeStamp = details.MinimumTimeStamp;
                    entry.MaximumTimeStamp = details.MaximumTimeStamp;
                    found = true;
                }

                if (!found)
                {
                    // A copy, so the target never shares the source object; its LastTimeStamp
                    // starts at the default.
                    target.Add(details.CloneTo<LogFileDetails>());
                }
            }
        }
    }

    public class ActiveLogFiles
    {
        private IList<string> LogFolders { get; }
        private string Extension { get; }

        public ActiveLogFiles(IList<string> logFolders, string extension)
        {
            LogFolders = logFolders;
            Extension = extension;
        }

        public ICollection<string> GetActiveFiles()
        {
            // Folders that don't exist are skipped, only the top level of each is searched, and
            // full paths are returned. LogFolders is the caller's own list, so folders added later
            // are included.
            return LogFolders.Where(Directory.Exists).SelectMany(x => Directory.GetFiles(Path.GetFullPath(x), $"*{Extension}")).ToList();
        }
    }
}
