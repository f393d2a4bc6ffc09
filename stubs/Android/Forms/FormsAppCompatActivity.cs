// Stands in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity, the activity that shows a
// Xamarin.Forms application. Nothing is drawn; like the renderers it tracks the pages on screen (the top
// modal page, else MainPage, and inside it the current page of a NavigationPage or TabbedPage, and the
// detail, with the flyout while presented, of a FlyoutPage). Whenever one of these changes it sends
// Disappearing to the pages that leave the screen and Appearing to those that come on it. For a view on a
// page on screen whose type has an [assembly: ExportRenderer], it creates that renderer and hands it the
// view; no other view gets a renderer. Alerts and action sheets stay on screen until the person answers
// them (Answer). Pausing the activity sends the application Sleep, resuming Resume; a configuration change
// tells it the device theme may have changed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        static readonly string[] screenProperties = { "MainPage", "CurrentPage", "Detail", "Flyout", "IsPresented" };
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        Application application;
        List<Page> onScreen = new List<Page>();
        bool paused;

        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        /// <summary>The pages on screen, outermost first; the last is the one the person looks at. Read it on the main thread.</summary>
        public IReadOnlyList<Page> PagesOnScreen => onScreen;

        /// <summary>Raised on the main thread for each page that comes on screen, after its Appearing.</summary>
        public event EventHandler<Page> PageAppeared;

        /// <summary>The alerts and action sheets on screen (AlertArguments, ActionSheetArguments), oldest first.</summary>
        public List<object> DialogsOnScreen { get; } = new List<object>();

        /// <summary>Raised on the main thread for each alert or action sheet that comes on screen.</summary>
        public event EventHandler<object> DialogShown;

        /// <summary>The person taps a button of the oldest dialog on screen: an alert's accept or cancel text, or an action sheet's button.</summary>
        public void Answer(string button)
        {
            var dialog = DialogsOnScreen[0];
            DialogsOnScreen.RemoveAt(0);
            if (dialog is AlertArguments alert)
                alert.SetResult(button == alert.Accept);
            else
                ((ActionSheetArguments)dialog).SetResult(button);
        }

        void ShowDialog(object dialog)
        {
            DialogsOnScreen.Add(dialog);
            DialogShown?.Invoke(this, dialog);
        }

        protected void LoadApplication(Application application)
        {
            this.application = Application.Current = application;
            application.PropertyChanged += OnScreenPropertyChanged;
            application.ModalPushed += (sender, e) => Refresh();
            application.ModalPopped += (sender, e) => Refresh();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => ShowDialog(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => ShowDialog(sheet));
            application.SendStart();
            // Modal pages pushed before the activity showed MainPage are pushed over it after.
            ShowPages(application.MainPage);
            Refresh();
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            if (!paused)
                return;
            paused = false;
            application?.SendResume();
        }

        /// <summary>A configuration change, such as the person switching the device theme, reaches the application as a theme change.</summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            application?.TriggerThemeChanged(new AppThemeChangedEventArgs(application.RequestedTheme));
        }

        void OnScreenPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (screenProperties.Contains(e.PropertyName))
                Refresh();
        }

        // As after a renderer's layout pass, the change shows once the current main-thread work is done.
        void Refresh() => Device.BeginInvokeOnMainThread(() =>
        {
            var modals = application.NavigationProxy.ModalStack;
            ShowPages(modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage);
        });

        void ShowPages(Page top)
        {
            var pages = new List<Page>();
            AddOnScreen(pages, top);
            var left = onScreen.Except(pages).Reverse().ToList();
            var came = pages.Except(onScreen).ToList();
            onScreen = pages;
            foreach (var page in left)
            {
                page.PropertyChanged -= OnScreenPropertyChanged;
                page.DescendantAdded -= OnDescendantAdded;
                page.SendDisappearing();
            }
            // Xamarin.Forms hands Appearing on to a container's current page, whose Appearing may change
            // what is on screen, so every page that comes is watched before any appears.
            // Like a page renderer, showing a page enables its platform, so its alerts and action sheets show.
            foreach (var page in came)
            {
                page.PropertyChanged += OnScreenPropertyChanged;
                page.IsPlatformEnabled = true;
            }
            foreach (var page in came)
            {
                page.SendAppearing();
                if (!(page is IPageContainer<Page> || page is FlyoutPage))
                {
                    page.DescendantAdded += OnDescendantAdded;
                    foreach (var element in page.Descendants())
                        Render(element);
                }
                PageAppeared?.Invoke(this, page);
            }
        }

        static void AddOnScreen(List<Page> pages, Page page)
        {
            if (page == null)
                return;
            pages.Add(page);
            if (page is IPageContainer<Page> container)
                AddOnScreen(pages, container.CurrentPage);
            if (page is FlyoutPage flyoutPage)
            {
                if (flyoutPage.IsPresented)
                    AddOnScreen(pages, flyoutPage.Flyout);
                AddOnScreen(pages, flyoutPage.Detail);
            }
        }

        void OnDescendantAdded(object sender, ElementEventArgs e) => Render(e.Element);

        void Render(Element element)
        {
            if (element is VisualElement view && !renderers.TryGetValue(view, out _) && Registrar.Registered.GetHandlerType(view.GetType()) != null)
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(view, this);
                renderers.Add(view, renderer);
                renderer.SetElement(view);
            }
        }
    }
}
