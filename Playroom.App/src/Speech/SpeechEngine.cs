using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace Playroom.App.Speech;

/// <summary>
/// Vorbește prin cititorul de ecran care rulează: o notificare UI Automation pe fereastra activă.
/// </summary>
public static class SpeechEngine
{
    /// <summary>
    /// With interrupt, what is being said is cut off; otherwise the text is queued after it.
    /// </summary>
    public static void Say(string text, bool interrupt)
    {
        var app = Application.Current;
        var window = app?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app?.MainWindow;
        if (window is null) return;
        var peer = UIElementAutomationPeer.FromElement(window) ?? UIElementAutomationPeer.CreatePeerForElement(window);
        peer?.RaiseNotificationEvent(AutomationNotificationKind.Other,
            interrupt ? AutomationNotificationProcessing.ImportantMostRecent : AutomationNotificationProcessing.All,
            text, "Playroom");
    }
}
