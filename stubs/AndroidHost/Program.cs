// Starts the app as Android does (HostSetup) and keeps its main thread running, printing each page that
// comes on screen and each alert or action sheet, until stdin closes. The console is the device's touch
// screen; each line typed is one touch:
//   show                  prints the page looked at (type, title, background colour), then the toolbar items and
//                         the views on it, numbered, with their names and texts (while the main menu is open, the menu)
//   tap TEXT-OR-NAME      taps the button, toolbar item, tab, menu entry or heading, list row or view with that text
//                         or x:Name (a toolbar item also by its icon file); tap #N taps view N of the last show
//   hold TEXT-OR-NAME     long-presses a list row: its context actions show, and the next line taps one
//   set NAME VALUE        types VALUE into the entry (an entry cell's typing ends with the keyboard's Done), picks it in
//                         the picker, or turns the switch cell on or off, named NAME
//   pull                  pulls the refreshable list on screen down
//   menu                  opens the main menu (RootPage's master); tap then opens an entry or a category
//   back                  goes back from the page on screen, or closes the open menu
//   home, open            leaves the app (it sleeps), comes back to it (it resumes)
//   theme Light|Dark      switches the device theme
//   notifications         lists the notification shade; tap notification N taps notification N
//   anything else         while an alert or action sheet is on screen, taps its button of that text
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralsalio.AndroidHost
{
    static class Program
    {
        static void Main()
        {
            HostSetup.Start(page => Console.WriteLine("on screen: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")),
                dialog => Console.WriteLine(dialog is AlertArguments alert
                    ? $"alert: {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]"
                    : $"action sheet: {((ActionSheetArguments)dialog).Title} [{string.Join("] [", SheetButtons((ActionSheetArguments)dialog))}]"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    HostSetup.OnMainThread(() => Touch(line.Trim()));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("touch failed: " + ex.Message);
                }
            }
        }

        /// <summary>An action sheet's buttons, each one a person can tap: destruction, the others, cancel.</summary>
        static IEnumerable<string> SheetButtons(ActionSheetArguments sheet) => new[] { sheet.Destruction }.Concat(sheet.Buttons).Append(sheet.Cancel).Where(b => b != null);

        const string Touches = "touches: show | tap TEXT-OR-NAME | tap #N | hold TEXT-OR-NAME | set NAME VALUE | pull | menu | back | home | open | theme Light|Dark | notifications | tap notification N";

        // The row whose context actions are on screen (hold), until the next line taps one.
        static Cell held;

        static void Touch(string line)
        {
            var words = line.Split(' ', 3);
            var root = HostSetup.Activity.PagesOnScreen.FirstOrDefault() as MasterDetailPage;
            var page = root != null && root.IsPresented ? root.Flyout : HostSetup.Activity.PagesOnScreen.LastOrDefault();
            if (HostSetup.Activity.DialogsOnScreen.Count > 0)
                HostSetup.Activity.Answer(line);
            else if (held != null)
            {
                var action = held.ContextActions.FirstOrDefault(a => a.Text == line);
                held = null;
                if (action != null)
                    ((IMenuItemController)action).Activate();
            }
            else if (words[0] == "show")
            {
                var background = Up(page).OfType<VisualElement>().Select(v => (Color?)v.BackgroundColor).FirstOrDefault(c => c != Color.Default);
                Console.WriteLine($"page: {page.GetType().Name} \"{page.Title}\" background {background?.ToHex() ?? "default"}");
                foreach (var item in HostSetup.Activity.PagesOnScreen.SelectMany(p => p.ToolbarItems))
                    Console.WriteLine($"  ToolbarItem \"{item.Text ?? (item.IconImageSource as FileImageSource)?.File}\"");
                int number = 0;
                foreach (var view in Visible(page))
                    Console.WriteLine($"  #{++number} {view.GetType().Name} {Name(view)} \"{Text(view)}\"");
            }
            else if (words[0] == "menu" && root != null)
                root.IsPresented = true;
            else if (words[0] == "back" && page == root?.Flyout)
                root.IsPresented = false;
            else if (words[0] == "back")
                page.Navigation.PopAsync();
            else if (words[0] == "tap" && words.Length == 3 && words[1] == "notification")
                HostSetup.TapNotification(HostSetup.Notifications[int.Parse(words[2]) - 1]);
            else if (words[0] == "tap" && words.Length > 1)
                Tap(page, line.Substring(4));
            else if (words[0] == "hold" && words.Length > 1)
            {
                held = Up(Find(page, line.Substring(5))).OfType<Cell>().First();
                Console.WriteLine($"context actions: [{string.Join("] [", held.ContextActions.Select(a => a.Text))}]");
            }
            else if (words[0] == "set" && words.Length > 2)
                Set(Find(page, words[1]), words[2]);
            else if (words[0] == "pull")
            {
                var refresh = page.Descendants().OfType<RefreshView>().FirstOrDefault();
                if (refresh != null)
                    ((IElementController)refresh).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
                else
                    page.Descendants().OfType<ListView>().First(l => l.IsPullToRefreshEnabled).SendRefreshing();
            }
            else if (words[0] == "home")
                HostSetup.Sleep();
            else if (words[0] == "open")
                HostSetup.Resume();
            else if (words[0] == "theme" && words.Length > 1)
            {
                Environment.SetEnvironmentVariable("RALSALIO_DEVICE_THEME", words[1]);
                HostSetup.ThemeChanged();
            }
            else if (words[0] == "notifications")
                foreach (var (notification, number) in HostSetup.Notifications.Select((n, i) => (n, i + 1)))
                    Console.WriteLine($"  notification {number}: {notification.Title}: {notification.Text}");
            else
                Console.WriteLine(Touches);
        }

        static void Tap(Page page, string target)
        {
            var item = HostSetup.Activity.PagesOnScreen.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == target || t.IconImageSource is FileImageSource f && f.File == target);
            var tab = HostSetup.Activity.PagesOnScreen.OfType<TabbedPage>().SelectMany(t => t.Children).FirstOrDefault(c => c.Title == target);
            if (item != null)
                ((IMenuItemController)item).Activate();
            else if (tab != null)
                ((TabbedPage)tab.Parent).CurrentPage = tab;
            else
            {
                var view = Find(page, target);
                var tappable = Up(view).OfType<View>().FirstOrDefault(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any());
                var row = Up(view).OfType<ViewCell>().FirstOrDefault();
                if (view is Button button)
                    button.SendClicked();
                else if (tappable != null)
                    foreach (var tapped in tappable.GestureRecognizers.OfType<TapGestureRecognizer>())
                        tapped.SendTapped(tappable);
                else
                    ((ListView)row.Parent).NotifyRowTapped(((ListView)row.Parent).TemplatedItems.GetGlobalIndexOfItem(row.BindingContext), row);
            }
        }

        // The view numbered #N by show, else the first with that x:Name or text.
        static View Find(Page page, string target) =>
            (View)(target.StartsWith("#") && int.TryParse(target.Substring(1), out int number)
                ? Visible(page).ElementAt(number - 1)
                : Visible(page).First(v => Name(v) == target || Text(v) == target));

        // Types into an entry, picks in a picker or toggles a switch: the view itself or the control of the
        // settings cell it is the row of, whose typing ends with the keyboard's Done.
        static void Set(View view, string value)
        {
            var control = new[] { view }.Concat(view.Descendants().OfType<View>()).First(v => v is Picker || v is Entry || v is Switch);
            if (control is Picker picker)
                picker.SelectedItem = picker.Items.First(i => i == value);
            else if (control is Switch toggle)
                toggle.IsToggled = value == "on";
            else
            {
                ((Entry)control).Text = value;
                if (control != view)
                    ((Entry)control).SendCompleted();
            }
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>> itemViews =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        // The views on the page, with a view for each item now in its lists and carousels (from the item
        // template, as their renderers make them; a view of an item no longer there is removed) and each
        // row of its list views, group headings included.
        static IEnumerable<VisualElement> Visible(Page page)
        {
            foreach (var list in page.Descendants().OfType<ItemsView>().ToList())
            {
                var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                var views = itemViews.GetValue(list, key => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
                foreach (var gone in views.Keys.Except(items, ReferenceEqualityComparer.Instance).ToList())
                {
                    list.RemoveLogicalChild(views[gone]);
                    views.Remove(gone);
                }
                foreach (var item in items.Where(i => !views.ContainsKey(i)))
                {
                    var view = (View)(list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate).CreateContent();
                    view.BindingContext = item;
                    list.AddLogicalChild(view);
                    views[item] = view;
                }
            }
            var rows = page.Descendants().OfType<ListView>().SelectMany(Cells).OfType<ViewCell>().Select(c => c.View).Where(v => v != null);
            return page.Descendants().OfType<VisualElement>().Concat(rows.SelectMany(r => new VisualElement[] { r }.Concat(r.Descendants().OfType<VisualElement>())))
                .Where(v => Up(v).OfType<VisualElement>().All(a => a.IsVisible)).ToList();
        }

        static IEnumerable<Cell> Cells(ListView list)
        {
            if (!list.IsGroupingEnabled)
                return list.TemplatedItems;
            var groups = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            return Enumerable.Range(0, groups.Count).SelectMany(i => new[] { groups.GetGroup(i).HeaderContent }.Concat(groups.GetGroup(i)));
        }

        static IEnumerable<Element> Up(Element element)
        {
            for (; element != null; element = element.Parent)
                yield return element;
        }

        // The x:Name that the XAML of the page or view holding it gave the view, or the cell it is the row of
        // (a field of that page or view).
        static string Name(Element view) => Up(view).Skip(1)
            .SelectMany(a => a.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => ReferenceEquals(f.GetValue(a), view) || f.GetValue(a) is ViewCell cell && cell.View == view))
            .FirstOrDefault()?.Name;

        static string Text(Element view) => view is Button b ? b.Text : view is Label l ? l.Text : view is Entry e ? e.Text : view is Picker p ? p.SelectedItem?.ToString()
            : view is Switch s ? (s.IsToggled ? "on" : "off") : null;
    }
}
