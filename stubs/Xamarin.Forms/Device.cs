// Stand-in for Xamarin.Forms: Device (platform, idiom, main thread, timers) and the one UI loop that the platform runs.
// Work given to the main thread, timer ticks and the continuations of awaits made on it all run on that loop, one at
// a time, as on a device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Platform;

namespace Xamarin.Forms
{
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        // The app runs in its Android head, on a tablet.
        public static string RuntimePlatform => Android;
        public static TargetIdiom Idiom => TargetIdiom.Tablet;

        public static bool IsInvokeRequired => MainLoop.Current != null && !MainLoop.Current.IsLoopThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (MainLoop.Current == null) action();
            else MainLoop.Current.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>();
            BeginInvokeOnMainThread(() =>
            {
                try { result.SetResult(func()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync<Task>(funcTask).Unwrap();

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => InvokeOnMainThreadAsync<Task<T>>(funcTask).Unwrap();

        // Host-facing: how many times faster than the clock the app's timers tick (a test need not wait minutes).
        public static double TimerSpeed { get; set; } = 1;

        // Calls back on the main thread after each interval for as long as the callback returns true. The ticks go to the
        // loop that started the timer: once that app's loop has ended, its timers no longer tick.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            interval = TimeSpan.FromTicks((long)(interval.Ticks / TimerSpeed));
            var loop = MainLoop.Current;
            Timer timer = null;
            timer = new Timer(_ => loop.Post(__ =>
            {
                if (timer == null) return;
                bool again;
                try { again = callback(); }
                catch { timer?.Dispose(); timer = null; throw; }
                if (again) timer?.Change(interval, Timeout.InfiniteTimeSpan);
                else { timer?.Dispose(); timer = null; }
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        // Opening a link is the platform's: the loop reports it.
        public static void OpenUri(Uri uri) => MainLoop.Report("open " + uri);

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 14;
                case NamedSize.Medium: case NamedSize.Body: return 17;
                case NamedSize.Large: case NamedSize.Subtitle: return 22;
                case NamedSize.Header: case NamedSize.Title: return 28;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }
}

namespace Xamarin.Forms
{
    // The main thread as an element sees it (BindableObject.Dispatcher).
    public interface IDispatcher
    {
        void BeginInvokeOnMainThread(Action action);
        bool IsInvokeRequired { get; }
    }

    sealed class MainThreadDispatcher : IDispatcher
    {
        public static readonly MainThreadDispatcher Instance = new MainThreadDispatcher();
        public void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
        public bool IsInvokeRequired => Device.IsInvokeRequired;
    }

    // Runs work on the dispatcher's thread and completes when it has run.
    public static class DispatcherExtensions
    {
        public static Task InvokeAsync(this IDispatcher dispatcher, Action action) => Device.InvokeOnMainThreadAsync(action);
        public static Task<T> InvokeAsync<T>(this IDispatcher dispatcher, Func<T> func) => Device.InvokeOnMainThreadAsync(func);
        public static Task InvokeAsync(this IDispatcher dispatcher, Func<Task> func) => Device.InvokeOnMainThreadAsync(func);
        public static Task<T> InvokeAsync<T>(this IDispatcher dispatcher, Func<Task<T>> func) => Device.InvokeOnMainThreadAsync(func);
    }

    // Platform services: the platform (the start, the tests) registers what it provides; Get gives one shared instance
    // of each, or null when nothing provides it.
    public static class DependencyService
    {
        static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (types) types[typeof(T)] = typeof(TImpl);
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (types) instances[typeof(T)] = instance;
        }

        public static T Get<T>() where T : class
        {
            lock (types)
            {
                if (instances.TryGetValue(typeof(T), out var instance)) return (T)instance;
                if (!types.TryGetValue(typeof(T), out var type)) return null;
                return (T)(instances[typeof(T)] = Activator.CreateInstance(type));
            }
        }
    }
}

namespace Xamarin.Forms.Platform
{
    // The platform's UI loop. The start runs it on its main thread; tests run it on a thread of their own.
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        Thread thread;

        public static new MainLoop Current { get; private set; }

        // What the platform shows outside the app's pages (an opened link, a notification ...).
        public static event Action<string> Reported;
        public static void Report(string text) => Reported?.Invoke(text);

        // An exception that nothing in the app caught (an async void handler that threw, say).
        public event Action<Exception> UnhandledException;

        public bool IsLoopThread => Thread.CurrentThread == thread;

        public static MainLoop Create()
        {
            var loop = new MainLoop();
            Current = loop;
            return loop;
        }

        // Runs the loop on this thread until the token is cancelled.
        public void Run(CancellationToken token)
        {
            thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            try
            {
                foreach (var (callback, state) in queue.GetConsumingEnumerable(token))
                    Execute(callback, state);
            }
            catch (OperationCanceledException) { }
        }

        // Runs the loop on a thread of its own.
        public void RunInBackground(CancellationToken token)
        {
            var started = new ManualResetEventSlim();
            var t = new Thread(() => { thread = Thread.CurrentThread; started.Set(); Run(token); }) { IsBackground = true, Name = "UI loop" };
            t.Start();
            started.Wait();
        }

        void Execute(SendOrPostCallback callback, object state)
        {
            try { callback(state); }
            catch (Exception e)
            {
                if (UnhandledException == null) throw;
                UnhandledException(e);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread) { d(state); return; }
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs the function on the loop and waits for its result.
        public T Invoke<T>(Func<T> func)
        {
            if (IsLoopThread) return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });
    }
}
