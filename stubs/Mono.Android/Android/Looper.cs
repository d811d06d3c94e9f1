// Stand-in for Android.OS.Looper and Android.OS.Handler: one dedicated "main" thread that runs posted work in order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// The message loop of the main thread. There is only the main looper: a background thread named
    /// "main", started on first use, that runs posted work one item at a time, by due time and then in
    /// posting order.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly object CreateLock = new object();
        private static Looper mainLooper;

        private readonly object queueLock = new object();
        private readonly SortedSet<WorkItem> queue = new SortedSet<WorkItem>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly Thread thread;
        private long sequence;

        private Looper()
        {
            thread = new Thread(Loop) { Name = "main", IsBackground = true };
        }

        /// <summary>The main thread's looper; the thread starts on the first call.</summary>
        public static Looper MainLooper
        {
            get
            {
                lock (CreateLock)
                {
                    if (mainLooper == null)
                    {
                        mainLooper = new Looper();
                        mainLooper.thread.Start();
                    }

                    return mainLooper;
                }
            }
        }

        /// <summary>The main looper when called on the main thread, else null.</summary>
        public static Looper MyLooper()
        {
            Looper main = Volatile.Read(ref mainLooper);
            return main != null && Thread.CurrentThread == main.thread ? main : null;
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (queueLock)
            {
                long due = clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
                queue.Add(new WorkItem(due, sequence++, action));
                Monitor.Pulse(queueLock);
            }
        }

        private void Loop()
        {
            while (true)
            {
                WorkItem next;
                lock (queueLock)
                {
                    while (true)
                    {
                        if (queue.Count > 0)
                        {
                            long wait = queue.Min.Due - clock.ElapsedMilliseconds;
                            if (wait <= 0)
                            {
                                break;
                            }

                            Monitor.Wait(queueLock, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(queueLock);
                        }
                    }

                    next = queue.Min;
                    queue.Remove(next);
                }

                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    // Android would end the app here; the stand-in reports it and keeps the loop going.
                    Console.Error.WriteLine($"Looper: uncaught exception on the main thread: {e}");
                }
            }
        }

        private sealed class WorkItem : IComparable<WorkItem>
        {
            public WorkItem(long due, long sequence, Action action)
            {
                Due = due;
                Sequence = sequence;
                Action = action;
            }

            public long Due { get; }
            public long Sequence { get; }
            public Action Action { get; }

            public int CompareTo(WorkItem other)
            {
                int byDue = Due.CompareTo(other.Due);
                return byDue != 0 ? byDue : Sequence.CompareTo(other.Sequence);
            }
        }
    }

    /// <summary>Posts work to a looper's thread.</summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        /// <summary>Runs the action on the looper's thread after the work already posted.</summary>
        public bool Post(Action action)
        {
            looper.Enqueue(action, 0);
            return true;
        }

        /// <summary>Runs the action on the looper's thread once delayMillis have passed.</summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            looper.Enqueue(action, delayMillis);
            return true;
        }
    }

    /// <summary>Runs work on the main thread and waits for it (for the host's lifecycle calls).</summary>
    internal static class MainThreadRunner
    {
        public static void Run(Action action)
        {
            Looper main = Looper.MainLooper;
            if (Looper.MyLooper() == main)
            {
                action();
                return;
            }

            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                new Handler(main).Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (failure != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
