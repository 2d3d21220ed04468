/*
 * Holds one selectable version entry: its name, VersionType, selection and checkbox visibility.
 */
using System.Windows;

namespace SymeZa
{
    public class VersionInfo : DependencyObject
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public VersionType VersionType { get; set; }
        public Visibility HasCheckbox { get; set; }
    }
}
