// Stand-in for Xamarin.Forms: pages and navigation. NavigationPage keeps a real stack and the application a real
// modal stack; pages appear and disappear as they come on top and leave it. Alerts, action sheets and prompts are sent
// to the platform (MessagingCenter, as the real renderers receive them), which answers them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public class NavigableElement : Element
    {
        INavigation navigation;

        // The navigation of the page that holds this element.
        public INavigation Navigation
        {
            get
            {
                if (navigation != null) return navigation;
                for (Element e = this; e != null; e = e.Parent)
                    if (e is Page page) return navigation = new PageNavigation(page);
                return new PageNavigation(null);
            }
            internal set => navigation = value;
        }
    }

    // Pushes go to the nearest NavigationPage above the page, modal pushes to the application.
    sealed class PageNavigation : INavigation
    {
        readonly Page page;

        public PageNavigation(Page page) => this.page = page;

        NavigationPage NavigationPage
        {
            get
            {
                for (Element e = page; e != null; e = e.Parent)
                    if (e is NavigationPage navigationPage) return navigationPage;
                return null;
            }
        }

        static Application App => Application.Current ?? throw new InvalidOperationException("There is no application.");

        NavigationPage Required(string operation)
            => NavigationPage ?? throw new InvalidOperationException($"{operation} is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> NavigationStack => NavigationPage?.Stack ?? (page != null ? new List<Page> { page } : new List<Page>());
        public IReadOnlyList<Page> ModalStack => App.ModalStack;

        public void InsertPageBefore(Page page, Page before) => Required(nameof(InsertPageBefore)).InsertBefore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        // A page outside any navigation (taken off its navigation page) pops nothing: Xamarin.Forms' proxy has no inner navigation.
        public Task<Page> PopAsync(bool animated) => page != null && page.Parent == null ? Task.FromResult<Page>(null) : Required(nameof(PopAsync)).PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => Task.FromResult(App.PopModal());
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => Required(nameof(PopToRootAsync)).PopToRootAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => Required(nameof(PushAsync)).PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        // A page not shown yet keeps the pages it pushes until it is pushed itself (Xamarin.Forms' navigation proxy).
        public Task PushModalAsync(Page page, bool animated)
        {
            if (this.page != null && this.page.Parent == null) this.page.PendingModals.Add(page);
            else App.PushModal(page);
            return Task.CompletedTask;
        }

        public void RemovePage(Page page) => Required(nameof(RemovePage)).Remove(page);
    }

    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";
        public const string PromptSignalName = "Xamarin.ShowPrompt";
        public const string BusySetSignalName = "Xamarin.BusySet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        /// <summary>
        /// Xamarin.Forms sends BusySetSignalName through MessagingCenter when IsBusy changes on a
        /// page that has appeared, and from SendAppearing when the page is already busy. This stub
        /// never sends that signal.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

        internal readonly List<Page> PendingModals = new List<Page>();

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new ObservableCollection<ToolbarItem>();

        // True while the page is on top of the screen.
        public bool IsAppearing { get; private set; }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;

        public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

        /// <summary>
        /// Xamarin.Forms throws ArgumentNullException when cancel is null or empty; this stub sends
        /// the alert with whatever it is given.
        /// </summary>
        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send(this, AlertSignalName, args);
            return args.Result.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var args = new ActionSheetArguments(title, cancel, destruction, buttons);
            MessagingCenter.Send(this, ActionSheetSignalName, args);
            return args.Result.Task;
        }

        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = default, string initialValue = "")
        {
            var args = new PromptArguments(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue);
            MessagingCenter.Send(this, PromptSignalName, args);
            return args.Result.Task;
        }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void OnChildMeasureInvalidated(object sender, EventArgs e) { }
        protected void UpdateChildrenLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);
        public void ForceLayout() => LayoutChanged?.Invoke(this, EventArgs.Empty);

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        // The page (and the page it shows, for containers) comes on top.
        public void SendAppearing()
        {
            if (IsAppearing) return;
            IsAppearing = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            ShownChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!IsAppearing) return;
            ShownChild?.SendDisappearing();
            IsAppearing = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        // The page that a container shows inside itself.
        internal virtual Page ShownChild => null;
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedPage), null);
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    [ContentProperty("Content")]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) =>
            {
                var page = (ContentPage)b;
                page.RemoveLogicalChild((View)o);
                page.AddLogicalChild((View)n);
            });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) => Page = page;
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (b, o, n) =>
            {
                if (!(b is Element owner)) return;
                owner.RemoveLogicalChild((View)o);
                owner.AddLogicalChild((View)n);
            });
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        readonly List<Page> stack = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) => Push(root);

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        public Page CurrentPage => stack.LastOrDefault();
        public Page RootPage => stack.FirstOrDefault();
        internal IReadOnlyList<Page> Stack => stack.ToList();
        internal override Page ShownChild => CurrentPage;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        void Push(Page page)
        {
            if (stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
            var previous = CurrentPage;
            stack.Add(page);
            AddLogicalChild(page);
            if (IsAppearing)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            Push(page);
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            if (IsAppearing)
            {
                page.SendDisappearing();
                CurrentPage.SendAppearing();
            }
            RemoveLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public async Task PopToRootAsync(bool animated)
        {
            if (stack.Count <= 1) return;
            var top = CurrentPage;
            if (IsAppearing) top.SendDisappearing();
            foreach (var page in stack.Skip(1).ToList())
            {
                stack.Remove(page);
                RemoveLogicalChild(page);
            }
            if (IsAppearing) RootPage.SendAppearing();
            OnPropertyChanged(nameof(CurrentPage));
            // Xamarin.Forms raises PoppedToRoot with PoppedToRootEventArgs, which also lists the
            // removed pages. Here the arguments carry only the page that was on top.
            PoppedToRoot?.Invoke(this, new NavigationEventArgs(top));
            await Task.CompletedTask;
        }

        /// <summary>
        /// A page that is already in the stack is inserted a second time here; Xamarin.Forms throws
        /// ArgumentException for that case.
        /// </summary>
        internal void InsertBefore(Page page, Page before)
        {
            int index = stack.IndexOf(before);
            if (index < 0) throw new ArgumentException("before must be in the navigation stack", nameof(before));
            stack.Insert(index, page);
            AddLogicalChild(page);
        }

        /// <summary>
        /// Xamarin.Forms throws InvalidOperationException when asked to remove a root page that is
        /// also the current page, and ArgumentException for a page not in the stack. Here the first
        /// case pops nothing and the second is ignored.
        /// </summary>
        internal void Remove(Page page)
        {
            if (page == CurrentPage) { _ = PopAsync(); return; }
            if (stack.Remove(page)) RemoveLogicalChild(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (stack.Count > 1)
            {
                _ = PopAsync();
                return true;
            }
            return false;
        }
    }

    public class ToolbarItem : MenuItem
    {
        public int Priority { get; set; }
        public ToolbarItemOrder Order { get; set; }
    }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public System.Windows.Input.ICommand Command { get => (System.Windows.Input.ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }

        public event EventHandler Clicked;

        // What the platform does when the item is tapped.
        public void Activate()
        {
            if (Command?.CanExecute(CommandParameter) ?? true) Command?.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class BaseMenuItem : Element
    {
    }
}

namespace Xamarin.Forms.Internals
{
    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public TaskCompletionSource<bool> Result { get; } = new TaskCompletionSource<bool>();
        public void SetResult(bool result) => Result.TrySetResult(result);
    }

    public class ActionSheetArguments
    {
        public ActionSheetArguments(string title, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Title = title;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons?.Where(b => b != null).ToList() ?? new List<string>();
        }

        public string Title { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        public IEnumerable<string> Buttons { get; }
        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();
        public void SetResult(string result) => Result.TrySetResult(result);
    }

    public class PromptArguments
    {
        public PromptArguments(string title, string message, string accept, string cancel, string placeholder, int maxLength, Keyboard keyboard, string initialValue)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Placeholder = placeholder;
            MaxLength = maxLength;
            Keyboard = keyboard;
            InitialValue = initialValue;
        }

        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Placeholder { get; }
        public int MaxLength { get; }
        public Keyboard Keyboard { get; }
        public string InitialValue { get; }
        public TaskCompletionSource<string> Result { get; } = new TaskCompletionSource<string>();
        public void SetResult(string text) => Result.TrySetResult(text);
    }
}
