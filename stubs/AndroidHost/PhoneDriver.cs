// The phone stand-in (stubs/AndroidHost): the user's hands on the phone. Starts the app's own
// MainActivity as Android does, runs the phone's commands (README.md) against the page on top,
// always on the UI thread, and returns the screen once the UI thread has settled. Used by
// Program.cs and, through a ProjectReference, by the tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIns
{
    public class PhoneDriver
    {
        public LanvaTix.Droid.MainActivity Activity { get; private set; }
        /// <summary>How long the UI thread must be idle before the screen is read, and the most to wait.</summary>
        public TimeSpan Quiet = TimeSpan.FromMilliseconds(300), MaxSettle = TimeSpan.FromSeconds(15);
        /// <summary>Exceptions that escaped UI work since Start (they are printed as well).</summary>
        public readonly List<Exception> Errors = new List<Exception>();
        static PhoneDriver current;
        static Action<Exception> crash;
        readonly HashSet<object> cameras = new HashSet<object>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// On Linux Environment.GetFolderPath(LocalApplicationData) is "" while the folder does not
        /// exist, and the app keeps its database and settings there; the same holds for MyDocuments
        /// ($HOME/Documents), where SQLLiteDatabase keeps Inventory.db3 (else it lands in the
        /// current folder).
        /// </summary>
        public static void EnsureDataFolder()
        {
            string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string dir = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(home, ".local", "share");
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
        }

        /// <summary>Launches the app's own MainActivity (OnCreate, OnResume) on the UI thread and waits until it settles.</summary>
        public void Start()
        {
            EnsureDataFolder();
            current = this;
            if (crash == null)
            {
                crash = UiThread.Crash;
                UiThread.Crash = ex => { var d = current; if (d != null) lock (d.Errors) d.Errors.Add(ex); crash(ex); };
            }
            UiThread.Main.Invoke(() =>
            {
                Activity = new LanvaTix.Droid.MainActivity();
                Phone.Launch(Activity);
            });
            Settle();
        }

        /// <summary>Ends the activity (OnDestroy).</summary>
        public void Quit()
        {
            if (Activity != null) Ui(() => Phone.Close(Activity));
            Activity = null;
        }

        /// <summary>The screen as text (see ScreenReader).</summary>
        public string Screen() => Ui(() => ScreenReader.Render(FormsPhone.TopPage, FormsPhone.Dialog));

        /// <summary>Polls the screen until it contains the text (case-insensitive).</summary>
        public bool WaitFor(string text, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            do
            {
                if (Screen().Contains(text, StringComparison.OrdinalIgnoreCase)) return true;
                Thread.Sleep(100);
            } while (DateTime.UtcNow < end);
            return false;
        }

        /// <summary>
        /// Runs one command and returns the screen after it settles; a command that cannot be done
        /// puts a line "?? why" above the screen.
        /// </summary>
        public string Run(string commandLine)
        {
            string line = commandLine.Trim();
            int sp = line.IndexOf(' ');
            string verb = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            string note;
            try { note = Do(verb, rest); }
            catch (Exception ex) { note = "error: " + (ex.InnerException ?? ex).Message; }
            if (verb == "quit") return note == null ? "" : "?? " + note + "\n";
            if (verb != "wait") Settle();
            string screen = Screen();
            return note == null ? screen : "?? " + note + "\n" + screen;
        }

        string Do(string verb, string rest)
        {
            switch (verb)
            {
                case "show": return null;
                case "tap": return NoDialog() ?? Tap(rest);
                case "type": return NoDialog() ?? Type(rest);
                case "pick": return NoDialog() ?? Pick(rest);
                case "toggle": return NoDialog() ?? Toggle(rest);
                case "scan":
                    {
                        var m = Regex.Match(rest, @"^(.*?)\s+(LABEL-TYPE-\S+)$", RegexOptions.IgnoreCase);
                        // A scan whose text does not end in a LABEL-TYPE- word is sent as
                        // LABEL-TYPE-CODE128, whatever the data is, whereas a real scanner reports
                        // the symbology it actually decoded.
                        string data = m.Success ? m.Groups[1].Value : rest, type = m.Success ? m.Groups[2].Value : "LABEL-TYPE-CODE128";
                        Ui(() => Phone.Scan(data, type));
                        return null;
                    }
                case "answer": return Answer(rest);
                case "photo":
                    Phone.Photo = rest.Length == 0 || rest.Equals("none", StringComparison.OrdinalIgnoreCase) ? null : Path.GetFullPath(rest);
                    return Phone.Photo == null || File.Exists(Phone.Photo) ? null : $"no file {Phone.Photo} (the shot will fail)";
                case "wifi":
                    rest = rest.ToLowerInvariant();
                    if (rest != "on" && rest != "off") return "wifi on|off";
                    Ui(() => Phone.Wifi = rest == "on");
                    return null;
                case "shake": Ui(Phone.Shake); return null;
                case "back": Ui(() => Activity.OnBackPressed()); return null;
                case "wait":
                    if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double s)) return "wait SECONDS";
                    Thread.Sleep(TimeSpan.FromSeconds(s));
                    return null;
                case "quit": Quit(); return null;
                default: return $"unknown command \"{verb}\" (show, tap, type, pick, toggle, scan, answer, photo, wifi, shake, back, wait, quit)";
            }
        }

        // ---- finding things on the screen ----

        List<Shown> Read() => ScreenReader.Read(FormsPhone.TopPage);

        string NoDialog() => Ui(() => FormsPhone.Dialog == null ? null : "a dialog is open, answer it first: " + ScreenReader.DialogLine(FormsPhone.Dialog));

        static string Norm(string s) => (s ?? "").Trim().TrimEnd(':').Trim();

        /// <summary>How well a name matches: 0 exact, 1 starts with, 2 contains (list rows only), else -1.</summary>
        static int Match(Shown s, string text)
        {
            int best = -1;
            text = Norm(text);
            foreach (string n in s.Names.Select(Norm).Where(n => n.Length > 0))
            {
                int m = n.Equals(text, StringComparison.OrdinalIgnoreCase) ? 0
                    : n.StartsWith(text, StringComparison.OrdinalIgnoreCase) ? 1
                    : s.Kind == "row" && n.Contains(text, StringComparison.OrdinalIgnoreCase) ? 2 : -1;
                if (m >= 0 && (best < 0 || m < best)) best = m;
            }
            return best;
        }

        /// <summary>The best match: exact before starts-with before contains, then by kind order, then screen order.</summary>
        static Shown Find(IEnumerable<Shown> shown, string text, params string[] kinds)
        {
            var hits = shown.Select((s, i) => (s, i, m: Array.IndexOf(kinds, s.Kind) < 0 ? -1 : Match(s, text))).Where(h => h.m >= 0).ToList();
            return hits.OrderBy(h => h.m).ThenBy(h => Array.IndexOf(kinds, h.s.Kind)).ThenBy(h => h.i).Select(h => h.s).FirstOrDefault();
        }

        /// <summary>
        /// Splits "FIELD TEXT" where FIELD may have spaces: "quoted field" first, else the longest
        /// run of leading words naming a control (exact names before starts-with).
        /// </summary>
        static (Shown field, string text) FindField(List<Shown> shown, string rest, params string[] kinds)
        {
            var q = Regex.Match(rest, "^\"([^\"]*)\"\\s*(.*)$");
            if (q.Success) return (Find(shown, q.Groups[1].Value, kinds), q.Groups[2].Value);
            var words = Regex.Matches(rest, @"\S+").Cast<System.Text.RegularExpressions.Match>().ToList();
            for (int level = 0; level < 2; level++)
                for (int k = words.Count; k >= 1; k--)
                {
                    string name = rest.Substring(0, words[k - 1].Index + words[k - 1].Length);
                    var hit = shown.Select((s, i) => (s, i)).Where(h => kinds.Contains(h.s.Kind) && Match(h.s, name) == level).Select(h => h.s).FirstOrDefault();
                    if (hit != null) return (hit, k < words.Count ? rest.Substring(words[k].Index) : "");
                }
            return (null, null);
        }

        static string Names(List<Shown> shown, params string[] kinds) =>
            string.Join(", ", shown.Where(s => kinds.Contains(s.Kind) && s.Names.Count > 0).Select(s => "\"" + s.Names[0] + "\"").Distinct());

        // ---- commands ----

        string Tap(string text)
        {
            return Ui(() =>
            {
                var shown = Read();
                var tappable = shown.Where(x => x.TapTarget != null || (x.Kind != "label" && x.Kind != "image"));
                var s = Find(tappable, text, "button", "toolbar", "tab", "label", "image", "row");
                if (s == null) return $"nothing to tap called \"{text}\" (buttons: {Names(shown, "button", "toolbar", "tab")})";
                switch (s.Element)
                {
                    case Button b:
                        if (!ScreenReader.Enabled(b)) return $"button \"{b.Text}\" is disabled";
                        ((IButtonController)b).SendClicked();
                        return null;
                    case ImageButton ib:
                        if (!ScreenReader.Enabled(ib)) return $"image button \"{s.Names.FirstOrDefault()}\" is disabled";
                        ((IButtonController)ib).SendClicked();
                        return null;
                    case ToolbarItem t:
                        if (!t.IsEnabled) return $"toolbar item \"{t.Text}\" is disabled";
                        ((IMenuItemController)t).Activate();
                        return null;
                    case Page tab when s.Kind == "tab":
                        var tabs = (TabbedPage)tab.Parent;
                        var old = tabs.CurrentPage;
                        if (old == tab) return null;
                        tabs.CurrentPage = tab;
                        old?.SendDisappearing();
                        tab.SendAppearing();
                        return null;
                    case ListView lv:
                        if (!ScreenReader.Enabled(lv)) return "the list is disabled";
                        if (s.Group >= 0) lv.NotifyRowTapped(s.Group, s.Index, s.Cell);
                        else lv.NotifyRowTapped(s.Index, s.Cell);
                        return null;
                    case SelectableItemsView cv:
                        if (!ScreenReader.Enabled(cv)) return "the list is disabled";
                        if (cv.SelectionMode == SelectionMode.None) return "the list's rows cannot be selected";
                        if (cv.SelectionMode == SelectionMode.Single) cv.SelectedItem = s.Item;
                        else if (cv.SelectedItems.Contains(s.Item)) cv.SelectedItems.Remove(s.Item);
                        else cv.SelectedItems.Add(s.Item);
                        return null;
                    default:
                        if (!ScreenReader.Enabled(s.TapTarget)) return $"\"{text}\" is disabled";
                        // Every TapGestureRecognizer on the target fires once, whatever its
                        // NumberOfTapsRequired, so a handler that needs a double tap runs on a
                        // single tap here, which a real touch screen would not do.
                        foreach (var r in s.TapTarget.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) r.SendTapped(s.TapTarget);
                        return null;
                }
            });
        }

        string Type(string rest)
        {
            Shown s = null; string text = null;
            string why = Ui(() =>
            {
                var shown = Read();
                (s, text) = FindField(shown, rest, "entry", "value");
                if (s == null) return $"no field for \"{rest}\" (fields: {Names(shown, "entry", "value")})";
                if (!ScreenReader.Enabled(s.Element) || s.Element is InputView { IsReadOnly: true }) return $"field \"{s.Names[0]}\" is disabled";
                return null;
            });
            if (why != null) return why;
            var view = (VisualElement)s.Element;
            if (view is Stepper || view is Slider)
            {
                if (!double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double v)) return $"\"{text}\" is not a number";
                Ui(() => { if (view is Stepper st) st.Value = v; else ((Slider)view).Value = v; });
                return null;
            }
            // As the keyboard does: focus (the page's Focused handlers run first), the text, Enter, focus leaves.
            Focus(view, true);
            // The given text replaces the field's whole text in one assignment, so TextChanged
            // fires once with the final value, whereas typing on a real keyboard inserts at the
            // cursor and changes the text in steps.
            Ui(() => ((InputView)view).Text = text);
            Drain();
            Ui(() =>
            {
                if (view is Entry entry) ((IEntryController)entry).SendCompleted();
                else if (view is Editor editor) ((IEditorController)editor).SendCompleted();
                else if (view is SearchBar bar) ((ISearchBarController)bar).OnSearchButtonPressed();
            });
            Drain();
            Focus(view, false);
            return null;
        }

        string Pick(string rest)
        {
            Picker picker = null; string item = null; int index = -1;
            string why = Ui(() =>
            {
                var shown = Read();
                var (s, text) = FindField(shown, rest, "picker");
                if (s == null) return $"no picker for \"{rest}\" (pickers: {Names(shown, "picker")})";
                picker = (Picker)s.Element;
                item = Norm(text);
                if (!ScreenReader.Enabled(picker)) return $"picker \"{s.Names[0]}\" is disabled";
                var items = picker.Items.ToList();
                index = items.FindIndex(x => Norm(x).Equals(item, StringComparison.OrdinalIgnoreCase));
                if (index < 0) index = items.FindIndex(x => Norm(x).StartsWith(item, StringComparison.OrdinalIgnoreCase));
                return index < 0 ? $"picker \"{s.Names[0]}\" has no item \"{item}\" (items: {string.Join(", ", items)})" : null;
            });
            if (why != null) return why;
            // As the platform's picker dialog: focused while open, the choice, then unfocused.
            Focus(picker, true);
            Ui(() => picker.SelectedIndex = index);
            Drain();
            Focus(picker, false);
            return null;
        }

        string Toggle(string rest)
        {
            return Ui(() =>
            {
                var shown = Read();
                var s = Find(shown, rest, "toggle");
                if (s == null) return $"no switch called \"{rest}\" (switches: {Names(shown, "toggle")})";
                if (!ScreenReader.Enabled(s.Element)) return $"switch \"{s.Names[0]}\" is disabled";
                if (s.Element is Switch sw) sw.IsToggled = !sw.IsToggled;
                else ((CheckBox)s.Element).IsChecked = !((CheckBox)s.Element).IsChecked;
                return null;
            });
        }

        string Answer(string text)
        {
            return Ui(() =>
            {
                object dialog = FormsPhone.Dialog;
                bool Is(string a) => a != null && Norm(a).Equals(Norm(text), StringComparison.OrdinalIgnoreCase);
                switch (dialog)
                {
                    case AlertArguments a:
                        FormsPhone.CloseDialog(a);
                        // Any answer other than the accept text, even one that names no button,
                        // closes the alert as cancelled (false), whereas on a real phone only the
                        // alert's own buttons can be pressed.
                        a.SetResult(Is(a.Accept));
                        return null;
                    case ActionSheetArguments sheet:
                        var buttons = ScreenReader.SheetButtons(sheet).ToList();
                        // An exact button match comes first, then the first button that starts
                        // with the answer (never for an empty answer). When neither matches, the
                        // typed text itself becomes the result, which a real action sheet, limited
                        // to its buttons, cannot return.
                        string choice = buttons.FirstOrDefault(Is) ?? buttons.FirstOrDefault(b => Norm(b).StartsWith(Norm(text), StringComparison.OrdinalIgnoreCase) && text.Length > 0) ?? text;
                        FormsPhone.CloseDialog(sheet);
                        sheet.SetResult(choice);
                        return null;
                    case PromptArguments p:
                        FormsPhone.CloseDialog(p);
                        // The answer serves as both the entry and the button: unless it names the
                        // cancel button, it is returned as the prompt's text. So answering with
                        // the accept label returns that label, where a real prompt would return
                        // what was typed in its field.
                        p.SetResult(Is(p.Cancel) ? null : text);
                        return null;
                    default:
                        return "no dialog is open";
                }
            });
        }

        // ---- the UI thread ----

        static void Focus(VisualElement view, bool focused)
        {
            Ui(() => ((IElementController)view).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused));
            Drain();
        }

        static void Ui(Action action) => UiThread.Main.Invoke(action);

        static T Ui<T>(Func<T> f)
        {
            T result = default;
            UiThread.Main.Invoke(() => result = f());
            return result;
        }

        /// <summary>Lets the work already queued on the UI thread run (at most 2 s).</summary>
        static void Drain()
        {
            var end = DateTime.UtcNow.AddSeconds(2);
            while (UiThread.Main.Busy && DateTime.UtcNow < end) Thread.Sleep(10);
        }

        /// <summary>
        /// Waits until the UI thread has been idle for Quiet (at most MaxSettle), then tells cameras
        /// that have just come on screen that they are ready, as a real camera does.
        /// </summary>
        public void Settle()
        {
            for (int round = 0; round < 3; round++)
            {
                var end = DateTime.UtcNow + MaxSettle;
                Thread.Sleep(20);
                while (DateTime.UtcNow < end && (UiThread.Main.Busy || DateTime.UtcNow - UiThread.Main.LastWork < Quiet))
                    Thread.Sleep(25);
                bool raised = Ui(() =>
                {
                    var fresh = Read().Select(s => s.Element).OfType<Xamarin.CommunityToolkit.UI.Views.CameraView>().Where(cameras.Add).ToList();
                    foreach (var c in fresh) c.RaiseAvailable(true);
                    return fresh.Count > 0;
                });
                if (!raised) return;
            }
        }
    }
}
