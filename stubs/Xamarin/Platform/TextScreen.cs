// Stand-in for the Xamarin.Forms Android platform (Forms.Init, the renderers, the touch screen and the device keys):
// the screen is printed as text – the current page, or the popup / alert on top of it, one numbered line per visible
// element (kind, x:Name or AutomationId, text/value, state) – and typed commands act on it as a user would
// (tap, type, pick, back, a barcode scan, an NFC tag). Everything runs on a UiLoop, the app's main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Bluetooth;
using Plugin.NFC;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>What the Android head calls before loading the app; nothing to prepare here.</summary>
        public static void Init() { }
    }
}

namespace Xamarin.Forms.Platform
{
    public sealed class TextScreen : IDisposable
    {
        public const string Help = "commands: tap <n|name|text>, type <n|name> <text>, enter <n|name>, pick <n|name> <index|text>, "
            + "choose <index|text>, back, scan <code>, nfc <serial>, wait [ms], show, quit";

        const int QuietMs = 50;          // no new work for this long = settled (when nothing runs in the background)
        const int PatienceMs = 5000;     // longest wait for background work (async void still running) after a command

        readonly TextWriter output;
        readonly UiLoop loop = new UiLoop();
        readonly SynchronizationContext oldMainThread;
        readonly ConcurrentQueue<string> toasts = new ConcurrentQueue<string>();
        string lastScreen;
        object waitTop;                  // the popup / alert on top when last seen settled, and
        int waitOps;                     // the app's async work then waiting for it (a command holds two async voids)

        public TextScreen(TextWriter output)
        {
            this.output = output;
            oldMainThread = Device.MainThread;
            Device.MainThread = loop;
            ToastExtensions.ToastShown += OnToast;
        }

        public Application App { get; private set; }

        public void Dispose()
        {
            ToastExtensions.ToastShown -= OnToast;
            Device.MainThread = oldMainThread;
        }

        void OnToast(string message) => toasts.Enqueue(message);

        /// <summary>Runs the app from <paramref name="input"/> (stdin, a file or a pipe) until "quit" or its end.
        /// <paramref name="pairedReader"/> is added to the paired Bluetooth devices as a barcode reader.</summary>
        public static void Run(Func<Application> createApp, TextReader input, TextWriter output, string pairedReader = "BT-Reader")
        {
            var bonded = BluetoothAdapter.DefaultAdapter.BondedDevices;
            if (pairedReader != null && !bonded.Any(d => d.Name == pairedReader)) bonded.Add(new BluetoothDevice(pairedReader));
            using var screen = new TextScreen(output);
            screen.Start(createApp);
            var ready = new SemaphoreSlim(0);
            string line = null;
            bool got = false, end = false;
            new Thread(() =>
            {
                while (true)
                {
                    ready.Wait();
                    string l;
                    try { l = input.ReadLine(); } catch (IOException) { l = null; }
                    screen.loop.Post(_ => { line = l; got = l != null; end = l == null; }, null);
                    if (l == null) return;
                }
            }) { IsBackground = true, Name = "input" }.Start();
            while (true)
            {
                got = false;
                ready.Release();
                while (!got && !end)
                {
                    // between commands the app may change the screen by itself (a timer, a reply from the server)
                    while (screen.RunSafe(200)) { }
                    screen.Print(false);
                }
                if (end || !screen.Execute(line)) return;
            }
        }

        /// <summary>Creates the app on the main thread, starts it and prints the first screen.</summary>
        public void Start(Func<Application> createApp)
        {
            Invoke(() => { App = createApp(); App.SendStart(); });
            Print(true);
        }

        /// <summary>Runs <paramref name="action"/> on the main thread and waits until the app has settled.</summary>
        public void Invoke(Action action, int patienceMs = PatienceMs)
        {
            loop.Post(_ => action(), null);
            Settle(patienceMs);
        }

