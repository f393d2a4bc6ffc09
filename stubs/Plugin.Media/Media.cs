// Stands in for Plugin.Media, the device's photo picker. The photo the person at the device picks
// is the file named by RALSALIO_PICK_PHOTO; empty or unset means the pick was cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium
    }

    public enum MediaPickerModalPresentationStyle
    {
        FullScreen,
        OverFullScreen
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }

        public bool SaveMetaData { get; set; }

        public MediaPickerModalPresentationStyle ModalPresentationStyle { get; set; }
    }

    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        /// <summary>Opens a new stream over the picked file on every call.</summary>
        public Stream GetStream() => File.OpenRead(path);
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        /// <summary>Null when the person cancels the pick.</summary>
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DevicePhotoPicker();

        class DevicePhotoPicker : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = Environment.GetEnvironmentVariable("RALSALIO_PICK_PHOTO");
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
            }
        }
    }
}
