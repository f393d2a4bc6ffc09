// Stands in for Android.OS: the bundle and build version the head reads, and the main thread with its
// looper. The looper is one thread, "main", that runs posted work one item at a time in the order it was
// posted; async code that awaits on it comes back to it, as on Android.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        O = 26,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public sealed class Looper
    {
        static readonly Lazy<Looper> mainLooper = new Lazy<Looper>(() => new Looper("main"));

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        Looper(string name)
        {
            thread = new Thread(Loop) { Name = name, IsBackground = true };
            thread.Start();
        }

        public static Looper MainLooper => mainLooper.Value;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>Queues the work; it runs after everything queued before it.</summary>
        public void Post(Action work) => queue.Add(work);

        public void PostDelayed(Action work, TimeSpan delay) => Task.Delay(delay).ContinueWith(_ => Post(work));

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    // Android would end the process here; the stand-in reports it and runs on.
                    Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: " + thread.Name + Environment.NewLine + ex);
                }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback callback, object state) => looper.Post(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
