/*
 * Builds a Russian-language presentation layer over the candle game: an overlay with help, pause
 * and settings pages, a HUD line with journey progress and wax count, short messages when the
 * flame value jumps, and run statistics on a win or loss. Start finds the flame, the exit and the
 * wax pickups, caches the named UI children, wires the buttons and subscribes to GameManager state
 * changes; Update then reads the flame every frame. Open and Close share the paused flag, which
 * records whether Open froze Time.timeScale so that Close and OnDestroy can restore it. A
 * "-candleCapture <folder>" argument runs a scripted screenshot sequence and quits.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Тёплый «ламповый» интерфейс поверх уже готовой логики Candle: помощь, пауза,
// настройки, русский HUD, тревожные подсказки и финал. Все части расчётов и
// геймплей берутся из CandleFlame/GameManager без копии логики.
public sealed class CandlePresentation : MonoBehaviour
{
    /// <summary>
    /// Static, so other code can read it without a reference; it is loaded from PlayerPrefs in
    /// Start and flipped by MotionButton.
    /// </summary>
    public static bool ReducedMotion { get; private set; }
    private CandleFlame flame; private GameObject overlay; private string mode;
    /// <summary>
    /// previous holds the flame value from the last Playing frame for change detection,
    /// feedbackUntil is an unscaled-time deadline for the current message, and startX/endX bound
    /// the route used for the progress percentage.
    /// </summary>
    private bool paused; private float elapsed, previous, feedbackUntil; private int initialWax; private float startX, endX;
    private TMP_Text feedback, progress; private RawImage artwork; private WaxPickup[] pickups; private Image flameFill;

    /// <summary>
    /// Searches every child, including inactive ones, on each call; First throws if no child has
    /// that name, so each looked-up object must exist under this component.
    /// </summary>
    private T Child<T>(string name) where T : Component
    { return GetComponentsInChildren<T>(true).First(x => x.name == name); }
    private Button B(string name) { return Child<Button>(name); }

    private void Start()
    {
        flame = FindFirstObjectByType<CandleFlame>(); if (flame == null) return;
        previous = flame.Value; startX = flame.transform.position.x;
        // Without an ExitAltar the route is assumed to end 380 units right of the flame's start.
        var exit = FindFirstObjectByType<ExitAltar>(); endX = exit != null ? exit.transform.position.x : startX + 380f;
        // Collected pickups are counted later as destroyed entries, which Unity compares equal to
        // null: 8 found here with 5 still alive gives 3 collected.
        pickups = FindObjectsByType<WaxPickup>(FindObjectsSortMode.None); initialWax = pickups.Length;
        flameFill = Child<Slider>("FlameSlider").fillRect.GetComponent<Image>();
        feedback = Child<TMP_Text>("PickupFeedback"); progress = Child<TMP_Text>("JourneyProgress"); artwork = Child<RawImage>("CryptArtwork");
        overlay = Child<RectTransform>("Overlay").gameObject;
        ReducedMotion = PlayerPrefs.GetInt("Candle.ReducedMotion", 0) == 1;
        AudioListener.volume = PlayerPrefs.GetFloat("Candle.Volume", .7f);
        B("HelpButton").onClick.AddListener(() => Open("help"));
        B("SettingsButton").onClick.AddListener(() => Open("settings"));
        B("ExitButton").onClick.AddListener(() => Application.Quit());
        B("PauseButton").onClick.AddListener(() => Open("pause"));
        B("CloseOverlayButton").onClick.AddListener(Close);
        B("MenuButton").onClick.AddListener(() => { paused = false; GameManager.Instance.Restart(); });
        // Volume steps up by 0.25, capped at 1, and wraps to 0 once it is at least 0.99: the
        // default 0.7 goes 0.95, 1.0, 0, 0.25.
        B("VolumeButton").onClick.AddListener(() => { AudioListener.volume = AudioListener.volume >= .99f ? 0f : Mathf.Min(1f, AudioListener.volume + .25f); PlayerPrefs.SetFloat("Candle.Volume", AudioListener.volume); RefreshSettings(); });
        // The label is refreshed a frame later so it reads the fullscreen state after the change
        // has been applied.
        B("FullscreenButton").onClick.AddListener(() => { Screen.fullScreen = !Screen.fullScreen; StartCoroutine(RefreshAfterFrame()); });
        B("MotionButton").onClick.AddListener(() => { ReducedMotion = !ReducedMotion; PlayerPrefs.SetInt("Candle.ReducedMotion", ReducedMotion ? 1 : 0); RefreshSettings(); });
        GameManager.Instance.StateChanged += StateChanged;
        CandleWorldArt.Create(flame);
        var args = Environment.GetCommandLineArgs(); int at = Array.IndexOf(args, "-candleCapture");
        // The capture path needs a folder argument after the flag; runInBackground keeps the
        // coroutine running without window focus.
        if (at >= 0 && at + 1 < args.Length) { Application.runInBackground = true; StartCoroutine(Capture(args[at + 1])); }
    }
    private IEnumerator RefreshAfterFrame() { yield return null; RefreshSettings(); }
    public void Open(string page)
    {
        // Time is frozen only when the game is Playing, so opening help or settings from the start
        // screen leaves timeScale alone and paused false.
        mode = page; paused = GameManager.Instance.State == GameState.Playing; if (paused) Time.timeScale = 0;
        overlay.SetActive(true); Child<TMP_Text>("OverlayTitle").text = page == "help" ? "КАК ИГРАТЬ" : page == "pause" ? "ОГОНЬ ПОДОЖДЁТ" : "НАСТРОЙКИ";
        Child<TMP_Text>("OverlayBody").text = page == "help" ? "A / D  или  ← / →   —   движение\nПРОБЕЛ   —   прыжок   •   удерживай для высокого прыжка\n\nСобирай золотой воск: он возвращает 25% пламени.\nИзбегай ветра и теней. Не падай в пропасть.\nДонеси живой огонь до алтаря в конце пути." : page == "pause" ? "Переведи дыхание. Твоё пламя сейчас не убывает." : "";
        // Settings buttons appear only on the settings page and the restart button only on the
        // pause page.
        foreach (var name in new[] { "VolumeButton", "FullscreenButton", "MotionButton" }) B(name).gameObject.SetActive(page == "settings");
        B("MenuButton").gameObject.SetActive(page == "pause"); B("CloseOverlayButton").GetComponentInChildren<TMP_Text>().text = page == "pause" ? "ПРОДОЛЖИТЬ" : "НАЗАД";
        // Focusing the close button gives keyboard and gamepad navigation a starting point.
        RefreshSettings(); EventSystem.current?.SetSelectedGameObject(B("CloseOverlayButton").gameObject);
    }
    public void Close()
    {
        // timeScale is restored only if this overlay froze it and the game is still Playing.
        overlay.SetActive(false); if (paused && GameManager.Instance.State == GameState.Playing) Time.timeScale = 1; paused = false;
        EventSystem.current?.SetSelectedGameObject(null);
    }
    private void RefreshSettings()
    {
        B("VolumeButton").GetComponentInChildren<TMP_Text>(true).text = "ЗВУК: " + Mathf.RoundToInt(AudioListener.volume * 100) + "%";
        B("FullscreenButton").GetComponentInChildren<TMP_Text>(true).text = Screen.fullScreen ? "ЭКРАН: ПОЛНЫЙ" : "ЭКРАН: ОКНО";
        B("MotionButton").GetComponentInChildren<TMP_Text>(true).text = ReducedMotion ? "АНИМАЦИЯ: МЕНЬШЕ" : "АНИМАЦИЯ: ПОЛНАЯ";
    }
    private void StateChanged(GameState state)
    {
        if (state != GameState.Won && state != GameState.Lost) return;
        // A finished run hides the overlay and clears paused without touching timeScale, then
        // writes the same stats into every text named RunStats.
        overlay.SetActive(false); paused = false; int got = initialWax - pickups.Count(x => x != null);
        var stats = GetComponentsInChildren<TMP_Text>(true).Where(x => x.name == "RunStats");
        // 125.4 seconds of elapsed time prints as 02:05.
        foreach (var text in stats) text.text = string.Format("Время: {0:00}:{1:00}    •    Воск: {2} / {3}", Mathf.FloorToInt(elapsed / 60f), Mathf.FloorToInt(elapsed % 60f), got, initialWax);
    }

    private void Update()
    {
        if (flame == null || GameManager.Instance == null) return;
        // Escape closes an open overlay, or opens the pause page only while Playing.
        if (UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (overlay.activeSelf) Close(); else if (GameManager.Instance.State == GameState.Playing) Open("pause");
        }
        if (artwork != null && artwork.texture != null)
        {
            float sr = (float)Screen.width / Screen.height, tr = (float)artwork.texture.width / artwork.texture.height;
            // Crops the artwork to fill the screen: a 16:9 screen (1.78) over a 4:3 texture (1.33)
            // shows the middle 75% of its height, starting at 0.125.
            artwork.uvRect = sr > tr ? new Rect(0, (1 - tr / sr) / 2f, 1, tr / sr) : new Rect((1 - sr / tr) / 2f, 0, sr / tr, 1);
        }
        if (GameManager.Instance.State != GameState.Playing) return;
        // elapsed uses scaled deltaTime, so it stops while the pause overlay holds timeScale at 0.
        elapsed += Time.deltaTime; int got = initialWax - pickups.Count(x => x != null);
        // Max(1, ...) avoids dividing by zero or a negative span; with startX 0, endX 380 and the
        // flame at 95, the HUD shows 25%.
        float route = Mathf.Clamp01((flame.transform.position.x - startX) / Mathf.Max(1, endX - startX));
        progress.text = string.Format("Путь {0}%    •    Воск {1} / {2}", Mathf.RoundToInt(route * 100), got, initialWax);
        float delta = flame.Value - previous;
        // A rise above 0.5 in one frame is read as a wax pickup and a drop of more than 5 as
        // damage, while slower burning triggers nothing; the message stays for 1.8 unscaled
        // seconds.
        if (delta > .5f || delta < -5f) { feedback.text = delta > 0 ? "+ ВОСК  •  ПЛАМЯ ВОССТАНОВЛЕНО" : "БЕРЕГИ ОГОНЬ"; feedback.color = delta > 0 ? CandleMenuArt.Ivory : new Color(1, .45f, .3f); feedbackUntil = Time.unscaledTime + 1.8f; }
        previous = flame.Value;
        // Once no message is pending, a warning shows below 20% flame and the text is cleared
        // otherwise.
        if (Time.unscaledTime > feedbackUntil) feedback.text = flame.Normalized < .2f ? "ПЛАМЯ УГАСАЕТ — ИЩИ ВОСК" : "";
        flameFill.color = flame.Normalized < .25f ? new Color(.92f, .3f, .16f) : CandleMenuArt.Gold;
    }

    /// <summary>
    /// Restores timeScale if the component is destroyed while its pause is active.
    /// </summary>
    private void OnDestroy() { if (GameManager.Instance != null) GameManager.Instance.StateChanged -= StateChanged; if (paused) Time.timeScale = 1; }
    /// <summary>
    /// Waits use real time because the pause overlay sets timeScale to 0. The game shot opens pause
    /// and then hides the overlay, so the world is frozen for it; Hurt(100) then forces the loss
    /// screen.
    /// </summary>
    private IEnumerator Capture(string folder)
    {
        Directory.CreateDirectory(folder);
        yield return new WaitForSecondsRealtime(2f); ScreenCapture.CaptureScreenshot(Path.Combine(folder, "menu.png"));
        yield return new WaitForSecondsRealtime(1f); Open("help"); yield return new WaitForSecondsRealtime(.3f); ScreenCapture.CaptureScreenshot(Path.Combine(folder, "help.png"));
        yield return new WaitForSecondsRealtime(.5f); Close(); GameManager.Instance.StartGame(); yield return new WaitForSecondsRealtime(.7f);
        Open("pause"); overlay.SetActive(false); yield return new WaitForSecondsRealtime(.3f); ScreenCapture.CaptureScreenshot(Path.Combine(folder, "game.png"));
        yield return new WaitForSecondsRealtime(.6f); overlay.SetActive(true); ScreenCapture.CaptureScreenshot(Path.Combine(folder, "pause.png"));
        yield return new WaitForSecondsRealtime(.6f); Close(); flame.Hurt(100f); yield return new WaitForSecondsRealtime(.3f);
        ScreenCapture.CaptureScreenshot(Path.Combine(folder, "loss.png")); yield return new WaitForSecondsRealtime(1f); Application.Quit();
    }
}
