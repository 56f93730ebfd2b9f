using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Playroom.App.Views;

// Ecran fără peer de automatizare: cititorul de ecran vede doar ce e înăuntru.
public class QuietUserControl : UserControl
{
    protected override AutomationPeer? OnCreateAutomationPeer() => null;
}
