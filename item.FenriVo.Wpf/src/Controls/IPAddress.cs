/*
 * Edits a dotted four-part address as four byte properties that stay in step with a shared
 * StringData object, whose Value string holds the text. Byte4 is the first part and Byte1 the
 * last. Setting a new Value, or a reported Value change on it, splits the text into the bytes, and
 * any byte change joins the four back into the string. The _isUpdating flag breaks the loop that
 * each direction would otherwise start in the other.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using item.FenriVo.Models.DataObjects;

namespace item.FenriVo.Wpf.Controls;

public class IPAddress : Control
{
    #region Fields

    /// <summary>
    /// True while either sync method is writing, so the other method, reached through the change
    /// callbacks, returns at once. It is reset in finally so an exception cannot leave syncing
    /// switched off.
    /// </summary>
    private bool _isUpdating;

    #endregion

    #region DependencyProperties

    /// <summary>
    /// UpdateString writes into this same object's Value property, so whoever holds the StringData
    /// sees the edits made here.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(StringData), typeof(IPAddress), new FrameworkPropertyMetadata(ValueChanged));

    /// <summary>
    /// All four byte properties share ByteChanged, so a change to any one of them rewrites the
    /// whole string.
    /// </summary>
    public static readonly DependencyProperty Byte1Property = DependencyProperty.Register("Byte1", typeof(byte), typeof(IPAddress), new FrameworkPropertyMetadata(ByteChanged));

    public static readonly DependencyProperty Byte2Property = DependencyProperty.Register("Byte2", typeof(byte), typeof(IPAddress), new FrameworkPropertyMetadata(ByteChanged));

    public static readonly DependencyProperty Byte3Property = DependencyProperty.Register("Byte3", typeof(byte), typeof(IPAddress), new FrameworkPropertyMetadata(ByteChanged));

    public static readonly DependencyProperty Byte4Property = DependencyProperty.Register("Byte4", typeof(byte), typeof(IPAddress), new FrameworkPropertyMetadata(ByteChanged));

    #endregion

    #region Properties

    public StringData Value
    {
        get { return (StringData)GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    public byte Byte1
    {
        get { return (byte)GetValue(Byte1Property); }
        set { SetValue(Byte1Property, value); }
    }

    public byte Byte2
    {
        get { return (byte)GetValue(Byte2Property); }
        set { SetValue(Byte2Property, value); }
    }

    public byte Byte3
    {
        get { return (byte)GetValue(Byte3Property); }
        set { SetValue(Byte3Property, value); }
    }

    public byte Byte4
    {
        get { return (byte)GetValue(Byte4Property); }
        set { SetValue(Byte4Property, value); }
    }

    #endregion

    #region Overrides

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        UpdateBytes();
    }

    #endregion

    #region Private Methods

    private void UpdateString()
    {
        // With no Value object there is nowhere to write, so byte edits then live only in the byte
        // properties.
        if (!_isUpdating && Value!=null)
        {
            try
            {
                _isUpdating = true;
                // Parts are joined in reverse property order: Byte4 192, Byte3 168, Byte2 0 and
                // Byte1 1 give 192.168.0.1.
                Value.Value = string.Join(".", Byte4, Byte3, Byte2, Byte1);
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }

    private void UpdateBytes()
    {
        if (!_isUpdating)
        {
            try
            {
                _isUpdating = true;
                if (Value?.Value != null)
                {
                    string[] splitValues = Value.Value.Split('.');
                    // Text that does not split into exactly four numbers from 0 to 255, such as a
                    // half-typed address, leaves the bytes unchanged.
                    if (splitValues.Length == 4
                        && byte.TryParse(splitValues[3], out byte byte1) && byte.TryParse(splitValues[2], out byte byte2)
                        && byte.TryParse(splitValues[1], out byte byte3) && byte.TryParse(splitValues[0], out byte byte4))
                    {
                        Byte1 = byte1;
                        Byte2 = byte2;
                        Byte3 = byte3;
                        Byte4 = byte4;
                    }
                }
                else
                {
                    // A missing Value object or a null string clears all four bytes to zero.
                    Byte1 = 0;
                    Byte2 = 0;
                    Byte3 = 0;
                    Byte4 = 0;
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }

    #endregion
    #region CallBacks

    private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        IPAddress updatingIpAddress = d as IPAddress;
        StringData oldValue = e.OldValue as StringData;

        // The PropertyChanged subscription moves from the old object to the new one, so only the
        // current StringData drives the bytes and the old one no longer holds a handler on this
        // control.
        if (oldValue != null)
        {
            oldValue.PropertyChanged -= updatingIpAddress.ValuePropertyChanged;
        }

        StringData newValue = e.NewValue as StringData;

        if (newValue != null)
        {
            newValue.PropertyChanged += updatingIpAddress.ValuePropertyChanged;
        }

        updatingIpAddress.UpdateBytes();
    }

    private static void ByteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        IPAddress updatingIpAddress = d as IPAddress;

        if (updatingIpAddress != null)
        {
            updatingIpAddress.UpdateString();
        }
    }

    private void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only a change reported for the Value property triggers a resync; other notifications are
        // ignored.
        if (e.PropertyName == "Value")
        {
            UpdateBytes();
        }
    }

    #endregion
}
