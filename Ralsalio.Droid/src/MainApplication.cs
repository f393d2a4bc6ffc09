/*
 * Android creates this application class before any activity. Initializing CrossCurrentActivity
 * here lets it track the foreground activity from process start.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Plugin.CurrentActivity;

namespace Ralsalio.Droid
{
	//You can specify additional application information in this attribute
	[Application(Debuggable=false)]

    public class MainApplication : Application
	{
		/// <summary>
		/// Xamarin.Android needs this JNI handle constructor to create the managed instance.
		/// </summary>
		public MainApplication(IntPtr handle, JniHandleOwnership transer) : base (handle, transer)
		{
		}



		public override void OnCreate()
		{
			base.OnCreate();
			CrossCurrentActivity.Current.Init(this);
		}
	}
}
