/*
 * Control with no members beyond an empty constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace item.FenriVo.Wpf.Controls
{
    public class NumericTextBlock : Control
    {
        #region Ctor
        public NumericTextBlock()
        {
        } 
        #endregion
    }
}
