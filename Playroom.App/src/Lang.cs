namespace Playroom.App;

/// <summary>limba interfeței</summary>
public enum Lang { Ro, En }
