using System.Collections.Generic;

namespace Ralsalio.Models
{
    /// <summary>
    /// The samples of one category, headed by that category in the grouped main menu.
    /// </summary>
    public class SampleGroup : List<Sample>
    {
        public SampleGroup(SampleCategory category) : base(category.SamplesList)
        {
            Category = category;
        }

        public SampleCategory Category { get; }
    }
}
