// The phone stand-in (stubs/AndroidHost): what the phone's screen shows, read off the Xamarin.Forms
// visual tree of the page on top (controls may be built in code, so only the tree is used), one
// element a line, and the controls the commands can find by name. Runs on the UI thread only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIns
{
    /// <summary>One visible thing on the screen.</summary>
    public sealed class Shown
    {
        /// <summary>label, entry, button, toolbar, image, toggle, picker, value, row, tab, camera, text.</summary>
        public string Kind;
        public Element Element;
        public string Line;
        /// <summary>What the commands match it by (x:Name, text, placeholder, title, label before it).</summary>
        public List<string> Names = new List<string>();
        /// <summary>For labels and images: the element holding the TapGestureRecognizer a tap reaches.</summary>
        public View TapTarget;
        /// <summary>The label beside a control that gives its shown name (its own line is then left out).</summary>
        public Label NameLabel;
        // List rows: the list, the item, its position and, for ListView, its cell.
        public object Item;
        public int Index, Group = -1;
        public Cell Cell;
    }

    public static class ScreenReader
    {
        /// <summary>Rows printed per list; up to MaxFindRows more can still be found by the commands.</summary>
        const int MaxRows = 30, MaxFindRows = 1000;
        static readonly FieldInfo nameScopeValues = typeof(NameScope).GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The visible elements of the page, in order.</summary>
        public static List<Shown> Read(Page page)
        {
            var list = new List<Shown>();
            if (page == null) return list;
            var names = new Dictionary<object, string>();
            AddToolbar(page, list);
            Walk(page, list, names);
            var named = new HashSet<Label>(list.Select(s => s.NameLabel).Where(l => l != null));
            list.RemoveAll(s => s.Kind == "label" && s.Element is Label l && named.Contains(l));
            return list;
        }

        /// <summary>The screen as text: the title line, the elements, then the open dialog.</summary>
        public static string Render(Page page, object dialog)
        {
            var sb = new StringBuilder();
            sb.Append("== ").Append(page == null ? "(no page)" : string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title).Append(" ==\n");
            foreach (var s in Read(page)) if (s.Line != null) sb.Append(s.Line).Append('\n');
            string d = DialogLine(dialog);
            if (d != null) sb.Append(d).Append('\n');
            return sb.ToString();
        }

        public static string DialogLine(object dialog) => dialog switch
        {
            AlertArguments a => $"!! ALERT {a.Title}: {OneLine(a.Message)} [{string.Join("/", new[] { a.Accept, a.Cancel }.Where(x => x != null))}]",
            ActionSheetArguments s => $"!! SHEET {s.Title}: {string.Join(" | ", SheetButtons(s))}",
            PromptArguments p => $"!! PROMPT {p.Title}: {OneLine(p.Message)} [{string.Join("/", new[] { p.Accept, p.Cancel }.Where(x => x != null))}]",
            _ => null
        };

        public static IEnumerable<string> SheetButtons(ActionSheetArguments s) =>
            new[] { s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Cancel }).Where(x => x != null);

        static string OneLine(string text) => text == null ? "" : text.Replace("\r\n", "\n").Trim().Replace("\n", " / ");

        static void AddToolbar(Page page, List<Shown> list)
        {
            var items = new List<ToolbarItem>();
            for (Element e = page; e != null; e = e.Parent)
                if (e is Page p) items.AddRange(p.ToolbarItems.Where(t => !string.IsNullOrEmpty(t.Text)));
            if (items.Count == 0) return;
            list.Add(new Shown { Kind = "text", Line = "Toolbar: " + string.Join(" | ", items.Select(t => t.Text + (t.IsEnabled ? "" : " (disabled)"))) });
            foreach (var t in items) list.Add(new Shown { Kind = "toolbar", Element = t, Names = { t.Text } });
        }

        static void Walk(Element e, List<Shown> list, Dictionary<object, string> names)
        {
            // Only IsVisible is checked, never bounds or scroll position, so content scrolled out
            // of view or clipped inside a ScrollView or layout is listed as if it were on screen.
            if (e == null || (e is VisualElement ve && !ve.IsVisible)) return;
            if (NameScope.GetNameScope(e) is NameScope scope && nameScopeValues?.GetValue(scope) is Dictionary<object, string> values)
                foreach (var kv in values) names.TryAdd(kv.Key, kv.Value);
            if (e is Page page) AddFields(page, names);
            string xname = e.StyleId ?? (names.TryGetValue(e, out var n) ? n : null);
            var s = new Shown { Element = e };
            if (xname != null) s.Names.Add(xname);
            switch (e)
            {
                case NavigationPage nav:
                    Walk(nav.CurrentPage, list, names);
                    return;
                case TabbedPage tabs:
                    list.Add(new Shown { Kind = "text", Line = "Tabs: " + string.Join(" | ", tabs.Children.Select(c => c.Title + (c == tabs.CurrentPage ? "*" : ""))) });
                    foreach (var c in tabs.Children) list.Add(new Shown { Kind = "tab", Element = c, Names = { c.Title ?? "" } });
                    Walk(tabs.CurrentPage, list, names);
                    return;
                case Label label:
                    string text = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
                    if (string.IsNullOrWhiteSpace(text)) return;
                    s.Kind = "label"; s.Line = OneLine(text); s.Names.Add(s.Line); s.TapTarget = TapTarget(label);
                    break;
                case Entry or Editor or SearchBar:
                    var input = (InputView)e;
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    if (!string.IsNullOrEmpty(placeholder)) s.Names.Add(placeholder);
                    AddLabel(s, false, false);
                    string value = input.Text ?? "";
                    if (input is Entry { IsPassword: true }) value = new string('*', value.Length);
                    s.Kind = "entry"; s.Line = $"[{ShownName(s, "entry")}: {OneLine(value)}]";
                    break;
                case Button button:
                    s.Kind = "button"; s.Names.Insert(0, button.Text ?? "");
                    s.Line = $"({button.Text}){(Enabled(button) ? "" : " (disabled)")}";
                    break;
                case ImageButton ib:
                    string ibFile = (ib.Source as FileImageSource)?.File;
                    if (ibFile != null) s.Names.Add(ibFile);
                    s.Kind = "button"; s.Line = $"(image {s.Names.FirstOrDefault() ?? "button"}){(Enabled(ib) ? "" : " (disabled)")}";
                    break;
                case Image image:
                    string file = (image.Source as FileImageSource)?.File;
                    if (file != null) s.Names.Add(file);
                    s.Kind = "image"; s.TapTarget = TapTarget(image);
                    s.Line = s.TapTarget != null && s.Names.Count > 0 ? $"[image {s.Names[0]}]" : "[image]";
                    if (s.TapTarget != null) s.Names.Add("image");
                    break;
                case Switch or CheckBox:
                    bool on = e is Switch sw ? sw.IsToggled : ((CheckBox)e).IsChecked;
                    AddLabel(s, true, true);
                    s.Kind = "toggle"; s.Line = $"<{(on ? "x" : " ")}> {ShownName(s, "switch")}{(Enabled((View)e) ? "" : " (disabled)")}";
                    break;
                case Picker picker:
                    if (!string.IsNullOrEmpty(picker.Title)) s.Names.Add(picker.Title);
                    AddLabel(s, false, false);
                    string sel = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    s.Kind = "picker"; s.Line = $"{{{ShownName(s, "picker")}: {sel}}}";
                    break;
                case DatePicker date:
                    AddLabel(s, false, false);
                    s.Kind = "value"; s.Line = $"{{{ShownName(s, "date")}: {date.Date:d}}}";
                    break;
                case Stepper or Slider:
                    double v = e is Stepper st ? st.Value : ((Slider)e).Value;
                    AddLabel(s, false, false);
                    s.Kind = "value"; s.Line = $"[{ShownName(s, e.GetType().Name)}: {v}]";
                    break;
                case ProgressBar bar:
                    // A bar at zero progress is left out entirely, though the real control still
                    // draws its empty track.
                    if (bar.Progress <= 0) return;
                    s.Kind = "text"; s.Line = $"[progress {bar.Progress * 100:0}%]";
                    break;
                case ActivityIndicator busy:
                    if (!busy.IsRunning) return;
                    s.Kind = "text"; s.Line = "[busy]";
                    break;
                case ListView lv:
                    WalkHeader(lv.Header, list, names);
                    ListRows(lv, list);
                    WalkHeader(lv.Footer, list, names);
                    return;
                case ItemsView iv:
                    WalkHeader((iv as StructuredItemsView)?.Header, list, names);
                    ItemsRows(iv, list);
                    WalkHeader((iv as StructuredItemsView)?.Footer, list, names);
                    return;
                case Xamarin.CommunityToolkit.UI.Views.CameraView:
                    s.Kind = "camera"; s.Line = "[camera]";
                    break;
                default:
                    // Children are read in LogicalChildren order, which is the order they were
                    // added, not where the layout places them, so a Grid's cells may read in a
                    // different order than they appear on a real screen.
                    foreach (var child in ((IElementController)e).LogicalChildren.ToList()) Walk(child, list, names);
                    return;
            }
            list.Add(s);
        }

        static void WalkHeader(object header, List<Shown> list, Dictionary<object, string> names)
        {
            if (header is View v) Walk(v, list, names);
            else if (header is string text && text.Length > 0) list.Add(new Shown { Kind = "label", Line = text, Names = { text } });
        }

        /// <summary>x:Name of controls a page keeps in fields (generated or written by hand).</summary>
        static void AddFields(Page page, Dictionary<object, string> names)
        {
            for (Type t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element el && !f.Name.Contains('<'))
                        names.TryAdd(el, f.Name);
        }

        /// <summary>Enabled, and no ancestor disabled.</summary>
        public static bool Enabled(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsEnabled) return false;
            return true;
        }

        /// <summary>The element itself or the nearest ancestor view with a TapGestureRecognizer.</summary>
        static View TapTarget(View v)
        {
            for (Element e = v; e != null && !(e is Page); e = e.Parent)
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return view;
            return null;
        }

        /// <summary>Adds the label beside the control to its names (first, or after x:Name and placeholder).</summary>
        static void AddLabel(Shown s, bool first, bool after)
        {
            Label l = LabelBeside(s.Element, after);
            if (l == null) return;
            string text = Trim(l.Text);
            if (first || s.Names.Count == 0) s.NameLabel = l;
            if (first) s.Names.Insert(0, text); else s.Names.Add(text);
        }

        /// <summary>The name a control is shown by; when it comes from the label beside it, that label's line is left out.</summary>
        static string ShownName(Shown s, string fallback)
        {
            if (s.Names.Count == 0) return fallback;
            if (s.NameLabel != null && s.Names[0] != Trim(s.NameLabel.Text)) s.NameLabel = null;
            return s.Names[0];
        }

        static string Trim(string text) => (text ?? "").Trim().TrimEnd(':').Trim();

        /// <summary>
        /// The caption label right before the control in its layout (in a Grid: the same row),
        /// or, when `after` is set and there is none, the one right after it.
        /// </summary>
        static Label LabelBeside(Element e, bool after)
        {
            // A control alone in a wrapper (Frame, ContentView) is labelled by what is beside the wrapper.
            while (e.Parent is ContentView && !(e.Parent is Page)) e = e.Parent;
            if (!(e.Parent is IElementController parent)) return null;
            var siblings = parent.LogicalChildren.Where(c => c == e || !(c is VisualElement v) || v.IsVisible).ToList();
            if (e.Parent is Grid)
                siblings = siblings.Where(c => Grid.GetRow(c) == Grid.GetRow(e)).OrderBy(c => Grid.GetColumn(c)).ToList();
            int i = siblings.IndexOf(e);
            // Labels showing bound values are passed over; another control ends the search.
            Label Near(int step)
            {
                for (int k = i + step; k >= 0 && k < siblings.Count; k += step)
                {
                    if (!(siblings[k] is Label l)) return null;
                    if (!string.IsNullOrWhiteSpace(l.Text) && !Bound(l, Label.TextProperty)) return l;
                }
                return null;
            }
            return Near(-1) ?? (after ? Near(1) : null);
        }

        static readonly MethodInfo getContext = typeof(BindableObject).GetMethod("GetContext", BindingFlags.Instance | BindingFlags.NonPublic);

        static bool Bound(BindableObject o, BindableProperty p)
        {
            object context = getContext?.Invoke(o, new object[] { p });
            return context?.GetType().GetField("Binding")?.GetValue(context) != null;
        }

        static void ListRows(ListView lv, List<Shown> list)
        {
            var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            int total = 0;
            void Row(Cell cell, int group, int index)
            {
                if (++total > MaxFindRows) return;
                object item = cell.BindingContext;
                string text = CellText(cell);
                bool selected = item != null && Equals(item, lv.SelectedItem);
                list.Add(new Shown { Kind = "row", Element = lv, Item = item, Cell = cell, Group = group, Index = index, Line = total > MaxRows ? null : (selected ? "* " : "- ") + text, Names = { text, "#" + total } });
            }
            if (lv.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    string header = group.HeaderContent != null ? CellText(group.HeaderContent) : null;
                    if (!string.IsNullOrEmpty(header) && total < MaxRows) list.Add(new Shown { Kind = "text", Line = "# " + header });
                    for (int i = 0; i < group.Count; i++) Row(group[i], g, i);
                }
            }
            else
                for (int i = 0; i < items.Count; i++) Row(items[i], -1, i);
            if (total > MaxRows) list.Add(new Shown { Kind = "text", Line = $"- ... ({total - MaxRows} more)" });
        }

        /// <summary>
        /// A SwitchCell row shows only its text and not whether its switch is on, and an EntryCell
        /// row joins its label and text with a space.
        /// </summary>
        static string CellText(Cell cell) => cell switch
        {
            ViewCell vc => RowText(vc.View),
            TextCell tc => string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(x => !string.IsNullOrEmpty(x))),
            SwitchCell sc => sc.Text,
            EntryCell ec => $"{ec.Label} {ec.Text}",
            _ => cell?.BindingContext?.ToString() ?? ""
        };

        static void ItemsRows(ItemsView iv, List<Shown> list)
        {
            if (iv.ItemsSource == null) return;
            var selectable = iv as SelectableItemsView;
            int index = 0;
            foreach (object item in iv.ItemsSource)
            {
                if (index >= MaxFindRows) { index++; continue; }
                string text = ItemText(iv, item);
                bool selected = selectable != null && (Equals(item, selectable.SelectedItem) || (selectable.SelectedItems?.Contains(item) ?? false));
                list.Add(new Shown { Kind = "row", Element = iv, Item = item, Index = index, Line = index >= MaxRows ? null : (selected ? "* " : "- ") + text, Names = { text, "#" + (index + 1) } });
                index++;
            }
            if (index > MaxRows) list.Add(new Shown { Kind = "text", Line = $"- ... ({index - MaxRows} more)" });
        }

        /// <summary>Realizes the row's template for the item (as the platform would) and reads its labels.</summary>
        static string ItemText(ItemsView iv, object item)
        {
            DataTemplate template = iv.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, iv);
            if (template == null) return item?.ToString() ?? "";
            // A new view is built from the template for every item on every read, up to
            // MaxFindRows, where a real list realizes only the rows in view and recycles them.
            object content = template.CreateContent();
            if (!(content is View view)) return item?.ToString() ?? "";
            view.BindingContext = item;
            string text = RowText(view);
            view.BindingContext = null;
            return text;
        }

        /// <summary>The texts of the visible labels in a row, joined with " | ".</summary>
        static string RowText(View view)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                if (e is Label l)
                {
                    string t = l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
                    if (!string.IsNullOrWhiteSpace(t)) texts.Add(OneLine(t));
                    return;
                }
                foreach (var c in ((IElementController)e).LogicalChildren.ToList()) Collect(c);
            }
            if (view != null) Collect(view);
            if (texts.Count == 0 && view != null && (view is Image || ((IElementController)view).LogicalChildren.OfType<Image>().Any())) return "[image]";
            return string.Join(" | ", texts);
        }
    }
}
