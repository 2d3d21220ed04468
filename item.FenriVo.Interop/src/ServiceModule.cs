/*
 * Registers ServiceInterface with Ninject as the single shared instance returned for every
 * IServiceInterface request.
 */
using item.FenriVo.Services;
using Ninject.Modules;

namespace item.FenriVo.Interop
{
    public class ServiceModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IServiceInterface>().To<ServiceInterface>().InSingletonScope();
        }
    }
}
