/*
 * Builds the Autofac dependency container. CreateContainer fills a ContainerBuilder through the
 * overridable RegisterDependencies and then builds it. Services are registered as single
 * instances, so every resolve of an interface shares one object. View models keep Autofac's
 * default per-dependency lifetime, so each resolve creates a new instance. Some view models are
 * exposed only by their concrete type and must be resolved that way.
 */
using Ralsalio.Custom;
using Ralsalio.Interfaces;
using Ralsalio.Interfaces.Chat;
using Ralsalio.Models;
using Ralsalio.Services;
using Ralsalio.Services.Authentication;
using Ralsalio.ViewModels;
using Autofac;
using Ralsalio.Services.Chat;
using Ralsalio.Interfaces.Authentication;

namespace Ralsalio.IoC
{
    public class AppSetup
    {
        public IContainer CreateContainer()
        {
            var builder = new ContainerBuilder();
            RegisterDependencies(builder);
            return builder.Build();
        }

        /// <summary>
        /// Subclasses can override this to change registrations. In Autofac, a later registration
        /// for the same interface becomes its default.
        /// </summary>
        protected virtual void RegisterDependencies(ContainerBuilder builder)
        {
            //Register services
            builder.RegisterType<FileService>().As<IFileService>().SingleInstance();
            builder.RegisterType<LoginService>().As<ILoginService>().SingleInstance();
            builder.RegisterType<MessagingService>().As<IMessagingService>().SingleInstance();
            builder.RegisterType<ProfileService>().As<IProfileService>().SingleInstance();
            builder.RegisterType<ChatServices>().As<IChatServices>().SingleInstance();
            builder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            builder.RegisterType<B2CAuthenticationService>().As<IB2CAuthenticationService>().SingleInstance();

            //ViewModels
            builder.RegisterType<CarouselViewModel>();
            // ChatViewModel has no As, so it resolves only by its concrete type, like
            // CarouselViewModel and SamplesViewModel.
            builder.RegisterType<ChatViewModel>();
            builder.RegisterType<MessagesViewModel>().As<IMessagesViewModel>();
            builder.RegisterType<MessageViewModel>().As<IMessageViewModel>();

            // Sample is served as ISampleService per dependency, so each resolve creates a new
            // Sample.
            builder.RegisterType<Sample>().As<ISampleService>();
            builder.RegisterType<SampleCategoryViewModel>().As<ISampleCategoryViewModel>();
            builder.RegisterType<SamplesViewModel>();
            builder.RegisterType<UserListViewModel>().As<IUserListViewModel>();
        }
    }
}