        /// <summary>Executes one command line, lets the app settle and prints the screen; false for "quit".</summary>
        public bool Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line == "" || line.StartsWith("#")) return true;
            output.WriteLine("> " + line);
            int sp = line.IndexOf(' ');
            string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant(), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            if (cmd == "quit") return false;
            if (cmd == "wait")
            {
                if (int.TryParse(rest, out int ms))
                    for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms; ) RunSafe((int)Math.Max(1, ms - sw.ElapsedMilliseconds));
                Settle(rest == "" ? 30000 : PatienceMs);
            }
            else if (cmd != "show")
                Invoke(() => Command(cmd, rest));
            Print(true);
            return true;
        }

        bool RunSafe(int timeoutMs)
        {
            try { return loop.RunOne(timeoutMs); }
            catch (Exception e)
            {
                output.WriteLine("! error: " + e.GetType().Name + ": " + e.Message);
                foreach (var frame in (e.StackTrace ?? "").Split('\n').Take(3)) output.WriteLine("!  " + frame.TrimEnd());
                return true;
            }
        }

        /// <summary>Runs queued work until nothing new comes for a short while and the app's async work waits only
        /// for the user (no more running async void methods than open popups and alerts, or than were waiting for the
        /// popup / alert on top when it was first seen quiet), or patience runs out.</summary>
        void Settle(int patienceMs)
        {
            var idle = Stopwatch.StartNew();
            while (true)
            {
                if (RunSafe(QuietMs)) { idle.Restart(); continue; }
                int pending = loop.PendingOperations;
                var top = Application.Overlays.LastOrDefault();
                if (top != waitTop) { waitTop = top; waitOps = pending; }
                if (pending <= Application.Overlays.Count || (top != null && pending <= waitOps) || idle.ElapsedMilliseconds >= patienceMs) return;
            }
        }

        /// <summary>Prints new toasts, then the screen (always when forced, otherwise only when it changed).</summary>
        public void Print(bool force)
        {
            while (toasts.TryDequeue(out var t)) output.WriteLine("! toast: " + t);
            var text = Render(out _);
            if (force || text != lastScreen) output.Write(text);
            lastScreen = text;
            output.Flush();
        }

        sealed class Item
        {
            public Element Element;
            public bool Enabled, Input;
        }

        /// <summary>The screen as text (what Print writes).</summary>
        public string Render() => Render(out _);

        string Render(out List<Item> items)
        {
            var sb = new StringBuilder();
            items = new List<Item>();
            var page = Application.Current?.CurrentPage;
            var top = Application.Overlays.LastOrDefault();
            sb.Append("=== ").Append(page == null ? "(no page)" : page.Title ?? page.GetType().Name);
            if (top is DisplayRequest r)
            {
                sb.AppendLine(" | popup: alert ===");
                if (r.Title != null) sb.AppendLine("  " + r.Title);
                if (r.Message != null) sb.AppendLine("  " + r.Message.Replace("\n", "\n  "));
                for (int i = 0; i < r.Choices.Count; i++) sb.AppendLine($"{i + 1,3} choice \"{r.Choices[i]}\"");
                return sb.ToString();
            }
            sb.AppendLine(top is BasePopup p ? " | popup: " + p.GetType().Name + " ===" : " ===");
            foreach (var c in ((Element)(top as BasePopup) ?? page)?.LogicalChildren ?? Enumerable.Empty<Element>())
                Walk(c, 0, true, true, sb, items);
            return sb.ToString();
        }

        void Walk(Element e, int depth, bool enabled, bool input, StringBuilder sb, List<Item> items)
        {
            if (e is VisualElement ve)
            {
                if (!ve.IsVisible) return;
                enabled &= ve.IsEnabled;
                input &= !ve.InputTransparent;
            }
            bool isItem = e.Parent is ItemsView;
            var text = Describe(e);
            if (text != null || isItem)
            {
                items.Add(new Item { Element = e, Enabled = enabled, Input = input });
                if (isItem) text = "CollectionView item " + (((ItemsView)e.Parent).ItemViews.ToList().IndexOf((View)e) + 1) + (text == null ? "" : ": " + text);
                if (!enabled) text += " [disabled]";
                else if (!input) text += " [no input]";
                sb.Append($"{items.Count,3} ").Append(' ', 2 * depth).AppendLine(text);
                depth++;
            }
            foreach (var c in e.LogicalChildren) Walk(c, depth, enabled, input, sb, items);
        }

        static string Quote(string s) => "\"" + (s ?? "").Replace("\r", "").Replace("\n", "⏎") + "\"";

        static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>The element's line, or null for what is not shown on its own (layouts, plain boxes).</summary>
        static string Describe(Element e)
        {
            string value;
            switch (e)
            {
                case Label l: value = Quote(l.TextType == TextType.Html ? Regex.Replace(l.Text ?? "", "<[^>]*>", "") : l.Text); break;
                case Button b: value = string.IsNullOrEmpty(b.Text) ? b.ImageSource?.ToString() : Quote(b.Text); break;
                case InputView iv:
                    value = string.IsNullOrEmpty(iv.Text) && !string.IsNullOrEmpty(iv.Placeholder) ? "(" + iv.Placeholder + ")"
                        : Quote(iv is Entry en && en.IsPassword ? new string('*', iv.Text?.Length ?? 0) : iv.Text);
                    if (iv.IsReadOnly) value += " [read-only]";
                    break;
                case Picker pk:
                    int n = pk.ItemsSource?.Count ?? 0;
                    value = (pk.SelectedIndex >= 0 ? Quote(pk.SelectedItem?.ToString()) + $" {pk.SelectedIndex + 1}/{n}" : "(" + pk.Title + $") -/{n}");
                    break;
                case CheckBox cb: value = cb.IsChecked ? "[x]" : "[ ]"; break;
                case Switch sw: value = sw.IsToggled ? "on" : "off"; break;
                case Image im: value = im.Source?.ToString(); break;
                case ActivityIndicator ai: value = ai.IsRunning ? "running" : "stopped"; break;
                case ItemsView items: value = items.ItemViews.Count + " items"; break;
                case Layout _:
                case BoxView _:
                    if (!Tappable(e)) return null;
                    value = null;
                    break;
                default: value = null; break;
            }
            var type = e.GetType();
            while (!(type.Namespace ?? "").StartsWith("Xamarin.") && type.BaseType != null) type = type.BaseType;
            var sb = new StringBuilder(type.Name);
            var name = e.StyleId ?? e.AutomationId;
            if (name != null) sb.Append(' ').Append(name);
            if (value != null) sb.Append(' ').Append(value);
            if (Tappable(e)) sb.Append(" (tap)");
            return sb.ToString();
        }

        void Say(string message) => output.WriteLine("! " + message);

        static string Name(Element e) => Describe(e) ?? e.GetType().Name;

        Item Find(string key)
        {
            Render(out var items);
            bool quoted = key.Length > 1 && key.StartsWith("\"") && key.EndsWith("\"");   // "text": by text only
            if (quoted) key = key.Substring(1, key.Length - 2);
            var item = quoted ? null : int.TryParse(key, out int n) && n >= 1 && n <= items.Count ? items[n - 1]
                : items.FirstOrDefault(i => string.Equals(i.Element.StyleId, key, StringComparison.OrdinalIgnoreCase)
                                            || string.Equals(i.Element.AutomationId, key, StringComparison.OrdinalIgnoreCase));
            item ??= items.FirstOrDefault(i => string.Equals(TextOf(i.Element), key, StringComparison.OrdinalIgnoreCase));
            if (item == null) Say("no element '" + key + "' on the screen");
            return item;
        }

        static string TextOf(Element e) => e is Label l ? l.Text : (e as Button)?.Text;

        bool Usable(Item item)
        {
            if (item.Enabled && item.Input) return true;
            Say(Name(item.Element) + " does not take input");
            return false;
        }

        static string Split(ref string rest)
        {
            int sp = rest.IndexOf(' ');
            var first = sp < 0 ? rest : rest.Substring(0, sp);
            rest = sp < 0 ? "" : rest.Substring(sp + 1);
            return first;
        }

        /// <summary>Index (1-based number or text) into <paramref name="choices"/>, -1 when none matches.</summary>
        static int Choice(IList<string> choices, string value)
        {
            if (int.TryParse(value, out int n) && n >= 1 && n <= choices.Count) return n - 1;
            return choices.ToList().FindIndex(c => string.Equals(c, value, StringComparison.OrdinalIgnoreCase));
        }

        void Command(string cmd, string rest)
        {
            var top = Application.Overlays.LastOrDefault();
            Item item;
            switch (cmd)
            {
                case "tap" when top is DisplayRequest:
                case "choose":
                    if (!(top is DisplayRequest r)) { Say("no alert to answer"); break; }
                    int c = Choice(r.Choices.ToList(), rest);
                    if (c < 0) Say("no choice '" + rest + "'");
                    else r.Answer(r.Choices[c]);
                    break;
                case "tap":
                    if ((item = Find(rest)) == null || !Usable(item)) break;
                    Tap(item.Element);
                    break;
                case "type":
                    if ((item = Find(Split(ref rest))) == null) break;
                    if (!(item.Element is InputView iv)) Say(Name(item.Element) + " is not an entry");
                    else if (Usable(item))
                    {
                        if (iv.IsReadOnly) { Say(Name(iv) + " is read-only"); break; }
                        iv.Focus();
                        iv.Text = rest.Length > iv.MaxLength ? rest.Substring(0, iv.MaxLength) : rest;
                    }
                    break;
                case "enter":
                    if ((item = Find(rest)) == null) break;
                    if (!(item.Element is Entry en)) Say(Name(item.Element) + " is not an entry");
                    else if (Usable(item)) en.SendCompleted();
                    break;
                case "pick":
                    if ((item = Find(Split(ref rest))) == null) break;
                    if (!(item.Element is Picker pk)) { Say(Name(item.Element) + " is not a picker"); break; }
                    var list = (pk.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Select(x => x?.ToString()).ToList();
                    int i = Choice(list, rest);
                    if (i < 0) Say("pick one of: " + string.Join(", ", list.Select((x, k) => (k + 1) + " " + Quote(x))));
                    else if (Usable(item)) pk.SelectedIndex = i;
                    break;
                case "back":
                    if (top is BasePopup popup)
                    {
                        if (popup.IsLightDismissEnabled) popup.LightDismiss();
                        else Say("the popup cannot be dismissed");
                    }
                    else if (!(Application.Current?.MainPage?.SendBackButtonPressed() ?? false))
                        Say("back not handled: the app would close");
                    break;
                case "scan":
                    if (BluetoothAdapter.DefaultAdapter.BondedDevices.Count(d => d.Scan(rest)) == 0) Say("no barcode reader is connected");
                    break;
                case "nfc":
                    if (!CrossNFC.PresentTag(rest)) Say("nobody listens for NFC tags");
                    break;
                default:
                    output.WriteLine(Help);
                    break;
            }
        }

        void Tap(Element e)
        {
            switch (e)
            {
                case Button b:
                    b.SendPressed();
                    b.SendReleased();
                    b.SendClicked();
                    return;
                case CheckBox cb: cb.IsChecked = !cb.IsChecked; return;
                case Switch sw: sw.IsToggled = !sw.IsToggled; return;
                case InputView iv: iv.Focus(); return;
            }
            // a tap goes to the nearest element (this one or one around it) with tap gestures
            for (var x = e; x != null && !(x is Page) && !(x is BasePopup); x = x.Parent)
                if (Tappable(x))
                {
                    foreach (var g in ((View)x).GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped((View)x);
                    return;
                }
            Say("nothing happens on a tap on " + Name(e));
        }
    }
}
