using Ralsalio.Models;

namespace Ralsalio
{
    /// <summary>
    /// Remembers the sample last opened from a menu or category list.
    /// </summary>
    public static class SampleCoordinator
    {
        public static Sample SelectedSample { get; set; }
    }
}
