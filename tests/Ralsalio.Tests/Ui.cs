// What a person does at the screen, for the tests: look at the pages on screen, tap, type, wait. Each call
// runs on the app's main thread.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ralsalio.AndroidHost;
using Xamarin.Forms;

namespace Ralsalio.Tests
{
    static class Ui
    {
        public static T Run<T>(Func<T> work) => HostSetup.OnMainThread(work);

        public static void Run(Action work) => HostSetup.OnMainThread(work);

        /// <summary>Waits until the probe, run on the main thread, gives a value other than null or false.</summary>
        public static T Eventually<T>(Func<T> probe, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var value = Run(probe);
                if (value != null && !(value is bool b && !b))
                    return value;
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("the screen did not get there: " + Describe());
                Thread.Sleep(50);
            }
        }

        public static void Until(Func<bool> condition, int seconds = 30) => Eventually(condition, seconds);

        /// <summary>Waits until a page of this type is the one the person looks at.</summary>
        public static T OnScreen<T>(int seconds = 30) where T : Page => Eventually(() => HostSetup.Activity.PagesOnScreen.LastOrDefault() as T, seconds);

        public static string Describe() => Run(() => string.Join(" > ", HostSetup.Activity.PagesOnScreen.Select(p => p.GetType().Name + (p is TabbedPage t ? $"({t.Children.Count} tabs, current {t.CurrentPage?.Title})" : ""))));

        public static T Named<T>(Element root, string name) where T : class => Run(() => root.FindByName<T>(name));

        /// <summary>The first view of this type under the root whose text is the given one.</summary>
        public static T WithText<T>(Element root, string text) where T : Element => Run(() => root.Descendants().OfType<T>().First(e => Text(e) == text));

        static string Text(Element e) => e is Button b ? b.Text : e is Label l ? l.Text : null;

        public static void Click(Button button) => Run(() => button.SendClicked());

        /// <summary>Taps a toolbar item.</summary>
        public static void Click(MenuItem item) => Run(() => ((IMenuItemController)item).Activate());

        /// <summary>Presses the device's back button.</summary>
        public static void Back() => Run(() => Application.Current.MainPage.SendBackButtonPressed());

        /// <summary>Taps a view: its tap gesture recognizers fire.</summary>
        public static void Tap(View view) => Run(() =>
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        });

        /// <summary>The view a CollectionView or CarouselView shows for an item: made from its template and added as the renderer does.</summary>
        public static View Item(ItemsView items, object item) => Run(() =>
        {
            var view = (View)items.ItemTemplate.CreateContent();
            view.BindingContext = item;
            items.AddLogicalChild(view);
            return view;
        });

        /// <summary>The person sets a device or browser setting (environment variable) before acting.</summary>
        public static void Device(string name, string value) => Environment.SetEnvironmentVariable(name, value);
    }
}
