/*
 * Holds the application's Autofac container in a settable static property.
 */
using Autofac;

namespace Ralsalio.IoC
{
    public static class AppContainer
    {
        public static IContainer Container { get; set; }
    }
}
