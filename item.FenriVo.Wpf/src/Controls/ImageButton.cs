/*
 * Button subclass that adds three bindable values: a Path shape used as the image, a caption
 * string, and a connect flag. The class only registers and exposes these values and has no logic
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace item.FenriVo.Wpf.Controls;

public class ImageButton : Button
{
    #region Properties

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageButton));

    public static readonly DependencyProperty IsConnectButtonProperty = DependencyProperty.Register("IsConnectButton", typeof(bool), typeof(ImageButton));

    public Path Image
    {
        get { return (Path)GetValue(ImageProperty); }
        set { SetValue(ImageProperty, value); }
    }

    public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(Path), typeof(ImageButton));

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    public bool IsConnectButton
    {
        get { return (bool)GetValue(IsConnectButtonProperty); }
        set { SetValue(IsConnectButtonProperty, value); }
    }

    #endregion
}
