// Stand-in for the phone's UI thread (System.Windows.Threading): one dispatcher loop that runs
// queued work and timers in order; an exception that escapes goes to Application.UnhandledException.
using System;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        private Thread thread;
        private bool stopping;

        /// <summary>
        /// Until Run has recorded a thread, this stub answers true on any thread, so Invoke then
        /// runs the function at once on the caller; the phone's Dispatcher answers true only on its
        /// UI thread.
        /// </summary>
        public bool CheckAccess() => thread == null || Thread.CurrentThread == thread;

        public DispatcherOperation BeginInvoke(Action a)
        {
            lock (gate) { queue.Enqueue(a); Monitor.PulseAll(gate); }
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) => BeginInvoke(() => d.DynamicInvoke(args));

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (gate) { if (!timers.Contains(timer)) timers.Add(timer); Monitor.PulseAll(gate); }
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (gate) { timers.Remove(timer); }
        }

        /// <summary>Runs the loop on the calling thread until Stop.</summary>
        internal void Run()
        {
            thread = Thread.CurrentThread;
            thread.CurrentCulture = thread.CurrentUICulture = PhoneStandIn.Phone.RegionCulture();
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (stopping) return;
                        if (queue.Count > 0) { next = queue.Dequeue(); break; }
                        DateTime now = DateTime.UtcNow;
                        DispatcherTimer due = null;
                        DateTime soonest = DateTime.MaxValue;
                        foreach (DispatcherTimer t in timers)
                        {
                            if (t.Due <= now && (due == null || t.Due < due.Due)) due = t;
                            if (t.Due < soonest) soonest = t.Due;
                        }
                        if (due != null)
                        {
                            due.Due = now + (due.Interval > TimeSpan.Zero ? due.Interval : TimeSpan.FromMilliseconds(1));
                            next = due.RaiseTick;
                            break;
                        }
                        int wait = soonest == DateTime.MaxValue ? 1000 : (int)Math.Clamp((soonest - now).TotalMilliseconds + 1, 1, 1000);
                        Monitor.Wait(gate, wait);
                    }
                }
                Execute(next);
            }
        }

        internal void Execute(Action action)
        {
            try { action(); }
            catch (Exception ex)
            {
                if (ex is System.Reflection.TargetInvocationException tie && tie.InnerException != null) ex = tie.InnerException;
                if (Application.Current != null) Application.Current.RaiseUnhandledException(ex);
                else PhoneStandIn.Phone.ReportUnhandled(ex);
            }
        }

        /// <summary>Runs the function on the UI thread and waits for its answer.</summary>
        internal T Invoke<T>(Func<T> f)
        {
            if (CheckAccess()) return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try { result = f(); } catch (Exception ex) { error = ex; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        internal void Stop()
        {
            lock (gate) { stopping = true; Monitor.PulseAll(gate); }
        }
    }

    public class DispatcherOperation { }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;
        public DispatcherSynchronizationContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }
        public override void Post(SendOrPostCallback d, object state) => dispatcher.BeginInvoke(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => dispatcher.Invoke(() => { d(state); return 0; });
        public override SynchronizationContext CreateCopy() => this;
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        internal DateTime Due;

        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            IsEnabled = true;
            dispatcher.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            dispatcher.RemoveTimer(this);
        }

        internal void RaiseTick()
        {
            if (IsEnabled) Tick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Calls the action once on the UI thread after the delay; Stop on the answer cancels it.</summary>
        internal static DispatcherTimer Once(TimeSpan delay, Action action)
        {
            var timer = new DispatcherTimer { Interval = delay };
            timer.Tick += (s, e) => { timer.Stop(); action(); };
            timer.Start();
            return timer;
        }
    }
}
