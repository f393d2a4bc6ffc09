/*
 * Settable properties holding all samples, their categories, samples grouped by category, and a
 * message count.
 */
using System.Collections.Generic;
using Ralsalio.Models;

namespace Ralsalio.Interfaces
{
    public interface ISamplesViewModel
    {
        List<Sample> AllSamples { get; set; }
        int MessageCount { get; set; }
        List<SampleCategory> SamplesCategories { get; set; }
        List<SampleGroup> SamplesGroupedByCategory { get; set; }
    }
}
