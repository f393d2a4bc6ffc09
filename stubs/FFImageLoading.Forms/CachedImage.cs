// Stands in for FFImageLoading's CachedImage view. It is a plain Xamarin.Forms Image, which loads
// its Source itself; nothing is cached or downsampled here, so DownsampleToViewSize and
// CacheDuration are only kept.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }

        public TimeSpan? CacheDuration { get; set; }
    }
}
