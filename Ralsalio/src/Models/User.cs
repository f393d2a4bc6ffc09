/*
 * A user entry for display: id, name, background color and image, icon, online state, badge text
 * and a nullable distance.
 */
using Xamarin.Forms;

namespace Ralsalio.Models
{
    public class User
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Color BackgroundColor { get; set; }
        public ImageSource BackgroundImage { get; set; }
        public string Icon { get; set; }
        public bool IsOnline { get; set; }
        public string BadgeText { get; set; }
        public double? Distance { get; set; }
    }
}
