using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Состояние забега: старт, игра, победа, поражение. Один на сцену.
/// </summary>
public sealed class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    /// <summary>
    /// Забег идёт: сцена, загруженная во время него (следующий уровень, рестарт), сразу в игре.
    /// </summary>
    private static bool runInProgress;

    public GameState State { get; private set; } = GameState.Ready;
    public event Action<GameState> StateChanged;

    private void Awake()
    {
        Instance = this;
        if (runInProgress) State = GameState.Playing;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Следующая загрузка первого уровня откроется на стартовом экране.
    /// </summary>
    public static void ResetRun()
    {
        runInProgress = false;
    }

    public void StartGame()
    {
        if (State != GameState.Ready) return;
        runInProgress = true;
        Time.timeScale = 1f;
        SetState(GameState.Playing);
    }

    public void Win()
    {
        End(GameState.Won);
    }

    public void Lose()
    {
        End(GameState.Lost);
    }

    // Победа и поражение останавливают время.
    private void End(GameState state)
    {
        if (State != GameState.Playing) return;
        Time.timeScale = 0f;
        SetState(state);
    }

    public void Restart()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void SetState(GameState state)
    {
        State = state;
        StateChanged?.Invoke(state);
    }
}
