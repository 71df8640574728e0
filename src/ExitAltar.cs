using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Алтарь выхода. На краю уровня есть Trigger-коллайдер — когда Её касается,
/// свеча завершает уровень. Если nextSceneName пуст — это победа (на финале).
/// Иначе — загружается следующий уровень.
/// Следующая сцена задаётся в Inspector, без переписывания.
/// </summary>
public class ExitAltar : MonoBehaviour
{
    [Tooltip("Если пусто — алтарь даёт победу. Если указано имя сцены — грузит её.")]
    [SerializeField] private string nextSceneName;

    /// <summary>
    /// Only a CandleFlame on the touching collider or a parent counts. The touch is logged and
    /// ignored unless play is running and the flame is above zero.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        CandleFlame flame = other.GetComponentInParent<CandleFlame>();
        if (flame == null) return;

        if (GameManager.Instance == null)
        {
            Debug.LogWarning("[ExitAltar] Касание, но GameManager не найден", this);
            return;
        }
        if (GameManager.Instance.State != GameState.Playing)
        {
            Debug.LogWarning($"[ExitAltar] Касание, но состояние {GameManager.Instance.State} (нужно Playing)", this);
            return;
        }
        if (flame.Value <= 0f)
        {
            Debug.LogWarning("[ExitAltar] Касание, но пламя = 0", this);
            return;
        }

        // A non-empty name loads that scene, which must be in the build. A null or empty name wins
        // the game.
        if (!string.IsNullOrEmpty(nextSceneName))
        {
            Debug.Log($"[ExitAltar] Переход на сцену: {nextSceneName}", this);
            SceneManager.LoadScene(nextSceneName);
        }
        else
        {
            Debug.Log("[ExitAltar] Финальный алтарь — победа!", this);
            GameManager.Instance.Win();
        }
    }
}
