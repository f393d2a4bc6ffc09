// Starts the app as Android does (HostSetup) and keeps its main thread running, printing each page that
// comes on screen and each alert or action sheet, until stdin closes. The console is the device's touch
// screen; each line typed is one touch:
//   show                  prints the texts and names of the views on the page on screen
//   tap TEXT-OR-NAME      taps the button, toolbar item, menu entry, list row or view with that text or x:Name (a toolbar item also by its icon file)
//   set NAME VALUE        types VALUE into the entry, or picks it in the picker, named NAME
//   menu                  opens the main menu (RootPage's master); tap then opens an entry or a category
//   back                  goes back from the page on screen
//   anything else         while an alert or action sheet is on screen, taps its button of that text
using System;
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
                    : $"action sheet: {((ActionSheetArguments)dialog).Title} [{string.Join("] [", ((ActionSheetArguments)dialog).Buttons)}] [{((ActionSheetArguments)dialog).Cancel}]"));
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

        static void Touch(string line)
        {
            var words = line.Split(' ', 3);
            var page = HostSetup.Activity.PagesOnScreen.LastOrDefault();
            var root = HostSetup.Activity.PagesOnScreen.FirstOrDefault() as MasterDetailPage;
            if (HostSetup.Activity.DialogsOnScreen.Count > 0)
                HostSetup.Activity.Answer(line);
            else if (words[0] == "show")
            {
                foreach (var item in HostSetup.Activity.PagesOnScreen.SelectMany(p => p.ToolbarItems))
                    Console.WriteLine($"  ToolbarItem \"{item.Text ?? (item.IconImageSource as FileImageSource)?.File}\"");
                foreach (var view in Visible(page))
                    Console.WriteLine($"  {view.GetType().Name} {Name(view)} \"{Text(view)}\"");
            }
            else if (words[0] == "menu" && root != null)
                root.IsPresented = true;
            else if (words[0] == "back")
                page.Navigation.PopAsync();
            else if (words[0] == "tap" && words.Length > 1)
                Tap(page, root, line.Substring(4));
            else if (words[0] == "set" && words.Length > 2)
                Set(Visible(page).First(v => Name(v) == words[1]), words[2]);
            else
                Console.WriteLine("touches: show | tap TEXT-OR-NAME | set NAME VALUE | menu | back");
        }

        static void Tap(Page page, MasterDetailPage root, string target)
        {
            var item = HostSetup.Activity.PagesOnScreen.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => t.Text == target || t.IconImageSource is FileImageSource f && f.File == target);
            // The main menu groups its entries under category headings: an entry or a heading is tapped.
            var menu = root != null && root.IsPresented ? root.Flyout.Descendants().OfType<ListView>().Single() : null;
            var groups = ((System.Collections.Generic.IEnumerable<Models.SampleGroup>)menu?.ItemsSource)?.ToList();
            var entry = groups?.SelectMany(g => g).FirstOrDefault(s => s.Name == target);
            int heading = groups?.FindIndex(g => g.Category.Name == target) ?? -1;
            if (item != null)
                ((IMenuItemController)item).Activate();
            else if (entry != null)
            {
                var (group, index) = menu.TemplatedItems.GetGroupAndIndexOfItem(entry);
                menu.NotifyRowTapped(group, index);
            }
            else if (heading >= 0)
            {
                var view = ((ViewCell)((ITemplatedItemsList<Cell>)menu.TemplatedItems).GetGroup(heading).HeaderContent).View;
                foreach (var tapped in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tapped.SendTapped(view);
            }
            else
            {
                var view = Visible(page).First(v => Name(v) == target || Text(v) == target);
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

        static void Set(Element view, string value)
        {
            if (view is Picker picker)
                picker.SelectedItem = picker.Items.First(i => i == value);
            else
                ((Entry)view).Text = value;
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, View> itemViews = new System.Runtime.CompilerServices.ConditionalWeakTable<object, View>();

        // The views on the page, with a view for each item of its lists and carousels (from the item
        // template, as their renderers make them) and each row of its list views.
        static System.Collections.Generic.IEnumerable<VisualElement> Visible(Page page)
        {
            foreach (var list in page.Descendants().OfType<ItemsView>().ToList())
                foreach (var item in list.ItemsSource?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>())
                    itemViews.GetValue(item, key =>
                    {
                        var view = (View)(list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(key, list) : list.ItemTemplate).CreateContent();
                        view.BindingContext = key;
                        list.AddLogicalChild(view);
                        return view;
                    });
            var rows = page.Descendants().OfType<ListView>().SelectMany(l => l.TemplatedItems.OfType<ViewCell>().Select(c => c.View)).Where(v => v != null);
            return page.Descendants().OfType<VisualElement>().Concat(rows.SelectMany(r => new VisualElement[] { r }.Concat(r.Descendants().OfType<VisualElement>())))
                .Where(v => Up(v).OfType<VisualElement>().All(a => a.IsVisible));
        }

        static System.Collections.Generic.IEnumerable<Element> Up(Element element)
        {
            for (; element != null; element = element.Parent)
                yield return element;
        }

        // The x:Name that the XAML of the page or view holding it gave the view (a field of that page or view).
        static string Name(Element view) => Up(view).Skip(1)
            .SelectMany(a => a.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Where(f => ReferenceEquals(f.GetValue(a), view)))
            .FirstOrDefault()?.Name;

        static string Text(Element view) => view is Button b ? b.Text : view is Label l ? l.Text : view is Entry e ? e.Text : view is Picker p ? p.SelectedItem?.ToString() : null;
    }
}
