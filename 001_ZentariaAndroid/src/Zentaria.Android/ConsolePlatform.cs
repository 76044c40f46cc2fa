// The platform's part of the Android head, on a terminal: it runs the UI loop, shows the page on top as text (its
// type, title and visible elements: name or #index, kind, text or value; list and grid rows numbered) and the alerts
// when they show, and turns the user's commands into what a renderer does:
//   show | tap NAME|TEXT | set NAME [ROW] VALUE | pick NAME ROW [TEXT|KIND] | type NAME ROW TEXT | double NAME ROW |
//   done NAME | answer TEXT | back | wait SECONDS | network off|on | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform;

namespace Zentaria
{
    public sealed class ConsolePlatform : IDisposable
    {
        readonly TextWriter output;
        readonly MainLoop loop = MainLoop.Create();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly List<Element> listed = new List<Element>();
        Application app;
        readonly List<object> pending = new List<object>();
        Page printed;

        public ConsolePlatform(TextWriter output)
        {
            this.output = output;
            loop.UnhandledException += e => Print("error: " + e.GetBaseException().Message);
            MainLoop.Reported += text => Print("[" + text + "]");
            loop.RunInBackground(stop.Token);
        }

        public bool Closed { get; private set; }

        // The alert, action sheet or prompt that waits for an answer (the last one shown is on top), if any.
        public object Pending => pending.LastOrDefault();

        public Page TopPage => loop.Invoke(() => Shown(app?.TopPage));

