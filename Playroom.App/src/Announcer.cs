using Playroom.App.Speech;

namespace Playroom.App;

/// <summary>Ce spun ecranele; vorbește prin SpeechEngine.</summary>
public sealed class Announcer
{
    public void Announce(string text, bool interrupt) => SpeechEngine.Say(text, interrupt);
}
