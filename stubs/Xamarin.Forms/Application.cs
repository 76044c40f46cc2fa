// Stand-in for Xamarin.Forms: Application (current instance, main page, modal stack, resources, properties) and
// MessagingCenter. The properties of primitive values persist, as on a device, in properties.txt in the app's data
// folder (<LocalApplicationData>/FendaFen): read when the application is created, written by SavePropertiesAsync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element, IResourcesProvider
    {
        static Application current;

        readonly List<Page> modalStack = new List<Page>();
        ResourceDictionary resources;
        Page mainPage;

        public Application()
        {
            current = this;
            if (File.Exists(PropertiesPath))
                foreach (var line in File.ReadAllLines(PropertiesPath).Select(l => l.Split('=')).Where(l => l.Length == 3))
                    Properties[Uri.UnescapeDataString(line[0])] = Convert.ChangeType(Uri.UnescapeDataString(line[2]),
                        (TypeCode)Enum.Parse(typeof(TypeCode), line[1]), CultureInfo.InvariantCulture);
        }

        // Host-facing: where the properties are kept.
        public static string PropertiesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "FendaFen", "properties.txt");

        public static Application Current
        {
            get => current;
            set => current = value;
        }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                // A null page is accepted here and only empties the window, while Xamarin.Forms
                // throws ArgumentNullException when MainPage is set to null.
                if (mainPage == value) return;
                var old = mainPage;
                // A new main page takes the window: the modal pages shown over the old one go with it.
                if (IsStarted) TopPage?.SendDisappearing();
                foreach (var modal in modalStack) RemoveLogicalChild(modal);
                modalStack.Clear();
                if (old != null) RemoveLogicalChild(old);
                mainPage = value;
                if (value != null)
                {
                    AddLogicalChild(value);
                    if (IsStarted && modalStack.Count == 0) value.SendAppearing();
                }
                OnPropertyChanged(nameof(MainPage));
            }
        }

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set
            {
                resources = value;
                RefreshDynamicResources();
            }
        }

        bool IResourcesProvider.IsResourcesCreated => resources != null;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        // One "key=type=value" line per property of a primitive value (others are not kept), each part escaped.
        public Task SavePropertiesAsync()
        {
            lock (Properties)
            {
                var lines = Properties.Where(p => p.Value is IConvertible && Type.GetTypeCode(p.Value.GetType()) != TypeCode.Object).Select(p =>
                    Uri.EscapeDataString(p.Key) + "=" + Type.GetTypeCode(p.Value.GetType()) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))).ToList();
                Directory.CreateDirectory(Path.GetDirectoryName(PropertiesPath));
                File.WriteAllLines(PropertiesPath, lines);
            }
            return Task.CompletedTask;
        }

        public IReadOnlyList<Page> ModalStack => modalStack.ToList();

        // True once the platform has started the application and shown its main page.
        public bool IsStarted { get; private set; }

        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        internal void PushModal(Page page)
        {
            var below = TopPage;
            modalStack.Add(page);
            AddLogicalChild(page);
            if (IsStarted)
            {
                below?.SendDisappearing();
                page.SendAppearing();
            }
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
            foreach (var pending in page.PendingModals.ToList())
            {
                page.PendingModals.Remove(pending);
                PushModal(pending);
            }
        }

        internal Page PopModal()
        {
            if (modalStack.Count == 0) throw new InvalidOperationException("PopModalAsync failed because the ModalStack is empty.");
            var page = modalStack[modalStack.Count - 1];
            modalStack.RemoveAt(modalStack.Count - 1);
            if (IsStarted)
            {
                page.SendDisappearing();
                TopPage?.SendAppearing();
            }
            RemoveLogicalChild(page);
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(page));
            return page;
        }

        // The page that the screen shows: the last modal page, else the main page.
        public Page TopPage => modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage;

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // What the platform calls when the application starts, sleeps and resumes.
        public void SendStart()
        {
            IsStarted = true;
            OnStart();
            TopPage?.SendAppearing();
        }

        /// <summary>
        /// Only OnSleep runs here, while Xamarin.Forms also saves the properties when the
        /// application sleeps, so here they reach properties.txt only through an explicit
        /// SavePropertiesAsync call.
        /// </summary>
        public void SendSleep() => OnSleep();
        public void SendResume() => OnResume();

        public void Quit() => Quitting?.Invoke(this, EventArgs.Empty);

        public event EventHandler Quitting;
    }

    public class ModalEventArgs : EventArgs
    {
        protected ModalEventArgs(Page modal) => Modal = modal;
        public Page Modal { get; }
    }

    public class ModalPushedEventArgs : ModalEventArgs
    {
        public ModalPushedEventArgs(Page modal) : base(modal) { }
    }

    public class ModalPoppedEventArgs : ModalEventArgs
    {
        public ModalPoppedEventArgs(Page modal) : base(modal) { }
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    // Delivers a message to the subscribers of its name, sender type and argument type. Subscribers are held weakly, and so
    // is a callback whose target is the subscriber itself (as Xamarin.Forms keeps it): a page or view model that nothing
    // else holds any more stops hearing messages.
    public class MessagingCenter : IMessagingCenter
    {
        sealed class Subscription
        {
            public WeakReference Subscriber;
            public object Source;
            public WeakReference WeakTarget;
            public object StrongTarget;
            public System.Reflection.MethodInfo Method;
        }

        readonly Dictionary<(string, Type, Type), List<Subscription>> subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender>(subscriber, message);

        // Every subscription dropped (Xamarin.Forms keeps this for its own tests): the test sessions start one app after
        // another in one process, and a new app hears none of the pages of the one before.
        public static void ClearSubscribers()
        {
            var center = (MessagingCenter)Instance;
            lock (center.subscriptions) center.subscriptions.Clear();
        }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args) => Deliver(message, typeof(TSender), typeof(TArgs), sender, args);
        void IMessagingCenter.Send<TSender>(TSender sender, string message) => Deliver(message, typeof(TSender), null, sender, null);

        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
            => Add(message, typeof(TSender), typeof(TArgs), subscriber, source, callback);

        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
            => Add(message, typeof(TSender), null, subscriber, source, callback);

        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => Remove(message, typeof(TSender), typeof(TArgs), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => Remove(message, typeof(TSender), null, subscriber);

        void Add(string message, Type sender, Type args, object subscriber, object source, Delegate callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            bool weak = ReferenceEquals(callback.Target, subscriber);
            lock (subscriptions)
            {
                var key = (message, sender, args);
                if (!subscriptions.TryGetValue(key, out var list)) subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = new WeakReference(subscriber), Source = source, Method = callback.Method,
                    WeakTarget = weak ? new WeakReference(callback.Target) : null, StrongTarget = weak ? null : callback.Target });
            }
        }

        void Remove(string message, Type sender, Type args, object subscriber)
        {
            lock (subscriptions)
                if (subscriptions.TryGetValue((message, sender, args), out var list))
                    list.RemoveAll(s => !s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber));
        }

        void Deliver(string message, Type senderType, Type argsType, object sender, object args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions
                    .Where(p => p.Key.Item1 == message && p.Key.Item3 == argsType && p.Key.Item2 == senderType)
                    .SelectMany(p => p.Value).ToList();
            foreach (var s in targets)
            {
                var target = s.WeakTarget != null ? s.WeakTarget.Target : s.StrongTarget;
                if (!s.Subscriber.IsAlive || s.WeakTarget != null && target == null || s.Source != null && !ReferenceEquals(s.Source, sender)) continue;
                try { s.Method.Invoke(target, argsType == null ? new[] { sender } : new[] { sender, args }); }
                catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }
}
