/*
 * Static holder for a Windsor container; Initialize must run before Resolve, because until then
 * Container is null.
 */
using Castle.Windsor;

namespace Belretec.Dalretro.Domain;

public static class IoC
{
    // container must be supplied from host environment 
    public static void Initialize(IWindsorContainer container)
    {
        Container = container;
    }

    public static IWindsorContainer Container { get; private set; }

    public static T Resolve<T>()
    {
        return Container.Resolve<T>();
    }
}
