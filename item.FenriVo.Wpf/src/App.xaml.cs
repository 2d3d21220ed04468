using item.FenriVo.Interop;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using item.FenriVo.Wpf;
using item.Shared.OS;
using Ninject;
using System.Windows;
using TriniDat.AFW.Wpf;

namespace item.FenriVo
{
    /// <summary>
    /// The program's start: translation, app resources, the GUI dispatcher, the kernel, the splash
    /// screen and the main window with its view model, in the order the view models need them.
    /// </summary>
    public partial class Application : System.Windows.Application
    {
        private static IKernel _kernel;
        private static ResourceDictionary _helpResources;

        public Application()
        {
            // Before the app resources load (InitializeComponent), since texts translate through it.
            TranslationEngine.Initialize();
        }

        /// <summary>
        /// The GUI dispatcher the services post to; hides the WPF one of the same name.
        /// </summary>
        public static new IGuiDispatcher Dispatcher { get; private set; }

        public static AssemblyHelper VersionInfo { get; private set; }

        public static T Create<T>()
        {
            return _kernel.Get<T>();
        }

        /// <summary>
        /// Swaps the help documents of the language in, in place of the ones loaded before.
        /// </summary>
        public static void LoadHelpResources(string languageCode)
        {
            var dictionaries = Current.Resources.MergedDictionaries;
            if (_helpResources != null)
            {
                dictionaries.Remove(_helpResources);
            }
            _helpResources = TranslationEngine.LoadHelpResources(languageCode);
            dictionaries.Add(_helpResources);
        }

        /// <summary>
        /// Asked before the drive is moved or enabled; Accept goes on. The user may disable it.
        /// </summary>
        public static MessageResult ShowMovementWarning()
        {
            return Message.Show("Warning_Movement", "Title_Caution", MessageButton.OKCancel, true);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The kernel hands this dispatcher on, so it is set before the kernel loads.
            Dispatcher = new WpfDispatcher(base.Dispatcher);
            VersionInfo = new AssemblyHelper();

            var splashScreen = new Wpf.SplashScreen();
            splashScreen.Show();

            _kernel = new StandardKernel(new WpfModule(), new ServiceModule());

            // The main view model hooks the main window's Closing, so the window manager knows it first.
            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            WindowManager.Instance.MainWindow = mainWindow;
            mainWindow.DataContext = Create<MainViewModel>();
            mainWindow.Show();

            splashScreen.Close();
        }
    }
}
