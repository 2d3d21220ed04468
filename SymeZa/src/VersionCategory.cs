/*
 * Groups VersionInfo entries under one VersionType for WPF binding. Checkboxes are collapsed
 * unless HasCheckbox is set.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace SymeZa
{
    public class VersionCategory : DependencyObject
    {
        public bool IsSelected { get; set; }
        public VersionType Name { get; set; }
        public ObservableCollection<VersionInfo> Versions { get; set; } = new ObservableCollection<VersionInfo>();

        public Visibility HasCheckbox { get; set; } = Visibility.Collapsed;
    }
}