        public void LoadApplication(Func<Application> create)
        {
            loop.Invoke(() =>
            {
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) =>
                    Ask(a, $"alert \"{a.Title}\": {a.Message} [{string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]"));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
                    Ask(a, $"choose \"{a.Title}\": [{string.Join(" | ", a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null))}]"));
                MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) =>
                    Ask(a, $"prompt \"{a.Title}\": {a.Message} [{a.Accept} | {a.Cancel}]"));
                app = create();
                app.SendStart();
            });
            Settle();
            Print(Screen());
        }

        // Reads commands until the input ends, the user quits or the app closes.
        public void Run(TextReader input)
        {
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Print("> " + line.Trim());
                Execute(line);
            }
        }

        public void Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            string verb = words[0].ToLowerInvariant(), rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (verb)
                {
                    case "show": Settle(); Print(Screen()); return;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                        Settle();
                        Print(Screen());
                        return;
                    case "quit": Closed = true; return;
                    case "tap": loop.Invoke(() => Tap(Find(rest))); break;
                    case "set":
                        var (name, value) = Split(rest);
                        loop.Invoke(() => Set(Find(name), value));
                        break;
                    case "pick":
                        var (list, row) = Split(rest);
                        var (index, inside) = Split(row);
                        loop.Invoke(() =>
                        {
                            if (inside.Length == 0) Rows(Find(list)).TapRow(int.Parse(index) - 1);
                            else Tap(InRow(Find(list), int.Parse(index) - 1, e => ElementText.OwnText(e) == inside || e.GetType().Name == inside, $"no \"{inside}\""));
                        });
                        break;
                    case "type":
                        var (rowsOf, rest2) = Split(rest);
                        var (at, typed) = Split(rest2);
                        loop.Invoke(() =>
                        {
                            var box = InRow(Find(rowsOf), int.Parse(at) - 1, e => e is Entry || e is Editor, "no box to type in");
                            Set(box, typed);
                            if (box is Entry) Invoke(box, "SendCompleted");
                        });
                        break;
                    case "double":
                        var (grid, number) = Split(rest);
                        loop.Invoke(() =>
                        {
                            var view = Find(grid);
                            (view.GetType().GetMethod("DoubleTapRow") ?? throw new ArgumentException($"{view.GetType().Name} takes no double tap")).Invoke(view, new object[] { int.Parse(number) - 1 });
                        });
                        break;
                    case "done": loop.Invoke(() => Invoke(Find(rest), "SendCompleted")); break;
                    case "answer": loop.Invoke(() => Answer(rest)); break;
                    case "back": loop.Invoke(Back); break;
                    case "network": Xamarin.Essentials.Connectivity.Switched = rest == "off" ? Xamarin.Essentials.NetworkAccess.None : (Xamarin.Essentials.NetworkAccess?)null; break;
                    default: Print("commands: show, tap NAME|TEXT, set NAME [ROW] VALUE, pick NAME ROW [TEXT|KIND], type NAME ROW TEXT, double NAME ROW, done NAME, answer TEXT, back, wait SECONDS, network off|on, quit"); return;
                }
            }
            catch (Exception e)
            {
                Print("error: " + e.GetBaseException().Message);
                return;
            }
            Settle();
            if (!Closed && loop.Invoke(() => Shown(app.TopPage)) != printed) Print(Screen());
        }

        // A name and the rest of the line (nothing: an empty value).
        static (string, string) Split(string text)
        {
            var parts = text.Split(new[] { ' ' }, 2);
            return (parts[0], parts.Length > 1 ? parts[1].Trim() : "");
        }

        // Lets the work that a command started on the loop run (taps that post work, short timers).
        void Settle() => Thread.Sleep(300);

        void Print(string text)
        {
            lock (output) output.WriteLine(text);
        }

        void Ask(object args, string text)
        {
            pending.Add(args);
            Print(text);
        }

        // The page that the screen shows inside containers (a navigation page shows its current page).
        static Page Shown(Page page)
        {
            while (page is NavigationPage navigation && navigation.CurrentPage != null) page = navigation.CurrentPage;
            return page;
        }

        public string Screen() => loop.Invoke(() =>
        {
            var page = printed = Shown(app?.TopPage);
            listed.Clear();
            if (page == null) return "(no page)";
            var text = new StringBuilder($"== {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\""));
            var names = Names(page);
            foreach (var element in page.Descendants())
            {
                if (!Visible(element) || InRows(element)) continue;
                names.TryGetValue(element, out var name);
                var own = ElementText.OwnText(element);
                bool rows = element is IRowsView;
                if (name == null && !HasText(element) && !rows && !Tappable(element)) continue;
                listed.Add(element);
                text.Append($"\n  {name ?? "#" + listed.Count,-24} {element.GetType().Name,-22} {(HasText(element) ? "\"" + own + "\"" : "")}");
                if (rows && element is IRowsView view)
                    for (int i = 0; i < view.RowCount; i++) text.Append($"\n      {i + 1}. {view.RowText(i)}");
            }
            if (pending.Count > 0) text.Append("\n  (waiting for an answer)");
            return text.ToString();
        });

        // Hidden elements and closed popups, and everything inside them, are not on the screen.
        static bool Visible(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e is VisualElement visual && !visual.IsVisible || e is Telerik.XamarinForms.Primitives.RadPopup popup && !popup.IsOpen) return false;
            return true;
        }

        // The views built for a list's rows show as its numbered rows.
        static bool InRows(Element element)
        {
            for (var e = element.Parent; e != null; e = e.Parent)
                if (e is IRowsView) return true;
            return false;
        }

        static bool HasText(Element element) => Property(element, "Text") != null || Property(element, "Value") != null || Property(element, "HeaderText") != null;

        static bool Tappable(Element element)
            => element.GetType().GetMethod("SendClicked") != null || element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        // The page's named elements: its fields (x:Name fields and those of pages built in code).
        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !names.ContainsKey(element))
                        names[element] = field.Name;
            return names;
        }

        // By name, by #index of the last screen, else by the text it shows.
        Element Find(string key)
        {
            var page = Shown(app.TopPage);
            var names = Names(page);
            var named = names.FirstOrDefault(p => p.Value == key).Key;
            if (named != null) return named;
            if (key.StartsWith("#") && int.TryParse(key.Substring(1), out int index) && index >= 1 && index <= listed.Count) return listed[index - 1];
            var all = page.Descendants().Where(Visible).ToList();
            return all.FirstOrDefault(e => ElementText.OwnText(e) == key)
                ?? all.FirstOrDefault(e => ElementText.OwnText(e)?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new ArgumentException($"nothing on the screen is called or shows \"{key}\"");
        }

        // What a user's tap does: a button clicks, a switch or check box toggles, else the nearest tap gesture fires.
        static void Tap(Element element)
        {
            if (element.GetType().GetMethod("SendClicked") != null) { Invoke(element, "SendClicked"); return; }
            if (element is MenuItem item) { item.Activate(); return; }
            foreach (var toggle in new[] { "IsToggled", "IsChecked" })
                if (Property(element, toggle) is BindableProperty property)
                {
                    element.SetValueFromRenderer(property, !(bool)element.GetValue(property));
                    return;
                }
            // The tap reaches the view and, failing that, what holds it, or else what lies on top inside it (its last view).
            foreach (var e in Holders(element).Concat(element.Descendants().Reverse()))
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
                {
                    foreach (var tap in taps) tap.SendTapped(view);
                    return;
                }
            throw new ArgumentException($"{element.GetType().Name} does nothing on a tap");
        }

        static IEnumerable<Element> Holders(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent) yield return e;
        }

        // What a user's typing or choosing does: a picker takes the row that shows the value, else the value is set.
        static void Set(Element element, string value)
        {
            // "set LIST ROW VALUE": what takes a value inside that row of a list or grid (a picker, an entry, a number ...).
            if ((element is ItemsView || element is IRowViews) && Split(value) is var (row, inner) && int.TryParse(row, out int index))
            {
                Set(InRow(element, index - 1, e => !(e is Label) && Takes(e).Any(), "nothing that takes a value"), inner);
                return;
            }
            if (element is IRowsView rows)
            {
                for (int i = 0; i < rows.RowCount; i++)
                    if (string.Equals(rows.RowText(i), value, StringComparison.OrdinalIgnoreCase)) { rows.TapRow(i); return; }
                throw new ArgumentException($"no row shows \"{value}\"");
            }
            var property = Takes(element).FirstOrDefault() ?? throw new ArgumentException($"{element.GetType().Name} takes no value");
            element.SetValueFromRenderer(property, value);
        }

        static IEnumerable<BindableProperty> Takes(Element element)
            => new[] { "Text", "IsToggled", "IsChecked", "Date", "SelectedDate", "Time", "Value" }.Select(name => Property(element, name)).Where(p => p != null);

        static BindableProperty Property(Element element, string name)
            => element.GetType().GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        // What the user finds in a row of a list or grid (a button or a tappable view that shows a text, a box to type in),
        // among the views built for the row.
        static Element InRow(Element list, int index, Func<Element, bool> wanted, string missing)
        {
            var views = list is ItemsView items ? new[] { items.RowView(index) }
                : (list as IRowViews ?? throw new ArgumentException($"{list.GetType().Name} has no views in its rows")).RowViews(index);
            return views.SelectMany(v => new[] { v }.Concat(v.Descendants())).Where(Visible).FirstOrDefault(wanted)
                ?? throw new ArgumentException($"row {index + 1} shows {missing}");
        }

        static IRowsView Rows(Element element) => element as IRowsView ?? throw new ArgumentException($"{element.GetType().Name} has no rows");

        static void Invoke(Element element, string method)
        {
            var m = element.GetType().GetMethod(method, Type.EmptyTypes) ?? throw new ArgumentException($"{element.GetType().Name} can't do that");
            m.Invoke(element, null);
        }

        void Answer(string text)
        {
            var question = Pending ?? throw new ArgumentException("nothing is waiting for an answer");
            switch (question)
            {
                case AlertArguments alert:
                    if (text != alert.Accept && text != alert.Cancel) throw new ArgumentException("answer one of the alert's buttons");
                    pending.Remove(alert);
                    alert.SetResult(text == alert.Accept);
                    break;
                case ActionSheetArguments sheet:
                    if (!sheet.Buttons.Concat(new[] { sheet.Cancel, sheet.Destruction }).Contains(text)) throw new ArgumentException("answer one of the choices");
                    pending.Remove(sheet);
                    sheet.SetResult(text);
                    break;
                case PromptArguments prompt:
                    pending.Remove(prompt);
                    prompt.SetResult(text == prompt.Cancel ? null : text);
                    break;
            }
        }

        // The back button: the top modal page may handle it, else it is popped; else the main page may handle it
        // (a navigation page pops); else the app closes.
        void Back()
        {
            var modal = app.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (app.MainPage == null || !app.MainPage.SendBackButtonPressed())
            {
                Print("(the app closes)");
                Closed = true;
            }
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            stop.Cancel();
        }
    }
}
