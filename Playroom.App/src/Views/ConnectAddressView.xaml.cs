/*
 * Builds a small screen with a title, a hint and an address box filled with a default value;
 * Connect passes the trimmed address to one callback and Back calls the other.
 */
namespace Playroom.App.Views;

// Ecran cu text: o mică casetă editabilă pentru adresa server-ului.

public partial class ConnectAddressView : QuietUserControl
{
    public ConnectAddressView(string title, string hint, string defaultAddress,
        Action<string> onConnect, Action onBack)
    {
        InitializeComponent();
        Title.Text = title;
        Hint.Text = hint;
        Address.Text = defaultAddress;

        ConnectButton.Click += (_, _) =>
        {
            var value = Address.Text.Trim();
            // Blank or whitespace-only input is ignored, so onConnect never receives an empty
            // string.
            if (value.Length > 0) onConnect(value);
        };
        BackButton.Click += (_, _) => onBack();

        Loaded += (_, _) =>
        {
            Address.Focus();
            Address.CaretIndex = Address.Text.Length;
        };
    }
}
