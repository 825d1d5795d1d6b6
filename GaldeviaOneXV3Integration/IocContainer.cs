/*
 * Builds, on first access, the Autofac container the integration resolves its services from. The
 * logger, call manager and call list are single instances, while each resolve of the headset
 * provider or softphone adaptor gives a new instance that the container does not dispose.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;

namespace GaldeviaOneXV3Integration
{
    [ExcludeFromCodeCoverage]
    public static class IocContainer
    {
        private static IContainer container = null;

        public static IContainer Container
        {
            get
            {
                // The container is built only while the field is null, so a container assigned
                // through the setter replaces all these registrations, and assigning null makes
                // the next read build a fresh one.
                if (container == null)
                {
                    var containerBuilder = new ContainerBuilder();
                    containerBuilder.RegisterType<Log>().As<ILogger>().SingleInstance();
                    containerBuilder.RegisterType<CallManager>().As<ICallManager>().SingleInstance();
                    containerBuilder.RegisterType<HeadsetProvider>().As<IHeadsetProvider>().ExternallyOwned();
                    containerBuilder.RegisterType<Calls>().As<ICalls>().SingleInstance();
                    containerBuilder.RegisterType<SoftphoneAdaptor>().As<ISoftphone>().ExternallyOwned();

                    container = containerBuilder.Build();
                }
                return container;
            }
            set
            {
                container = value;
            }
        }
    }
}
