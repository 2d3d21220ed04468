/*
 * The splash window binds to itself. VersionInfo has no change notification, so it is set before
 * InitializeComponent so that the XAML bindings see it when they first load.
 */
using item.Shared.OS;
using System.Windows;

namespace item.FenriVo.Wpf
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        #region Constructor

        public SplashScreen()
        {
            DataContext = this;
            VersionInfo = FenriVo.Application.VersionInfo;
            InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        public AssemblyHelper VersionInfo { get; private set; }

        #endregion Properties
    }
}
