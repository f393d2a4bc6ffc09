/*
 * Finds one category of the main menu by its Id and forwards its display values read-only.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Xamarin.Forms;

namespace Ralsalio
{
    /// <summary>
    /// One category of the main menu, looked up by its Id, for SamplesListFromCategoryPage.
    /// </summary>
    public class SampleCategoryViewModel : ISampleCategoryViewModel
    {
        readonly SampleCategory _category;

        public SampleCategoryViewModel(int categoryId)
        {
            // Builds a new SamplesViewModel for each lookup. First throws
            // InvalidOperationException when no category has this Id, so with the list shown only
            // 0, 1 and 2 are valid.
            _category = new SamplesViewModel().SamplesCategories.First(c => c.Id == categoryId);
        }

        public Color BackgroundColor => _category.BackgroundColor;

        public string BackgroundImage => _category.BackgroundImage;

        public int Badge => _category.Badge;

        public string Icon => _category.Icon;

        public string Name => _category.Name;

        public List<Sample> SamplesList => _category.SamplesList;
    }
}
