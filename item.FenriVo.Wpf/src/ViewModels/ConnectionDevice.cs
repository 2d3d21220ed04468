/*
 * Holds the display state of one selectable COM connection: its name, device type, image,
 * selection flag and connection status. Setting ConnectionStatus passes through the overridden
 * OnPropertyChanged, which picks one of three shared translated strings and assigns it to
 * ConnectionText before the status change is forwarded to the base class. Because the constructor
 * sets the status to OFFLINE, every new instance starts with the offline text already in place.
 * IsConnected is stored and notified on its own; nothing in this class keeps it in step with
 * ConnectionStatus.
 */
using System.Linq.Expressions;

using item.EvsaLin;

using item.FenriVo.Services;
using item.FenriVo.Translation;

using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels;

/// <summary>
/// Configuration to establish a connection between this tool and a COM device
/// </summary>
public class ConnectionDevice : ViewModel
{
    // Static values to load translations only once
    private static TranslatedString _translatedOfflineText =
        new TranslatedString("Text_ConnectionStatus_Offline");

    /// <summary>
    /// Static, so all instances share these three translated strings, and ConnectionText is always
    /// one of these same instances.
    /// </summary>
    private static TranslatedString _translatedConnectText =
        new TranslatedString("Text_ConnectionStatus_EstablishConnection");

    private static TranslatedString _translatedConnectedText =
        new TranslatedString("Text_ConnectionStatus_Connected");

    // Properties
    private TranslatedString _name;
    private ComDeviceType _type;
    private object? _image;
    private TranslatedString _connectionText;
    private bool _isConnected;
    private ComStatus _ConnectionStatus;
    private bool _IsSelected;

    /// <summary>
    /// The display name for the connection
    /// </summary>
    public TranslatedString Name
    {
        get => _name;
        // Name and Image have plain setters that raise no change notification, so bindings only
        // see the value they held when first read.
        set => _name = value;
    }

    /// <summary>
    /// The type of the device to connect to
    /// </summary>
    public ComDeviceType Type
    {
        get => _type;
        // Private setter, so the device type is fixed by the constructor.
        private set
        {
            _type = value;
            OnPropertyChanged(() => Type);
        }
    }

    /// <summary>
    /// The image source representing this connection type
    /// </summary>
    public object? Image
    {
        get => _image;
        set => _image = value;
    }

    /// <summary>
    /// Gets the connection status as text.
    /// </summary>
    /// <value>The connection text.</value>
    public TranslatedString ConnectionText
    {
        get => _connectionText;
        set
        {
            _connectionText = value;
            OnPropertyChanged(() => ConnectionText);
        }
    }

    public bool IsConnected
    {
        get => _isConnected;
        set
        {
            _isConnected = value;
            OnPropertyChanged(() => IsConnected);
        }
    }

    public ComStatus ConnectionStatus
    {
        get => _ConnectionStatus;
        set
        {
            _ConnectionStatus = value;
            OnPropertyChanged(() => ConnectionStatus);
        }
    }

    public bool IsSelected
    {
        get => _IsSelected;
        set
        {
            _IsSelected = value;
            OnPropertyChanged(() => IsSelected);
        }
    }

    public ConnectionDevice(TranslatedString connectionName, ComDeviceType connectionType, object? imageSource)
    {
        Name = connectionName;
        Type = connectionType;
        // Assigned through the setter rather than the field so that the status-to-text mapping
        // runs and ConnectionText is not left unset.
        ConnectionStatus = ComStatus.OFFLINE;
        Image = imageSource;
    }

    protected override void OnPropertyChanged(PropertyName property)
    {
        // Setting ConnectionText below re-enters this method with a different property name, so
        // this check stops the mapping from running again.
        if (property.Equals(() => ConnectionStatus))
        {
            switch (ConnectionStatus)
            {
                case ComStatus.OFFLINE:
                    ConnectionText = _translatedOfflineText;
                    break;
                case ComStatus.TRYCONNECTION:
                    ConnectionText = _translatedConnectText;
                    break;
                case ComStatus.CONNECTED:
                    ConnectionText = _translatedConnectedText;
                    break;
                // Any other ComStatus value leaves ConnectionText at its previous text.
                default:
                    break;
            }
        }

        // Called after ConnectionText has been updated, so listeners to ConnectionStatus already
        // see the matching text.
        base.OnPropertyChanged(property);
    }
}
