/*
 * Shows the shared AdMobView on Android as a Google Mobile Ads banner. When a new element arrives
 * and there is no native control yet, it builds an AdView sized as a smart banner that fills its
 * parent. It starts loading an ad before handing the view to Forms as the native control.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Gms.Ads;
using Ralsalio;
using Ralsalio.Views.Common;
using Ralsalio.Droid;


[assembly: ExportRenderer(typeof(AdMobView), typeof(AdMobViewRenderer))]

namespace Ralsalio.Droid
{
    public class AdMobViewRenderer : ViewRenderer<AdMobView, Android.Gms.Ads.AdView>
    {
        public AdMobViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<AdMobView> e)
        {
            base.OnElementChanged(e);

            // The Control check stops a reused renderer from building and loading a second banner
            // when the element is swapped.
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(CreateAdView());
            }
        }

        AdView CreateAdView()
        {
            var adView = new AdView(Context);
            adView.AdSize = AdSize.SmartBanner;
            adView.AdUnitId = "YOUR_ADMOB_AD_UNIT_ID";

            adView.LayoutParameters = new LinearLayout.LayoutParams(

                ViewGroup.LayoutParams.FillParent,
                ViewGroup.LayoutParams.FillParent);

            // Loading starts as soon as the view is built, before Forms attaches it to the layout.
            adView.LoadAd(new AdRequest.Builder().Build());

            return adView;
        }
    }
}
