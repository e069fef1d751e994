// Stands in for Xamarin.Forms.Platform.Android's Platform: it shows the current activity's app, keeps the
// modal stack, sends Appearing/Disappearing as the Android renderers do (MainPage replaced, push/pop, modal
// push/pop, tab change, master/detail), attaches the renderers of the pages shown, answers alerts and action
// sheets (accept / first button unless an answer is queued) and handles the back button.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Headless;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class HeadlessPlatform
    {
        static readonly ConditionalWeakTable<Application, ModalNavigation> modals = new ConditionalWeakTable<Application, ModalNavigation>();
        static readonly ConditionalWeakTable<ContentPage, ContentPage> watched = new ConditionalWeakTable<ContentPage, ContentPage>();
        static readonly ConcurrentQueue<string> answers = new ConcurrentQueue<string>();
        static readonly object subscriber = new object();
        static MainThread started;
        static List<Page> shown = new List<Page>();

        internal static void Start(MainThread main)
        {
            if (started == main)
                return;
            started = main;
            shown = new List<Page>();
            while (answers.TryDequeue(out _)) { }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, alert) =>
            {
                var answer = Answer(alert.Accept ?? alert.Cancel, alert.Accept, alert.Cancel);
                AndroidSystem.Print($"[alert] {alert.Title}: {alert.Message} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}] -> {answer}");
                main.Post(() => alert.SetResult(answer != null && answer == alert.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, sheet) =>
            {
                var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).ToList();
                var all = buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).ToArray();
                var answer = Answer(buttons.FirstOrDefault() ?? sheet.Destruction ?? sheet.Cancel, all);
                AndroidSystem.Print($"[action sheet] {sheet.Title} [{string.Join(" / ", all)}] -> {answer}");
                main.Post(() => sheet.SetResult(answer));
            });
            main.Idle += Frame;
        }

        static string Answer(string byDefault, params string[] buttons)
        {
            if (!answers.TryDequeue(out var answer))
                return byDefault;
            if (!buttons.Contains(answer))
                AndroidSystem.Print($"[dialog] no button \"{answer}\" among [{string.Join(" / ", buttons)}]");
            return answer;
        }

        /// <summary>Queues the button the next alert or action sheet is answered with.</summary>
        public static void AnswerNext(string button) => answers.Enqueue(button);

        internal static void Show(Application app)
        {
            if (modals.TryGetValue(app, out _))
                return;
            var modal = new ModalNavigation();
            modals.Add(app, modal);
            app.NavigationProxy.Inner = modal;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    modal.Stack.Clear();
            };
        }

        /// <summary>The app of the activity in front, when that activity is a resumed Forms activity.</summary>
        public static Application App => AndroidSystem.TopActivity is FormsAppCompatActivity activity && !activity.Paused ? activity.Application : null;

        public static IReadOnlyList<Page> ModalStack(Application app) => app != null && modals.TryGetValue(app, out var modal) ? modal.Stack.ToList() : new List<Page>();

        /// <summary>The page in front: the top modal, else the main page.</summary>
        public static Page Root(Application app) => app == null ? null : ModalStack(app).LastOrDefault() ?? app.MainPage;

        /// <summary>
        /// The pages attached to the window, outermost first: the root and, inside it, a flyout's flyout and
        /// detail, a navigation page's top page, a tabbed page's current page.
        /// </summary>
        public static List<Page> VisiblePages(Page root)
        {
            var pages = new List<Page>();
            void Collect(Page page)
            {
                if (page == null)
                    return;
                pages.Add(page);
                if (page is FlyoutPage flyout)
                {
                    Collect(flyout.Flyout);
                    Collect(flyout.Detail);
                }
                else if (page is IPageContainer<Page> container)
                    Collect(container.CurrentPage);
            }
            Collect(root);
            return pages;
        }

        /// <summary>Runs after the main queue empties: attaches what is shown, sends Disappearing and Appearing.</summary>
        public static void Frame()
        {
            for (var pass = 0; pass < 10; pass++)
            {
                var visible = VisiblePages(Root(App));
                if (visible.SequenceEqual(shown))
                    return;
                var before = shown;
                shown = visible;
                foreach (var page in Enumerable.Reverse(before).Where(p => !visible.Contains(p)))
                    page.SendDisappearing();
                foreach (var page in visible)
                    Attach(page);
                foreach (var page in visible.Where(p => !before.Contains(p)))
                    page.SendAppearing();
            }
        }

        /// <summary>Marks the element and its views as on the platform and gives them their renderers.</summary>
        public static void Attach(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                Platform.AttachRenderer(visual);
            }
            if (element is Page && !(element is ContentPage))
                return;
            // Views added to the page later get their renderers as they are added, as on Android.
            if (element is ContentPage page && !watched.TryGetValue(page, out _))
            {
                watched.Add(page, page);
                page.DescendantAdded += (sender, e) => Attach(e.Element);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Attach(child);
            if (element is ListView list)
                foreach (var cell in Rows(list))
                    Attach(cell);
        }

        /// <summary>The cells of a list view's rows (group headers first in each group).</summary>
        public static List<Cell> Rows(ListView list)
        {
            var rows = new List<Cell>();
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (var i = 0; i < items.Count; i++)
            {
                rows.Add(items[i]);
                if (list.IsGroupingEnabled)
                {
                    var group = items.GetGroup(i);
                    for (var j = 0; j < group.Count; j++)
                        rows.Add(group[j]);
                }
            }
            return rows;
        }

        /// <summary>The back button: the top modal or the main page handles it, else a modal is popped.</summary>
        public static bool SendBackButtonPressed(Application app)
        {
            if (app == null)
                return false;
            var modal = ModalStack(app).LastOrDefault();
            if (modal == null)
                return app.MainPage?.SendBackButtonPressed() == true;
            if (!modal.SendBackButtonPressed())
                app.MainPage.Navigation.PopModalAsync();
            return true;
        }

        /// <summary>Android's platform navigation: modal pages only; pushes need a NavigationPage.</summary>
        class ModalNavigation : INavigation
        {
            public List<Page> Stack { get; } = new List<Page>();

            public IReadOnlyList<Page> ModalStack => Stack.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                Stack.Add(page);
                // As on Android, the push completes once the modal is shown (the pages under it have disappeared).
                var presented = new TaskCompletionSource<bool>();
                started.Post(() => { Frame(); presented.SetResult(true); });
                return presented.Task;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = Stack.LastOrDefault();
                if (page != null)
                    Stack.RemoveAt(Stack.Count - 1);
                return Task.FromResult(page);
            }

            static InvalidOperationException NotSupported() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public void InsertPageBefore(Page page, Page before) => throw NotSupported();
            public Task<Page> PopAsync() => throw NotSupported();
            public Task<Page> PopAsync(bool animated) => throw NotSupported();
            public Task PopToRootAsync() => throw NotSupported();
            public Task PopToRootAsync(bool animated) => throw NotSupported();
            public Task PushAsync(Page page) => throw NotSupported();
            public Task PushAsync(Page page, bool animated) => throw NotSupported();
            public void RemovePage(Page page) => throw NotSupported();
        }
    }
}
