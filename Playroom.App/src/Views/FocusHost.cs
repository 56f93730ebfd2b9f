using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Playroom.App.Views;

// Gazdă focalizabilă, fără peer de automatizare.
public class FocusHost : ContentControl
{
    public FocusHost() { Focusable = true; IsTabStop = true; }
    /// <summary>
    /// Returning null gives this host no automation peer, so it takes keyboard focus without being
    /// exposed to screen readers.
    /// </summary>
    protected override AutomationPeer? OnCreateAutomationPeer() => null;
}
