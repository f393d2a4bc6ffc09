/*
 * Builds the main menu's data once per instance. It creates the categories with their samples,
 * then derives two views of them: a flat list and one group per category.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Ralsalio.Resx;

namespace Ralsalio
{
    /// <summary>
    /// The main menu: the samples that open the app's pages that nothing else opens, in
    /// categories. A category's Id is what SampleCategoryViewModel looks it up by.
    /// </summary>
    public class SamplesViewModel : ISamplesViewModel
    {
        /// <summary>
        /// Each new instance makes its own lists and Sample objects, so instances share no state.
        /// </summary>
        public SamplesViewModel()
        {
            // Ids must stay unique, because SampleCategoryViewModel takes the first match. Each
            // PageType needs a parameterless constructor, because Sample creates the page with
            // Activator.
            SamplesCategories = new List<SampleCategory>
            {
                new SampleCategory
                {
                    Id = 0,
                    Name = AppResources.StringCategoryTheme,
                    Icon = "\u25D0",
                    SamplesList = new List<Sample>
                    {
                        new Sample { Name = AppResources.PageTitleCommonViews, Icon = "\u25A3", PageType = typeof(CommonViewsPage) },
                        new Sample { Name = AppResources.PageTitleCustomRenderers, Icon = "\u25CE", PageType = typeof(CustomRenderersPage) }
                    }
                },
                new SampleCategory
                {
                    Id = 1,
                    Name = AppResources.StringCategoryNavigation,
                    Icon = "\u2630",
                    SamplesList = new List<Sample>
                    {
                        new Sample { Name = AppResources.PageTitleCustomNavBar, Icon = "\u25AD", PageType = typeof(CustomNavBarPage) },
                        new Sample { Name = AppResources.PageTitleWebview, Icon = "\u21AA", PageType = typeof(WebViewPage) }
                    }
                },
                new SampleCategory
                {
                    Id = 2,
                    Name = AppResources.StringCategoryLogins,
                    Icon = "\u263A",
                    SamplesList = new List<Sample>
                    {
                        new Sample { Name = AppResources.PageTitleLogout, Icon = "\u21E5", PageType = typeof(Views.Logins.LogoutPage) }
                    }
                }
            };

            // Flattens in category order: 2 + 2 + 1 gives five samples, with the theme ones first.
            AllSamples = SamplesCategories.SelectMany(c => c.SamplesList).ToList();
            // Each SampleGroup copies its category's list when it is built. Samples added to
            // SamplesList later don't show in the groups or in AllSamples.
            SamplesGroupedByCategory = SamplesCategories.Select(c => new SampleGroup(c)).ToList();
        }

        public List<Sample> AllSamples { get; set; }

        /// <summary>
        /// Nothing here sets this value, so it stays 0 until assigned.
        /// </summary>
        public int MessageCount { get; set; }

        public List<SampleCategory> SamplesCategories { get; set; }

        public List<SampleGroup> SamplesGroupedByCategory { get; set; }
    }
}
