using UnityEngine;
using UnityEngine.InputSystem;

public sealed class TempStartOnKey : MonoBehaviour
{
    private void Update()
    {
        if (GameManager.Instance == null)
            return;

        // На главном экране любая клавиша запускает игру
        if (GameManager.Instance.State == GameState.MainMenu && KeyboardAnyKey())
        {
            GameManager.Instance.StartGame();
            return;
        }

        // На экране конца игры клавиша R начинает этот же уровень заново
        if (GameManager.Instance.State == GameState.Won
            || GameManager.Instance.State == GameState.Lost)
        {
            // Restart fires only on the frame R goes down, and only after a win or a loss.
            if (Keyboard.current != null
                && Keyboard.current.rKey.wasPressedThisFrame)
            {
                GameManager.Instance.Restart();
            }
        }
    }

    /// <summary>
    /// Counts a new press only, and returns false when no keyboard is present.
    /// </summary>
    private static bool KeyboardAnyKey()
    {
        Keyboard keyboard = Keyboard.current;
        return keyboard != null && keyboard.anyKey.wasPressedThisFrame;
    }
}
