namespace Playroom.App.Speech;

/// <summary>ce motor de vorbit cere cititorul de ecran</summary>
public enum OutputEngine { Nvda, Jaws, Narrator, None }
