// The phone's screen and touch: prints the page in front as an indented tree and finds what a touch names
// (an x:Name or the text shown) to tap, type into, toggle or pick from.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Headless;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Device
{
    public sealed partial class Phone
    {
        /// <summary>One thing shown: an element, or a list row (its cell), with where it sits.</summary>
        sealed class Shown
        {
            public Element Element;
            public ListView List;
            public int Row = -1;
            public Cell Cell;
        }

        /// <summary>The screen as text: the page in front with its title, toolbar, tabs and views.</summary>
        public string Screen() => main.Look(() =>
        {
            var text = new StringBuilder();
            var app = HeadlessPlatform.App;
            if (app == null)
                return $"(no app in front: {AndroidSystem.TopActivity?.GetType().Name ?? "home screen"})\n";
            if (dialogs.Loading != null)
                text.AppendLine($"[loading] {dialogs.Loading}");
            var (page, chain) = Front(app);
            var modal = HeadlessPlatform.ModalStack(app).Count > 0 ? " (modal)" : "";
            text.AppendLine($"== {page.Title ?? page.GetType().Name} =={modal}");
            var toolbar = chain.SelectMany(p => p.ToolbarItems).Select(t => $"[{t.Text}]").ToList();
            if (toolbar.Count > 0)
                text.AppendLine("toolbar: " + string.Join(" ", toolbar));
            foreach (var tabbed in chain.OfType<TabbedPage>())
                text.AppendLine("tabs: " + string.Join(" | ", tabbed.Children.Select((tab, i) =>
                {
                    var badge = (Platform.GetRenderer(tabbed)?.View as BottomNavigationView)?.GetBadge(i);
                    var title = tab.Title + (badge == null ? "" : $" ({badge.Number})");
                    return tab == tabbed.CurrentPage ? $"*{title}*" : title;
                })));
            if (page is ContentPage content && content.Content != null)
                Print(content.Content, 1, text);
            return text.ToString();
        });

        /// <summary>The page in front and the pages it sits in: a flyout shows its detail, or its flyout when the menu is open.</summary>
        static (Page, List<Page>) Front(Application app)
        {
            var chain = new List<Page>();
            var page = HeadlessPlatform.Root(app);
            while (true)
            {
                chain.Add(page);
                if (page is FlyoutPage flyout)
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                else
                    return (page, chain);
            }
        }

        static void Print(Element element, int depth, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var line = Describe(element);
            if (line == null && Tappable(element))
                line = "[tap]" + Name(element);
            if (line != null)
            {
                text.Append(' ', 2 * depth).AppendLine(line + (Tappable(element) && !line.StartsWith("[tap]") ? " (tap)" : ""));
                depth++;
            }
            if (element is CarouselView carousel)
            {
                if (InView(carousel) is View item)
                    Print(item, depth, text);
                return;
            }
            if (element is ListView list)
            {
                var rows = HeadlessPlatform.Rows(list);
                for (var i = 0; i < rows.Count; i++)
                {
                    text.Append(' ', 2 * depth).AppendLine($"- row {i + 1}" + (rows[i] is TextCell cell ? $": {cell.Text}{(cell.Detail == null ? "" : " | " + cell.Detail)}" : ""));
                    if (rows[i] is ViewCell viewCell && viewCell.View != null)
                        Print(viewCell.View, depth + 1, text);
                }
                return;
            }
            if (element is TableView table)
            {
                foreach (var toggle in table.Root.SelectMany(section => section).OfType<SwitchCell>())
                    text.Append(' ', 2 * depth).AppendLine($"SwitchCell{Name(toggle)} \"{toggle.Text}\": {(toggle.On ? "on" : "off")}" + (toggle.IsEnabled ? "" : " (disabled)"));
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Print(child, depth, text);
        }

        static string Name(Element element) => string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;

        /// <summary>A button, a list row, or a view with a tap gesture or inside one.</summary>
        static bool AnswersTap(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is IButtonController || element is ListView || element is Cell || Tappable(element))
                    return true;
            return false;
        }

        static bool Tappable(Element element) => element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Describe(Element element)
        {
            var name = Name(element);
            switch (element)
            {
                case Label label:
                    return $"Label{name} \"{label.Text ?? label.FormattedText?.ToString()}\"";
                case Entry entry:
                    return $"Entry{name}: " + Typed(entry.Text, entry.Placeholder, entry.IsPassword);
                case Editor editor:
                    return $"Editor{name}: " + Typed(editor.Text, editor.Placeholder, false);
                case SearchBar search:
                    return $"SearchBar{name}: " + Typed(search.Text, search.Placeholder, false);
                case Button button:
                    return $"[Button{name} \"{button.Text}\"]" + (button.IsEnabled ? "" : " (disabled)");
                case ImageButton imageButton:
                    return $"[ImageButton{name} {Source(imageButton.Source)}]";
                case Switch toggle:
                    return $"Switch{name}: {(toggle.IsToggled ? "on" : "off")}";
                case CheckBox check:
                    return $"CheckBox{name}: {(check.IsChecked ? "on" : "off")}";
                case Picker picker:
                    return $"Picker{name}: " + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? $"\"{picker.Items[picker.SelectedIndex]}\"" : $"({picker.Title})");
                case Image image:
                    return $"Image{name} {Source(image.Source)}";
                case ActivityIndicator busy:
                    return busy.IsRunning ? $"(busy{name})" : null;
                case WebView web:
                    return $"WebView{name} \"{(web.Source is HtmlWebViewSource html ? Regex.Replace(html.Html ?? "", "<[^>]*>", " ").Trim() : (web.Source as UrlWebViewSource)?.Url)}\"";
                case ListView list:
                    return $"ListView{name}";
                case Xamarin.Forms.Maps.Map map:
                    return $"Map{name} " + FormattableString.Invariant($"centre {map.VisibleRegion?.Center.Latitude}, {map.VisibleRegion?.Center.Longitude} radius {map.VisibleRegion?.Radius.Meters} m; pins: ")
                        + string.Join("; ", map.Pins.Select(pin => FormattableString.Invariant($"{pin.Label} ({pin.Position.Latitude}, {pin.Position.Longitude})")));
                case CarouselView carousel:
                    return $"CarouselView{name} {carousel.Position + 1}/{carousel.ItemsSource?.Cast<object>().Count() ?? 0}";
                case Stepper stepper:
                    return $"Stepper{name}: {stepper.Value}";
                default:
                    return null;
            }
        }

        static string Typed(string text, string placeholder, bool password) =>
            string.IsNullOrEmpty(text) ? $"({placeholder})" : password ? new string('*', text.Length) : $"\"{text}\"";

        static string Source(ImageSource source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source == null ? "(none)" :
            (source is StreamImageSource stream ? Resource(stream.Stream) : null) ?? "(" + source.GetType().Name + ")";

        /// <summary>The resource name an embedded image (ImageSource.FromResource) reads, found in the closures of its stream.</summary>
        static string Resource(Delegate call) =>
            call?.Target?.GetType().GetFields().Select(f => f.GetValue(call.Target)).Select(v => v as string ?? Resource(v as Delegate)).FirstOrDefault(s => s != null);

        /// <summary>The carousel's item in view, drawn from its template as the platform draws it.</summary>
        static View InView(CarouselView carousel)
        {
            var item = carousel.ItemsSource?.Cast<object>().ElementAtOrDefault(carousel.Position);
            if (item == null || carousel.ItemTemplate == null)
                return null;
            var view = (View)Xamarin.Forms.Internals.DataTemplateExtensions.SelectDataTemplate(carousel.ItemTemplate, item, carousel).CreateContent();
            view.BindingContext = item;
            return view;
        }

        /// <summary>Everything shown on the page in front, in screen order, with list rows.</summary>
        static List<Shown> Everything(Page page)
        {
            var all = new List<Shown>();
            void Walk(Element element, Shown row)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return;
                all.Add(new Shown { Element = element, List = row?.List, Row = row?.Row ?? -1, Cell = row?.Cell });
                if (element is CarouselView carousel)
                {
                    if (InView(carousel) is View item)
                        Walk(item, row);
                    return;
                }
                if (element is ListView list)
                {
                    var rows = HeadlessPlatform.Rows(list);
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var at = new Shown { Element = rows[i], List = list, Row = i, Cell = rows[i] };
                        all.Add(at);
                        if (rows[i] is ViewCell viewCell && viewCell.View != null)
                            Walk(viewCell.View, at);
                    }
                    return;
                }
                if (element is TableView table)
                {
                    all.AddRange(table.Root.SelectMany(section => section).Select(cell => new Shown { Element = cell }));
                    return;
                }
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child, row);
            }
            if (page is ContentPage content && content.Content != null)
                Walk(content.Content, null);
            return all;
        }

        static string TextOf(Element element) => element switch
        {
            Label label => label.Text ?? label.FormattedText?.ToString(),
            Button button => button.Text,
            Image image => Source(image.Source),
            TextCell cell => cell.Text,
            _ => null,
        };

        static Shown Find(Page page, string nameOrText, Func<Element, bool> kind = null, Func<Element, string> alsoBy = null)
        {
            var all = Everything(page).Where(s => kind == null || kind(s.Element)).ToList();
            // "NAME#N" is the Nth (from 1) of several shown alike.
            if (Regex.Match(nameOrText, @"^(.+)#(\d+)$") is { Success: true } nth)
                return all.Where(s => s.Element.StyleId == nth.Groups[1].Value || (TextOf(s.Element) ?? alsoBy?.Invoke(s.Element)) == nth.Groups[1].Value).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1);
            return all.FirstOrDefault(s => s.Element.StyleId == nameOrText)
                ?? all.FirstOrDefault(s => (TextOf(s.Element) ?? alsoBy?.Invoke(s.Element)) == nameOrText)
                ?? all.FirstOrDefault(s => string.Equals(TextOf(s.Element) ?? alsoBy?.Invoke(s.Element), nameOrText, StringComparison.OrdinalIgnoreCase));
        }

        T OnScreen<T>(Func<Application, Page, List<Page>, T> touch)
        {
            WaitIdle();
            var result = main.Invoke(() =>
            {
                var app = HeadlessPlatform.App ?? throw new InvalidOperationException("no app in front");
                var (page, chain) = Front(app);
                return touch(app, page, chain);
            });
            WaitIdle();
            return result;
        }

        static InvalidOperationException NotShown(string what) => new InvalidOperationException($"nothing shown as \"{what}\"");

        /// <summary>
        /// Taps a toolbar item, a tab, a button, a view with a tap gesture or a list row, by x:Name or text (an image by
        /// its source; "NAME#N" for the Nth of several alike).
        /// </summary>
        public void Tap(string nameOrText) => OnScreen((app, page, chain) =>
        {
            var item = chain.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == nameOrText || t.StyleId == nameOrText);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return 0;
            }
            foreach (var tabbed in chain.OfType<TabbedPage>())
            {
                var tab = tabbed.Children.FirstOrDefault(t => t.Title == nameOrText);
                if (tab != null)
                {
                    tabbed.CurrentPage = tab;
                    return 0;
                }
            }
            // Of several shown alike, the first that answers a tap.
            var shown = Find(page, nameOrText, AnswersTap) ?? Find(page, nameOrText) ?? throw NotShown(nameOrText);
            if (shown.Element is IButtonController button && shown.Element is VisualElement control)
            {
                // On a real phone a tap on a disabled button does nothing, but here it throws; the
                // command loop catches the exception and prints its message that the control is
                // disabled.
                if (!control.IsEnabled)
                    throw new InvalidOperationException($"\"{nameOrText}\" is disabled");
                button.SendClicked();
                return 0;
            }
            for (var element = shown.Element; element != null && element != page; element = element.Parent)
                if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return 0;
                }
            if (shown.List == null)
                throw new InvalidOperationException($"\"{nameOrText}\" does not answer a tap");
            shown.List.NotifyRowTapped(shown.Row, shown.Cell);
            return 0;
        });

        /// <summary>
        /// Types the text into an Entry, Editor or SearchBar named by x:Name or placeholder (one with neither by its
        /// kind), or sets a Stepper to the number.
        /// </summary>
        public void Type(string name, string text) => OnScreen((app, page, chain) =>
        {
            var shown = Find(page, name, e => e is InputView || e is SearchBar || e is Stepper, e => (e as Entry)?.Placeholder ?? (e as Editor)?.Placeholder ?? (e as SearchBar)?.Placeholder ?? e.GetType().Name) ?? throw NotShown(name);
            if (shown.Element is SearchBar search)
                search.Text = text;
            else if (shown.Element is Stepper stepper)
                stepper.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            else
                ((InputView)shown.Element).Text = text;
            return 0;
        });

        /// <summary>Flips a Switch, SwitchCell or CheckBox named by x:Name, or by the label beside it.</summary>
        public void Toggle(string name) => OnScreen((app, page, chain) =>
        {
            var shown = Find(page, name, e => e is Switch || e is SwitchCell || e is CheckBox, e => (e.Parent as Layout<View>)?.Children.OfType<Label>().FirstOrDefault()?.Text) ?? throw NotShown(name);
            if (shown.Element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (shown.Element is SwitchCell cell)
                cell.On = cell.IsEnabled ? !cell.On : throw new InvalidOperationException($"\"{name}\" is disabled");
            else
                ((CheckBox)shown.Element).IsChecked = !((CheckBox)shown.Element).IsChecked;
            return 0;
        });

        /// <summary>Picks the item in a Picker named by x:Name or title.</summary>
        public void Pick(string name, string item) => OnScreen((app, page, chain) =>
        {
            var picker = (Picker)(Find(page, name, e => e is Picker, e => ((Picker)e).Title) ?? throw NotShown(name)).Element;
            var index = picker.Items.IndexOf(item);
            picker.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException($"no item \"{item}\" in {name}: {string.Join(", ", picker.Items)}");
            return 0;
        });

        /// <summary>The back button.</summary>
        public void Back()
        {
            main.Invoke(() => { AndroidSystem.TopActivity?.OnBackPressed(); return 0; });
            WaitIdle();
        }

        /// <summary>Opens or closes the flyout (master) menu of the page in front.</summary>
        public void Menu() => OnScreen((app, page, chain) =>
        {
            var flyout = chain.OfType<FlyoutPage>().LastOrDefault() ?? throw new InvalidOperationException("no menu on this screen");
            flyout.IsPresented = !flyout.IsPresented;
            return 0;
        });
    }
}
