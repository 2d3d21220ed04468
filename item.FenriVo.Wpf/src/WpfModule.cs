/*
 * Ninject registrations for the UI layer. Application.Dispatcher is read once, when Load runs, and
 * bound as a constant, so it must already be set by then. MessageModel, Options and MotorSettings
 * each get one shared instance per kernel.
 */
using item.FenriVo.Services;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.InitialOperationNew;
using Ninject.Modules;

namespace item.FenriVo.Wpf
{
    public class WpfModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IGuiDispatcher>().ToConstant<IGuiDispatcher>(Application.Dispatcher);

            Bind<MessageModel>().ToSelf().InSingletonScope();
            Bind<Options>().ToSelf().InSingletonScope();
            Bind<MotorSettings>().ToSelf().InSingletonScope();
        }
    }
}
