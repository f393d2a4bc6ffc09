/*
 * Loads the stored filter settings from the app's persisted properties under "AppSettings",
 * deserializes the JSON into a Setting, and copies each value into its switch or entry cell. Each
 * switch handler writes the cell's new On value back into that Setting. Each entry handler parses
 * the typed text as an integer and stores it only when parsing succeeds. When the page disappears,
 * the edited Setting is compared with the stored JSON; if they differ, it is saved and a
 * "ForceUpdateUserList" message is sent so subscribers can refresh.
 */
using System;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Ralsalio.Helpers;
using Ralsalio.Resx;
using Ralsalio.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Ralsalio.Custom;
using AiForms.Renderers;
using SwitchCell = AiForms.Renderers.SwitchCell;
using EntryCell = AiForms.Renderers.EntryCell;

namespace Ralsalio
{
	public partial class SettingsPage : ContentPage
	{
		/// <summary>
		/// Working copy that every handler edits in place; it is only assigned in the constructor,
		/// when the "AppSettings" key exists.
		/// </summary>
		private Setting _setting;

		public SettingsPage()
		{
			InitializeComponent();

			if(Application.Current.Properties.ContainsKey("AppSettings"))
			{
				_setting = JsonConvert.DeserializeObject<Setting>(Application.Current.Properties["AppSettings"].ToString());

				switchVegans.On = _setting.ShowVegans;
				switchVegetarians.On = _setting.ShowVegetarians;
				switchMale.On = _setting.ShowGenderMale;
				switchFemale.On = _setting.ShowGenderFemale;
				genderOther.On = _setting.ShowGenderOther;
				switchBi.On = _setting.ShowBiOrientation;
				switchGay.On = _setting.ShowGayOrienatation;
				switchStraight.On = _setting.ShowStraightOrientation;
				switchLesbian.On = _setting.ShowLesbianOrienatation;
				switchOther.On = _setting.ShowOtherOrienation;
				minAgeEntry.ValueText = _setting.MinAge.ToString();
				maxAgeEntry.ValueText = _setting.MaxAge.ToString();
				minDistanceEntry.ValueText = _setting.MinDistance.ToString();
				maxDistanceEntry.ValueText = _setting.MaxDistance.ToString();
				// Chooses the kilometre or mile suffix from IsMetricSystemUsed, then upper-cases
				// the whole combined title.
				distanceRangeSection.Title = _setting.IsMetricSystemUsed ? $"{AppResources.StringDistanceRange} {AppResources.StringInKM}".ToUpper() : $"{AppResources.StringDistanceRange} {AppResources.StringInMiles}".ToUpper();
			}
		}

		protected override void OnDisappearing()
		{
            // Deserializing the stored JSON again gives a separate copy of the last saved state,
            // so the edited object is compared with what was persisted; whether they match depends
            // on Setting's Equals.
            if (!JsonConvert.DeserializeObject<Setting>(Application.Current.Properties["AppSettings"].ToString()).Equals(_setting))
            {
                Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(_setting);
                // The returned task is not awaited, so the message below is sent without waiting
                // for the write to finish.
                Application.Current.SavePropertiesAsync();
                MessagingCenter.Send(this, "ForceUpdateUserList");
            }

			base.OnDisappearing();
		}

		private void switchVegans_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// PropertyChanged is raised for any property of the cell, so only changes to "On" are
			// copied into the setting.
			if (e.PropertyName == "On")
			{
				_setting.ShowVegans = ((SwitchCell)sender).On;
			}
		}

		private void switchVegetarians_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowVegetarians = ((SwitchCell)sender).On;
			}
		}

		private void switchMale_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowGenderMale = ((SwitchCell)sender).On;
			}
		}

		private void switchFemale_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowGenderFemale = ((SwitchCell)sender).On;
			}
		}

		private void genderOther_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowGenderOther = ((SwitchCell)sender).On;
			}
		}

		private void minAgeEntry_Completed(object sender, EventArgs e)
		{
			// Text that is not a whole number, such as "abc" or an empty entry, fails TryParse and
			// leaves MinAge unchanged.
			var isValid = int.TryParse((sender as EntryCell).ValueText, out var result);

			if (isValid)
			{
				// Values below 18 are raised to 18 and the cell is rewritten to match; typing 15
				// stores and shows "18", while 25 stays 25.
				_setting.MinAge = (result < 18 ? 18 : result);
				minAgeEntry.ValueText = _setting.MinAge.ToString();
			}
		}

		private void maxAgeEntry_Completed(object sender, EventArgs e)
		{
			var isValid = int.TryParse((sender as EntryCell).ValueText, out var result);

			if (isValid)
			{
				// Stored as typed, with no lower bound, unlike the minimum age.
				_setting.MaxAge = result;
            }
		}

		private void maxDistanceEntry_Completed(object sender, EventArgs e)
		{
			var isValid = int.TryParse((sender as EntryCell).ValueText, out var result);

			if (isValid)
			{
				_setting.MaxDistance = result;
			}
		}

		private void minDistanceEntry_Completed(object sender, EventArgs e)
		{
			var isValid = int.TryParse((sender as EntryCell).ValueText, out var result);

			if (isValid)
			{
				// Text such as "5km" fails TryParse, so MinDistance keeps its previous value.
				_setting.MinDistance = result;
			}
		}

		void SwitchGay_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Same pattern as the switch handlers above: only the "On" property is copied.
			if (e.PropertyName == "On")
			{
				_setting.ShowGayOrienatation = ((SwitchCell)sender).On;
			}
		}

		void SwitchLesbian_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowLesbianOrienatation = ((SwitchCell)sender).On;
			}
		}

		void SwitchStraight_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowStraightOrientation = ((SwitchCell)sender).On;
			}
		}

		void SwitchBi_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowBiOrientation = ((SwitchCell)sender).On;
			}
		}

		void SwitchOther_OnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "On")
			{
				_setting.ShowOtherOrienation = ((SwitchCell)sender).On;
			}
		}
	}
}
