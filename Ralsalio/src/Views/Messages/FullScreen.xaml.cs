/*
 * Shows one cached image fetched from a URL, and pops this page off the navigation stack when
 * tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsalio.Views.Messages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FullScreen : ContentPage
	{
		string _imageURL;

		public FullScreen(string imageURL)
		{
			InitializeComponent();
			_imageURL = imageURL;
			// new Uri throws for a null or relative string, so construction fails for such input.
			image.Source = new UriImageSource
			{
				CachingEnabled = true,
				Uri = new Uri(_imageURL)
			};
		}

		async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
		{
			await Navigation.PopAsync();
		}
	}
}
