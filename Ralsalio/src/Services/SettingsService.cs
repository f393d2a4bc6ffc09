/*
 * Adjusts the gender and orientation visibility flags in the stored "AppSettings" JSON to match
 * the user's own orientation and gender. It then records whether the current region uses metric
 * units, writes the settings back to Application properties and persists them. An App Center
 * analytics event records the detected region. The branches only ever set orientation flags to
 * true, so orientation flags a branch does not touch keep their stored values.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Ralsalio.Interfaces;
using Ralsalio.Models;
using Xamarin.Forms;

namespace Ralsalio.Services
{
    public class SettingsService : ISettingsService
    {
        public async Task UpdateAppSettingsAsync(string orientation, string gender)
        {
            // There is no try/catch, so a missing "AppSettings" key or invalid JSON throws to the
            // caller before anything is changed.
            var settings = JsonConvert.DeserializeObject<Setting>(Xamarin.Forms.Application.Current.Properties["AppSettings"].ToString());
            // Matching is exact and case-sensitive. An unrecognized orientation falls to default,
            // leaving every filter unchanged while the metric flag is still updated and saved.
            switch (orientation)
            {
                // A gender other than "Male", "Female" or "Other" matches no branch, so the
                // filters stay as stored.
                case "Gay":
                    if (gender == "Male")
                    {
                        settings.ShowGenderMale = true;
                        settings.ShowGenderFemale = false;
                        settings.ShowGenderOther = false;
                        settings.ShowGayOrienatation = true;
                    }
                    else if (gender == "Female")
                    {
                        settings.ShowGenderFemale = true;
                        settings.ShowGenderMale = false;
                        settings.ShowGenderOther = false;
                        settings.ShowLesbianOrienatation = true;
                    }
                    else if (gender == "Other")
                    {
                        settings.ShowGenderMale = true;
                        settings.ShowGenderFemale = true;
                        settings.ShowGenderOther = true;
                        settings.ShowStraightOrientation = true;
                        settings.ShowGayOrienatation = true;
                        settings.ShowLesbianOrienatation = true;
                        settings.ShowOtherOrienation = true;
                        settings.ShowBiOrientation = true;
                    }
                    break;
                // Gender is not consulted here; only female profiles are shown.
                case "Lesbian":
                    settings.ShowGenderFemale = true;
                    settings.ShowGenderMale = false;
                    settings.ShowGenderOther = false;
                    settings.ShowLesbianOrienatation = true;
                    break;
                // Male shows only females and Female shows only males, while Other shows all three
                // genders. Each case turns on the straight orientation flag.
                case "Straight":
                    if (gender == "Male")
                    {
                        settings.ShowGenderMale = false;
                        settings.ShowGenderFemale = true;
                        settings.ShowGenderOther = false;
                        settings.ShowStraightOrientation = true;
                    }
                    else if (gender == "Female")
                    {
                        settings.ShowGenderFemale = false;
                        settings.ShowGenderMale = true;
                        settings.ShowGenderOther = false;
                        settings.ShowStraightOrientation = true;
                    }
                    else if (gender == "Other")
                    {
                        settings.ShowGenderMale = true;
                        settings.ShowGenderFemale = true;
                        settings.ShowGenderOther = true;
                        settings.ShowStraightOrientation = true;
                    }
                    break;
                // All genders are shown. Straight and other orientation flags are not set here and
                // keep their stored values.
                case "Bi":
                    settings.ShowGenderFemale = true;
                    settings.ShowGenderMale = true;
                    settings.ShowGenderOther = true;
                    settings.ShowBiOrientation = true;
                    settings.ShowGayOrienatation = true;
                    settings.ShowLesbianOrienatation = true;
                    break;
                case "Other":
                    settings.ShowGenderFemale = true;
                    settings.ShowGenderMale = true;
                    settings.ShowGenderOther = true;
                    settings.ShowStraightOrientation = true;
                    settings.ShowGayOrienatation = true;
                    settings.ShowLesbianOrienatation = true;
                    settings.ShowOtherOrienation = true;
                    settings.ShowBiOrientation = true;
                    break;
                default:
                    break;
            }
            // CurrentRegion is derived from the current culture, so the unit choice follows the
            // device's regional settings.
            var currentRegion = System.Globalization.RegionInfo.CurrentRegion;
            settings.IsMetricSystemUsed = currentRegion.IsMetric;
            Xamarin.Forms.Application.Current.Properties["AppSettings"] = JsonConvert.SerializeObject(settings);
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Region Detected", new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Region", currentRegion.Name },
                    { "IsMetric", currentRegion.IsMetric.ToString()}
                });

            // Assigning the property only changes the in-memory dictionary; SavePropertiesAsync is
            // what persists it.
            await Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }
    }
}
