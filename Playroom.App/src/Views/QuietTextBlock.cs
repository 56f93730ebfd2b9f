using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Playroom.App.Views;

// Text vizibil, dar nu și pentru cititorul de ecran; îl spune cine afișează ecranul.
public class QuietTextBlock : TextBlock
{
    protected override AutomationPeer? OnCreateAutomationPeer() => null;
}
