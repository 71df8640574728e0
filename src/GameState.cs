/// <summary>
/// Состояния забега. MainMenu и Ready — один и тот же стартовый экран.
/// </summary>
public enum GameState
{
    Ready,
    MainMenu = Ready,
    Playing,
    Won,
    Lost
}
