/*
 * Shared helpers: no-op progress and never-cancel presets, a parallelism default, and file opening
 * that retries while a file is locked. Also here are a stack that disposes in reverse order, an
 * IDisposable built from a subscribe and unsubscribe pair, shared empty instances, a
 * reflection-based property copy, and two reporters that turn partial work into a percentage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Progress;

namespace Core.Shared.Utilities.Lambdas
{
    public static class ActionPresets
    {
        public static Action<ProgressDetails> NoProgress { get; } = _ => { };
    }

    public static class FunctionPresets
    {
        public static Func<bool> NoStop { get; } = () => false;
    }
}

namespace Core.Shared.Utilities.Process
{
    public static class HostingEnvironment
    {
        public static int MaxDegreeOfParallelism { get; } = Environment.ProcessorCount;
    }
}

namespace Core.Shared.Utilities.FileAndDisk
{
    public static class IOUtils
    {
        /// <summary>
        /// Retries every 50 ms while File.Open throws an IOException other than a missing file or
        /// folder, until timeout has passed; after that the exception propagates. A file locked for
        /// 1 s under a 2 s timeout opens after about 20 tries. A missing file throws at once, and
        /// non-IO exceptions such as UnauthorizedAccessException are never retried.
        /// </summary>
        public static FileStream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return File.Open(fileName, mode, access, share);
                }
                catch (IOException e) when (!(e is FileNotFoundException || e is DirectoryNotFoundException) && stopwatch.Elapsed < timeout)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public static bool IsFileAccessible(string fileName, TimeSpan timeout)
        {
            try
            {
                // Opens read-only with FileShare.ReadWrite, so a file another process is still
                // writing counts as accessible. Any failure, a timeout included, gives false.
                using (OpenFile(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, timeout))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Core.Shared.Utilities.Dispose
{
    public sealed class DisposeStack : IDisposeStack, IDisposable
    {
        private Stack<IDisposable> Disposables { get; } = new Stack<IDisposable>();

        public void Push(IDisposable disposable)
        {
            Disposables.Push(disposable);
        }

        public void Dispose()
        {
            // The last one pushed is disposed first. If one Dispose throws, the loop stops and the
            // rest stay on the stack.
            while (Disposables.Count > 0)
            {
                Disposables.Pop().Dispose();
            }
        }
    }

    public sealed class DisposableAction : IDisposable
    {
        private Action Unsubscribe { get; }

        /// <summary>
        /// subscribe runs at once in the constructor. unsubscribe runs on every Dispose call, so
        /// disposing twice runs it twice.
        /// </summary>
        public DisposableAction(Action subscribe, Action unsubscribe)
        {
            Unsubscribe = unsubscribe;
            subscribe();
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}

namespace Core.Shared.Utilities.Generics
{
    public static class Empty<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    public static class CloneExtensions
    {
        /// <summary>
        /// Copies each public property of the source's runtime type to a writable public property
        /// of T with the same name. Values are assigned, not deep-copied. A same-named property of
        /// an unassignable type makes SetValue throw.
        /// </summary>
        public static T CloneTo<T>(this object source) where T : new()
        {
            var target = new T();
            foreach (var property in source.GetType().GetProperties())
            {
                var targetProperty = typeof(T).GetProperty(property.Name);
                if (targetProperty != null && targetProperty.CanWrite)
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }

            return target;
        }
    }
}

namespace Core.Shared.Utilities.Progress
{
    public class CombinedProgress<T>
    {
        private Dictionary<T, int> Percentages { get; }
        private Action<ProgressDetails> SetProgress { get; }

        public CombinedProgress(IEnumerable<T> keys, Action<ProgressDetails> setProgress)
        {
            Percentages = keys.ToDictionary(x => x, x => 0);
            SetProgress = setProgress;
        }

        public void Update(T key, int percentage)
        {
            // The lock lets parallel workers update, and reporting under it keeps the reports in
            // order. A key not given to the constructor is added, so Average never sees an empty
            // set. With keys a and b, Update(a, 100) reports 50.
            lock (Percentages)
            {
                Percentages[key] = percentage;
                SetProgress(new ProgressDetails { Percentage = Percentages.Values.Average() });
            }
        }

        public void Complete()
        {
            SetProgress(new ProgressDetails { Percentage = 100 });
        }
    }

    public class ProgressModel
    {
        private int Total { get; }
        private int Done { get; set; }
        private Action<ProgressDetails> SetProgress { get; }

        public ProgressModel(int total, Action<ProgressDetails> setProgress)
        {
            Total = total;
            SetProgress = setProgress;
        }

        public void Increment()
        {
            // With a total of 4 this reports 25, 50, 75 and 100. Calls past Total report over 100,
            // and a Total of 0 gives infinity.
            SetProgress(new ProgressDetails { Percentage = 100.0 * ++Done / Total });
        }
    }
}
