/*
 * Switches between start, HUD, win and lose panels to follow GameManager's state, and mirrors the
 * flame's normalized value into a slider and a percentage label. Awake fills every unassigned
 * reference by searching descendants by name, Start subscribes to StateChanged and applies the
 * current state at once, and Update polls the flame each frame. Each use of a reference is
 * null-checked, so a missing object is skipped instead of throwing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public sealed class CandleUIController : MonoBehaviour
{
    [Header("Ссылки (если пусто — ищется по имени дочернего объекта)")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject hudPanel;
    [SerializeField] private GameObject winPanel;
    [SerializeField] private GameObject losePanel;
    [SerializeField] private Slider flameSlider;
    [SerializeField] private TMP_Text flameLabel;
    [SerializeField] private Button playButton;
    [SerializeField] private Button winRestartButton;
    [SerializeField] private Button loseRestartButton;

    [SerializeField] private CandleFlame flame;

    [Header("После победы")]
    [Tooltip("Сцена, которая грузится по кнопке на экране победы. Game = начало игры.")]
    [SerializeField] private string firstLevelScene = "Game";

    private void Awake()
    {
        if (startPanel == null)  startPanel = FindChild("StartPanel");
        if (hudPanel == null)    hudPanel = FindChild("HUD");
        if (flameLabel == null)  flameLabel = FindChild<TMP_Text>("FlameLabel");
        if (winPanel == null)    winPanel = FindChild("WinPanel");
        if (losePanel == null)   losePanel = FindChild("LosePanel");
        // Unlike the other fields, the slider falls back to the first Slider found among the
        // children, not to a named one.
        if (flameSlider == null) flameSlider = GetComponentInChildren<Slider>(true);
        if (playButton == null)  playButton = FindChild<Button>("PlayButton");
        if (winRestartButton == null)  winRestartButton = FindChild<Button>("WinRestartButton");
        if (loseRestartButton == null) loseRestartButton = FindChild<Button>("LoseRestartButton");
    }

    private void Start()
    {
        if (flame == null)
        {
            flame = FindFirstObjectByType<CandleFlame>();
        }

        if (GameManager.Instance != null)
        {
            GameManager.Instance.StateChanged += OnStateChanged;
            // Applying the current state immediately makes the right panel visible before any
            // change event fires.
            OnStateChanged(GameManager.Instance.State);
        }

        if (playButton != null)
        {
            // Instance is read when the button is clicked, and the null-conditional call skips
            // StartGame if none exists then.
            playButton.onClick.AddListener(() => GameManager.Instance?.StartGame());
        }
        // После победы прогресс по уровням стирается:
        // игрок начинает с самой первой сцены.
        if (winRestartButton != null)
        {
            winRestartButton.onClick.AddListener(() =>
            {
                // timeScale is global and survives scene loads, so it is reset before the first
                // scene is loaded again.
                Time.timeScale = 1f;
                GameManager.ResetRun();
                SceneManager.LoadScene(firstLevelScene);
            });
        }
        if (loseRestartButton != null)
        {
            loseRestartButton.onClick.AddListener(() => GameManager.Instance?.Restart());
        }
    }

    private void Update()
    {
        if (flameSlider != null && flame != null)
        {
            flameSlider.value = flame.Normalized;
        }

        if (flameLabel != null && flame != null)
        {
            // Rounding up keeps any remaining flame visible: 0.001 shows 1%, and 0% appears only
            // when the flame is fully out.
            flameLabel.text = Mathf.CeilToInt(flame.Normalized * 100f) + "%";
        }
    }

    private void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.StateChanged -= OnStateChanged;
        }
    }

    /// <summary>
    /// Each panel is shown only for its own state, so a state matching none of the four hides them
    /// all.
    /// </summary>
    private void OnStateChanged(GameState state)
    {
        if (startPanel != null) startPanel.SetActive(state == GameState.Ready);
        if (hudPanel != null) hudPanel.SetActive(state == GameState.Playing);
        if (winPanel != null) winPanel.SetActive(state == GameState.Won);
        if (losePanel != null) losePanel.SetActive(state == GameState.Lost);
    }

    private GameObject FindChild(string name)
    {
        var t = FindDescendant(name);
        return t != null ? t.gameObject : null;
    }

    private Transform FindDescendant(string name)
    {
        // Includes inactive objects and this object's own transform; the first name match wins,
        // and null is returned when none matches.
        foreach (var t in GetComponentsInChildren<Transform>(true))
        {
            if (t.name == name) return t;
        }
        return null;
    }

    private T FindChild<T>(string name) where T : Component
    {
        var t = FindDescendant(name);
        // Also yields null when the named object exists but lacks a component of type T.
        return t != null ? t.GetComponent<T>() : null;
    }
}
