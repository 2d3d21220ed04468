/*
 * Code-behind for the main window; construction only loads its XAML content.
 */
using System.Windows;

namespace item.FenriVo.Wpf
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
