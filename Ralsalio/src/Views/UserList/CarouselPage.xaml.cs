/*
 * Builds a horizontally snapping profile carousel for one user. The constructor resolves a
 * view-model factory from the Autofac container to create the binding context. The first
 * appearance awaits LoadProfiles, then builds the CarouselView in code and binds its items,
 * position and position-changed command to that view model.
 */
using System;

using Ralsalio.ViewModels;
using Ralsalio.IoC;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;
using Autofac;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Ralsalio.Views.UserList
{
	public partial class CarouselPage : ContentPage
	{
		bool _isCarouselCreated = false;

		public CarouselPage(string userId)
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, true);

			using (var scope = AppContainer.Container.BeginLifetimeScope())
			{
				CarouselViewModel.Factory factory = scope.Resolve<CarouselViewModel.Factory>();
				BindingContext = factory.Invoke(userId);
			}

			Analytics.TrackEvent("Carousel page initialized");
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// The flag is set only after loading and building, so later appearances keep the
			// existing carousel without reloading profiles.
			if (!_isCarouselCreated)
			{
				await (BindingContext as CarouselViewModel).LoadProfiles();
				CreateAndSetView();
				_isCarouselCreated = true;
			}
		}

		void CreateAndSetView()
		{
			// Insets are read once, when the view is built, and handed to every profile item
			// template.
			Thickness safeInsets = On<iOS>().SafeAreaInsets();

			var template = new DataTemplate(() => {
				return new ProfileListTemplate()
				{
					SafeInsets = safeInsets
				};
			});

			// MandatorySingle snapping with Center alignment makes each swipe settle on one
			// centred profile.
			CarouselView carousel = new CarouselView
			{
				ItemTemplate = template,
				ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal)
				{
					SnapPointsType = SnapPointsType.MandatorySingle,
					SnapPointsAlignment = SnapPointsAlignment.Center,
					ItemSpacing = 1
				},
				RemainingItemsThreshold = 6,
				IsScrollAnimated = true
			};

			carousel.SetBinding(CarouselView.ItemsSourceProperty,
				"CarouselProfiles");

			carousel.SetBinding(CarouselView.PositionProperty,
				"CurrentPosition",
				BindingMode.TwoWay);

			carousel.SetBinding(CarouselView.PositionChangedCommandProperty,
				"PositionChangedCommand");

			// The parameter binds to the carousel's own Position, so the command receives the
			// newly selected index.
			carousel.SetBinding(CarouselView.PositionChangedCommandParameterProperty,
				new Binding("Position", source:RelativeBindingSource.Self));

			Content = carousel;
		}
	}
}
