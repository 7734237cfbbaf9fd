/*
 * Small shared contracts: IEmpty, a progress percentage, a stack that takes disposables to release
 * later, a one-value dispatcher priority, and FileSystemWatcherDetails, which pairs a watcher with
 * its event subscriptions and tears both down.
 */
using System;
using System.IO;

namespace Core.Shared.Interfaces.Generics
{
    public interface IEmpty
    {
        bool IsEmpty { get; }
    }
}

namespace Core.Shared.Interfaces.Progress
{
    public class ProgressDetails
    {
        public double Percentage { get; set; }
    }
}

namespace Core.Shared.Interfaces.Dispose
{
    public interface IDisposeStack
    {
        void Push(IDisposable disposable);
    }
}

namespace Core.Shared.Interfaces.Disposables
{
    public sealed class FileSystemWatcherDetails : IDisposable
    {
        public FileSystemWatcher FileSystemWatcher { get; set; }
        public IDisposable Subscriptions { get; set; }

        /// <summary>
        /// Events are switched off before the subscriptions and the watcher are disposed. Both
        /// properties must be set, or this throws.
        /// </summary>
        public void Dispose()
        {
            FileSystemWatcher.EnableRaisingEvents = false;
            Subscriptions.Dispose();
            FileSystemWatcher.Dispose();
        }
    }
}

namespace Core.Shared.Interfaces.Dispatchers
{
    public enum DispatcherPriority
    {
        Low
    }
}
