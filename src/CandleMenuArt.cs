using UnityEngine;

/// <summary>
/// Цвета тёплого интерфейса: слоновая кость текста и золото пламени.
/// </summary>
public static class CandleMenuArt
{
    public static readonly Color Ivory = new Color(1f, 0.95f, 0.84f);
    public static readonly Color Gold = new Color(1f, 0.76f, 0.3f);
}
