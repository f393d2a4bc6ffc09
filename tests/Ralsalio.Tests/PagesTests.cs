/*
 * Checks that every XAML view in the app assembly can be built on the UI thread and that each
 * DynamicResource key it uses is defined somewhere it can be resolved. Views whose constructors
 * need arguments get them from Made, and all others use their parameterless constructor. Each
 * built view's element tree, plus the content of its plain list templates, is searched through
 * Element's non-public DynamicResources map. Every key must be found in an ancestor's Resources or
 * in the app's Resources. A second test requires each public static string on AppResources to have
 * a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralsalio.Models;
using Ralsalio.Resx;
using Ralsalio.Views.Messages;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, so these tests never overlap with
    /// the other "App" tests.
    /// </summary>
    [Collection("App")]
    public class PagesTests
    {
        /// <summary>
        /// Image argument handed to ChatMessagesListPage and FullScreen in Made.
        /// </summary>
        const string Image = "http://127.0.0.1:10000/devstoreaccount1/profileimages/none.png";

        /// <summary>The views whose constructors take what their callers pass; every other view is made with none.</summary>
        static readonly Dictionary<Type, Func<object>> Made = new Dictionary<Type, Func<object>>
        {
            [typeof(RootPage)] = () => new RootPage(false),
            [typeof(LoginPage)] = () => new LoginPage(),
            [typeof(SamplesListFromCategoryPage)] = () => new SamplesListFromCategoryPage(1),
            [typeof(SignUpPage)] = () => new SignUpPage(new Profile()),
            [typeof(ProfilePage)] = () => new ProfilePage("other", "1 mile away"),
            [typeof(Views.UserList.CarouselPage)] = () => new Views.UserList.CarouselPage("other"),
            [typeof(ChatMessagesListPage)] = () => new ChatMessagesListPage("other", "Me", "me", Image, "Other"),
            [typeof(FullScreen)] = () => new FullScreen(Image),
        };

        /// <summary>
        /// Reflection handle on Element's non-public map from each bound property to its
        /// DynamicResource key; Missing reads it for every element it visits.
        /// </summary>
        static readonly PropertyInfo DynamicResources = typeof(Element).GetProperty("DynamicResources", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void EveryXamlViewLoadsWithItsResources()
        {
            // A type counts as a XAML view when it is concrete, is not App itself, and has a
            // non-public instance InitializeComponent.
            var views = typeof(App).Assembly.GetTypes().Where(t => t != typeof(App) && !t.IsAbstract &&
                t.GetMethod("InitializeComponent", BindingFlags.NonPublic | BindingFlags.Instance) != null).ToList();
            // Guards against the filter quietly matching too few types, which would let the check
            // below pass on almost nothing.
            Assert.True(views.Count > 40, views.Count + " XAML views");

            var missing = Ui.Run(() => views.SelectMany(type =>
            {
                object made;
                try
                {
                    made = Made.TryGetValue(type, out var make) ? make() : Activator.CreateInstance(type);
                }
                catch (Exception ex)
                {
                    // Activator.CreateInstance wraps constructor failures in
                    // TargetInvocationException, so the inner message is reported when there is
                    // one.
                    return new[] { $"{type.Name}: {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}" };
                }
                // Objects that are not Elements have no resource bindings to check and add
                // nothing.
                return made is Element root ? Missing(root).Select(m => $"{type.Name}: {m}") : Enumerable.Empty<string>();
            }).ToList());

            Assert.True(missing.Count == 0, string.Join("\n", missing));
        }

        /// <summary>The DynamicResource keys that no resources above an element nor the app's define, in the view and its list templates.</summary>
        static IEnumerable<string> Missing(Element root)
        {
            var elements = root.Descendants().Prepend(root).ToList();
            // Templates taken from ListView or ItemsView are instantiated once so their bindings
            // can be checked too; DataTemplateSelectors are left out.
            var templated = elements.Select(e => (e as ListView)?.ItemTemplate ?? (e as ItemsView)?.ItemTemplate)
                .Where(t => t != null && !(t is DataTemplateSelector)).Select(t => (Element)t.CreateContent()).ToList();
            // ImplicitStyle and ClassStyle entries are not counted. Each miss reads as
            // "Type.Property = {DynamicResource key}", and Distinct merges identical misses.
            return elements.Concat(templated.SelectMany(t => t.Descendants().Prepend(t)))
                .SelectMany(e => ((IDictionary<BindableProperty, string>)DynamicResources.GetValue(e))
                    .Where(r => r.Key.PropertyName != "ImplicitStyle" && r.Key.PropertyName != "ClassStyle" && !Found(e, r.Value))
                    .Select(r => $"{e.GetType().Name}.{r.Key.PropertyName} = {{DynamicResource {r.Value}}}"))
                .Distinct();
        }

        static bool Found(Element element, string key)
        {
            // Walks up through parents and looks only in VisualElements' Resources. Templated
            // content made by CreateContent has no parent, so only its own Resources and the app's
            // can satisfy it.
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement v && v.Resources.TryGetValue(key, out _))
                    return true;
            return Application.Current.Resources.TryGetValue(key, out _);
        }

        [Fact]
        public void EveryTextHasAValue()
        {
            // Lists the names of string properties whose current value is null or empty.
            var empty = typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null))).Select(p => p.Name);
            Assert.Empty(empty);
        }
    }
}
