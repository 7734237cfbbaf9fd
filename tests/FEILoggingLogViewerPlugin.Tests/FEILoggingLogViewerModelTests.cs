/*
 * xUnit tests of FEILoggingLogViewerModel. Each test writes log files in its own temporary folder
 * and points a model at its "logs" subfolder. The tests check what Start, AddLogFiles and Refresh
 * return, plus folder watching, preview, unwatch, reset, delete, active-file listing, detail
 * merging, message parsing and the counter limit. Log writes files in the binary layout
 * LogFileReader reads: a four-byte header, then records of id, time, process and thread ids and
 * four length-prefixed strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Shared.Interfaces.Log;
using Core.Shared.Translations;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Log;
using Xunit;
using static Core.Shared.Utilities.Lambdas.ActionPresets;
using static Core.Shared.Utilities.Lambdas.FunctionPresets;

namespace FEILoggingLogViewerPlugin.Tests
{
    public sealed class FEILoggingLogViewerModelTests : IDisposable
    {
        /// <summary>
        /// Record times are whole seconds after this UTC origin. Model times are compared after
        /// ToLocalTime because models come back in local time.
        /// </summary>
        private static readonly DateTime Origin = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Static, so every record in every test gets a new MessageID.
        /// </summary>
        private static ulong lastId;

        private string Folder { get; } = Directory.CreateTempSubdirectory().FullName;
        private string Logs { get; }
        private DisposeStack DisposeStack { get; } = new DisposeStack();

        public FEILoggingLogViewerModelTests()
        {
            Logs = Directory.CreateDirectory(Path.Combine(Folder, "logs")).FullName;
        }

        /// <summary>
        /// The stack is disposed before the folder is deleted, so what the models registered runs
        /// before their files go.
        /// </summary>
        public void Dispose()
        {
            DisposeStack.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Only Logs is watched; maximum sets the counter's limit, which the last test lowers to 2.
        /// </summary>
        private ILogViewerModel Create(int maximum = 1000)
        {
            ILogViewerModel model = new FEILoggingLogViewerModel(DisposeStack, "Tests", new CompositeCounter(maximum), 100, false);
            model.LogFolders.Add(Logs);
            return model;
        }

        // Appends records "Severity;Category;Message;Second" in the stand-in format
        private string Log(string name, params string[] records)
        {
            // Names are relative to Folder: "logs/a.log" lands in the watched folder, and "a.log"
            // lands outside it so it can be moved in. An absolute path is kept as is.
            var fileName = Path.Combine(Folder, name);
            var isNew = !File.Exists(fileName);
            using (var writer = new BinaryWriter(new FileStream(fileName, FileMode.Append)))
            {
                // The header goes only into a new file, so calling again on the same file appends
                // records. This also lets the f5 test write its own 0xF5 header first.
                if (isNew)
                {
                    writer.Write(new byte[] { 0xF4, 0x57, 0x42, 0x5F });
                }

                foreach (var fields in records.Select(x => x.Split(';')))
                {
                    writer.Write(++lastId);
                    // Fields are written in the order LogFileReader.Refresh reads them; ToBinary
                    // keeps the UTC kind.
                    writer.Write(Origin.AddSeconds(int.Parse(fields[3])).ToBinary());
                    writer.Write(1u);
                    writer.Write(2u);
                    foreach (var text in new[] { fields[0], fields[1], "Tests", fields[2] })
                    {
                        writer.Write(text);
                    }
                }
            }

            return fileName;
        }

        private static string[] Messages(int count)
        {
            // Messages(3) gives records at seconds 1, 2 and 3.
            return Enumerable.Range(1, count).Select(x => $"Informational;General;Message;{x}").ToArray();
        }

        [Fact]
        public void Start_ReturnsEveryMessageAndEachFileWithItsTimeRange()
        {
            var a = Log("logs/a.log", Messages(2));
            var b = Log("logs/b.log", Messages(3));
            double progress = 0;

            var result = Create().Start(x => progress = x.Percentage);

            Assert.Equal(5, result.LogModels.Count());
            Assert.Equal(new[] { a, b }, result.LogFileDetails.Select(x => x.FileName).OrderBy(x => x));
            var details = result.LogFileDetails.Single(x => x.FileName == a);
            // a's records are at seconds 1 and 2.
            Assert.Equal((Origin.AddSeconds(1).ToLocalTime(), Origin.AddSeconds(2).ToLocalTime()), (details.MinimumTimeStamp, details.MaximumTimeStamp));
            Assert.Equal(100, progress);
        }

        [Fact]
        public void AddLogFiles_AddsEitherHeader_SkipsOtherHeadersAndLoadedFiles()
        {
            var f4 = Log("logs/f4.log", Messages(1));
            var f5 = Path.Combine(Logs, "f5.log");
            var other = Path.Combine(Logs, "other.log");
            File.WriteAllBytes(f5, new byte[] { 0xF5, 0x57, 0x42, 0x5F });
            // Four zero bytes fail the header check, so this file is skipped.
            File.WriteAllBytes(other, new byte[4]);
            Log(f5, Messages(1));
            var model = Create();

            var result = model.AddLogFiles(new[] { f4, f5, other }, NoProgress, NoStop);

            Assert.Equal(2, result.LogModels.Count());
            Assert.Equal(new[] { f4, f5 }, result.LogFileDetails.Select(x => x.FileName).OrderBy(x => x));
            // Adding a file that is already loaded returns no models.
            Assert.Empty(model.AddLogFiles(new[] { f4 }, NoProgress, NoStop).LogModels);
        }

        [Fact]
        public void Refresh_ReturnsOnlyTheAppendedMessages()
        {
            var a = Log("logs/a.log", Messages(2));
            var model = Create();
            model.AddLogFiles(new[] { a }, NoProgress, NoStop);

            Log(a, "Warning;General;appended;3");

            Assert.Equal("appended", Assert.Single(model.Refresh(NoStop).LogModels).Message);
        }

        [Fact]
        public void Refresh_ReadsLogsMovedIntoAWatchedFolderAndACreatedFolder()
        {
            // Only the parent exists yet, so the model is given a folder that appears later.
            var created = Path.Combine(Folder, "sub", "new");
            Directory.CreateDirectory(Path.GetDirectoryName(created));
            var model = Create();
            model.LogFolders.Add(created);
            model.Start(NoProgress);

            var moved = Path.Combine(Logs, "a.log");
            File.Move(Log("a.log", Messages(1)), moved);
            // The moved file dropping out of the active list is taken as the sign that the model
            // loaded it.
            Assert.True(SpinWait.SpinUntil(() => !model.GetActiveLogFiles().Contains(moved), 10000));

            // A log moved in before the created folder is watched is missed: move one in at each try
            Directory.CreateDirectory(created);
            var tries = 0;
            // Each try moves in a new numbered log and waits up to 1 s for it; tries go on for up
            // to 10 s.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                var fileName = Path.Combine(created, $"{++tries}.log");
                File.Move(Log($"{tries}.log", Messages(1)), fileName);
                return SpinWait.SpinUntil(() => !model.GetActiveLogFiles().Contains(fileName), 1000);
            }, 10000));

            // At least the file moved into Logs and one moved into the created folder.
            Assert.True(model.Refresh(NoStop).LogModels.Count() >= 2);
        }

        [Fact]
        public void GetPreview_GivesTimeRangeAndCount_OrFailsForAMissingFile()
        {
            var a = Log("logs/a.log", Messages(3));
            var model = Create();

            var preview = model.GetPreview(a, NoStop).Value;
            var missing = model.GetPreview(Path.Combine(Logs, "missing.log"), NoStop);

            // Preview times are the raw UTC ones, unlike model times, and the file need not be
            // loaded first.
            Assert.Equal((Origin.AddSeconds(1), Origin.AddSeconds(3), 3), (preview.Start, preview.End, preview.NumberOfMessages));
            Assert.Equal((false, Strings.string_FileNotExist), (missing.Succeeded, missing.Message));
        }

        [Fact]
        public void UnwatchFile_StopsReadingThatFile()
        {
            var a = Log("logs/a.log", Messages(1));
            var model = Create();
            model.AddLogFiles(new[] { a }, NoProgress, NoStop);

            Assert.True(model.UnwatchFile(a));
            // Opening with FileShare.None throws if any handle to the file is still open, so this
            // checks that the model let go of it.
            new FileStream(a, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
            Log(a, Messages(1));

            // The record appended after unwatching must not come back.
            Assert.Empty(model.Refresh(NoStop).LogModels);
        }

        [Fact]
        public void Reset_EmptiesTheModel_DeleteLogFilesRemovesTheFiles()
        {
            var a = Log("logs/a.log", Messages(2));
            var model = Create();
            model.AddLogFiles(new[] { a }, NoProgress, NoStop);

            Assert.True(model.Reset());
            // After Reset the same file loads again and both messages return.
            Assert.Equal(2, model.AddLogFiles(new[] { a }, NoProgress, NoStop).LogModels.Count());
            Assert.True(model.DeleteLogFiles());
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void Stop_StopsWatching()
        {
            var model = Create();
            model.Start(NoProgress);

            Assert.True(model.Stop());
            File.Move(Log("a.log", Messages(1)), Path.Combine(Logs, "a.log"));

            // No message may arrive in the second after stopping, even though a log was moved into
            // the watched folder.
            Assert.False(SpinWait.SpinUntil(() => model.Refresh(NoStop).LogModels.Any(), 1000));
        }

        [Fact]
        public void GetActiveLogFiles_ListsTheLogsNotLoaded()
        {
            var a = Log("logs/a.log", Messages(1));
            var b = Log("logs/b.log", Messages(1));
            var model = Create();
            model.AddLogFiles(new[] { a }, NoProgress, NoStop);

            // a is loaded and b is not, so only b is listed.
            Assert.Equal(new[] { b }, model.GetActiveLogFiles());
        }

        [Fact]
        public void ConsolidateDetails_UpdatesTheHostsEntry_AddsAMissingFile()
        {
            var a = Log("logs/a.log", Messages(1));
            var b = Log("logs/b.log", Messages(1));
            var model = Create();
            model.AddLogFiles(new[] { a, b }, NoProgress, NoStop);
            // The host's entry for a has no times. After merging it holds a's time, and b is
            // appended.
            var hostDetails = new List<LogFileDetails> { new LogFileDetails { FileName = a } };

            model.ConsolidateDetails(hostDetails);

            Assert.Equal(Origin.AddSeconds(1).ToLocalTime(), hostDetails[0].MaximumTimeStamp);
            Assert.Equal(b, hostDetails[1].FileName);
        }

        [Fact]
        public void Messages_GetSeverityAudienceClassNameAndDistinctTimeStamps()
        {
            // "Debug" is not a known severity, and "Error: cut" carries a prefix inside the
            // message. The category "Developer specific 2" and "[Stage]" give the audience and the
            // class name. The last two records share second 5.
            var a = Log("logs/a.log", "Warning;General;w;1", "Error;General;e;2", "Fatal;General;f;3", "Debug;General;d;4", "Informational;General;Error: cut;5", "Informational;Developer specific 2;[Stage] moved;5");

            var models = Create().AddLogFiles(new[] { a }, NoProgress, NoStop).LogModels;

            // The double space is an empty class name.
            var expected = new[] { "Warning User  w", "Error User  e", "Fatal User  f", "Fallback User  d", "Error User  cut", "Informational Developer Stage moved" };
            Assert.Equal(expected, models.Select(x => $"{x.Severity} {x.Audience} {x.ClassName} {x.Message}"));
            // Six distinct times despite the shared second require the one-tick bump.
            Assert.Equal(6, models.Select(x => x.TimeStamp).Distinct().Count());
        }

        [Fact]
        public void PastTheCountersMaximum_TheBatchEndsWithAFallback_RefreshReturnsTheRest()
        {
            var a = Log("logs/a.log", Messages(4));
            var model = Create(2);

            // With a limit of 2, the third model (total 3) is a fallback. The batch stops there,
            // and the fourth record comes back on refresh.
            var models = model.AddLogFiles(new[] { a }, NoProgress, NoStop).LogModels;

            Assert.Equal(3, models.Count());
            Assert.IsType<FallbackLogModel>(models.Last());
            Assert.Single(model.Refresh(NoStop).LogModels);
        }
    }
}
