/*
 * General utilities: string and byte comparisons, Result types that carry a value or a failure
 * message, a counter of per-name counts with a shared total, and a dispatcher that runs posted
 * actions on one background thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Core.Shared.Interfaces.Dispatchers;

namespace Core.Shared.Utilities
{
    public static class CompareExtensions
    {
        public static bool CompareIgnoreCase(this string source, string value)
        {
            // Two nulls compare equal; null against any text is false.
            return string.Equals(source, value, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContentIsSameAs(this byte[] source, byte[] value)
        {
            return source.SequenceEqual(value);
        }
    }

    // A failure converts to any Result<T>
    public sealed class Result
    {
        public string Message { get; }

        private Result(string message)
        {
            Message = message;
        }

        public static Result<T> OK<T>(T value)
        {
            // A successful result carries a null message.
            return new Result<T>(true, value, null);
        }

        public static Result Failed(string message)
        {
            return new Result(message);
        }
    }

    public sealed class Result<T>
    {
        public bool Succeeded { get; }
        public T Value { get; }
        public string Message { get; }

        internal Result(bool succeeded, T value, string message)
        {
            Succeeded = succeeded;
            Value = value;
            Message = message;
        }

        /// <summary>
        /// Value becomes default(T), which is null for a reference type such as LogPreviewModel.
        /// </summary>
        public static implicit operator Result<T>(Result failed)
        {
            return new Result<T>(false, default, failed.Message);
        }
    }

    public class CompositeCounter
    {
        private Dictionary<string, int> Counts { get; } = new Dictionary<string, int>();
        private int Total { get; set; }
        public int Maximum { get; }

        public CompositeCounter(int maximum)
        {
            Maximum = maximum;
        }

        /// <summary>
        /// Returns the total across all names, not this name's count: Increment("A") gives 1, then
        /// Increment("B") gives 2.
        /// </summary>
        public int Increment(string name)
        {
            lock (Counts)
            {
                Counts.TryGetValue(name, out var count);
                Counts[name] = count + 1;
                return ++Total;
            }
        }

        public void Reset(string name)
        {
            lock (Counts)
            {
                // Only this name's count leaves the total; an unknown name changes nothing.
                if (Counts.Remove(name, out var count))
                {
                    Total -= count;
                }
            }
        }
    }

    // Runs the posted actions one at a time, in the order posted, on a thread of its own
    public static class Dispatcher
    {
        private static BlockingCollection<Action> Actions { get; } = new BlockingCollection<Action>();

        static Dispatcher()
        {
            // A background thread, so it doesn't keep the process alive; it is started on the
            // class's first use.
            new Thread(() =>
            {
                foreach (var action in Actions.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true }.Start();
        }

        public static void Post(Action action, DispatcherPriority priority)
        {
            Actions.Add(action);
        }
    }
}
