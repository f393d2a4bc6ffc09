// Starts the app as Android does (HostSetup) and keeps its main thread running, printing each page that
// comes on screen, until stdin closes.
using System;

namespace Ralsalio.AndroidHost
{
    static class Program
    {
        static void Main()
        {
            HostSetup.Start(page => Console.WriteLine("on screen: " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"")));
            while (Console.In.Read() >= 0)
            {
            }
        }
    }
}
