/*
 * A Profile extended with carousel display data: message count, distance text, image and flags
 * that show or hide controls.
 */
using Xamarin.Forms;

namespace Ralsalio.Models
{
    public class CarouselProfile : Profile
    {
        public string MessageCount { get; set; }
        public bool ShowInteractionControls { get; set; }
        public bool ShowEditControls { get; set; }
        public string Distance { get; set; }
        public UriImageSource ProfileImage { get; set; }
    }
}
