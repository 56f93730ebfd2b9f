namespace Playroom.App.Views;

// Autentificarea: nume și parolă; soclul cere cookie-ul de sesiune pe care îl dă serverul.

public partial class SignInView : QuietUserControl
{
    public SignInView(Func<string, string, Task> onSignIn, Action onBack)
    {
        InitializeComponent();

        SignInButton.Click += async (_, _) =>
        {
            var name = UserName.Text.Trim();
            // A blank name does nothing, as a blank address does on the address screen.
            if (name.Length > 0) await onSignIn(name, Password.Password);
        };
        BackButton.Click += (_, _) => onBack();
        Loaded += (_, _) => UserName.Focus();
    }
}
