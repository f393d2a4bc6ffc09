// Starts the app as Android does (HostSetup) and keeps its main thread running, printing each page that
// comes on screen and each alert or action sheet, until stdin closes. A line typed answers the oldest
// alert or action sheet on screen with the button of that text.
using System;
using Xamarin.Forms.Internals;

namespace Ralsalio.AndroidHost
{
    static class Program
    {
        static void Main()
        {
            HostSetup.Start(page => Console.WriteLine("on screen: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")),
                dialog => Console.WriteLine(dialog is AlertArguments alert
                    ? $"alert: {alert.Title}: {alert.Message} [{alert.Accept}] [{alert.Cancel}]"
                    : $"action sheet: {((ActionSheetArguments)dialog).Title} [{string.Join("] [", ((ActionSheetArguments)dialog).Buttons)}] [{((ActionSheetArguments)dialog).Cancel}]"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (HostSetup.Dialogs.Count > 0)
                    HostSetup.Answer(line.Trim());
            }
        }
    }
}
