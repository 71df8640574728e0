/*
 * Integration tests that start the game fresh before each test and drive it through
 * Program.Command strings ("press", "hold", "wait", "click"), checking both the returned screen
 * text and the live objects. The helpers look objects up anew on every call, so they still find
 * the current ones after Program.Start is called again within a test. Frame-exact checks call
 * Engine.Frame directly and set keys on Keyboard.current between frames. One test runs the built
 * program as a separate dotnet process in its capture mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the program does and drives it with the program's commands.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance per test, so this runs before each one: it deletes saved settings
    /// so the settings test's values are not read back elsewhere, and clears the quit flag the exit
    /// test sets.
    /// </summary>
    public GameTests()
    {
        File.Delete(Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt"));
        Application.quitRequested = false;
        Program.Start();
    }

    private static string Do(string command) => Program.Command(command);
    private static CandleFlame Flame => Object.FindFirstObjectByType<CandleFlame>();
    private static GameState State => GameManager.Instance.State;
    private static Transform Named(string name) => GameObject.Find(name).transform;

    private static void Put(Transform target, float x, float y) => target.position = new Vector3(x, y);

    /// <summary>The highest the candle gets in 1.5 s.</summary>
    private static float Peak()
    {
        float top = 0f;
        // Ninety frames for 1.5 s means each Engine.Frame counts as 1/60 s; the height is read
        // after each frame, and since top starts at 0 a candle below y 0 gives 0.
        for (int i = 0; i < 90; i++, top = Mathf.Max(top, Flame.transform.position.y)) Engine.Frame();
        return top;
    }

    [Fact]
    public void StartScreen_PlayButtonOrAnyKeyStartsTheRun()
    {
        Assert.Contains("PlayButton: ИГРАТЬ", Do("wait 1"));
        Assert.Equal(GameState.Ready, State);
        Assert.Equal(100f, Flame.Value);
        Assert.Contains("PauseButton: ПАУЗА", Do("click PlayButton"));
        Assert.Equal(GameState.Playing, State);

        // Any key, here the right arrow, starts the run without the button.
        Program.Start();
        Do("press rightArrow");
        Assert.Equal(GameState.Playing, State);
    }

    [Fact]
    public void Movement_KeysWalkAndSpaceJumpsHigherWhenHeld()
    {
        Do("press space");
        foreach (var (key, step) in new[] { ("d", 1f), ("rightArrow", 1f), ("a", -1f), ("leftArrow", -1f) })
        {
            float x = Flame.transform.position.x;
            Do("hold " + key + " 0.4");
            // 1.5 to 2.5 units in 0.4 s means a walking speed of about 3.75 to 6.25 units a
            // second; step flips the sign for the left keys.
            Assert.InRange((Flame.transform.position.x - x) * step, 1.5f, 2.5f);
        }
        Do("press space");
        float tap = Peak();
        // Space stays down through all 90 frames, so this peak is a held jump, expected at 2.7 to
        // 3.2 against 1 to 2 for a tap.
        Keyboard.current.Set("space", true);
        float held = Peak();
        Keyboard.current.Set("space", false);
        Assert.InRange(tap, 1f, 2f);
        Assert.InRange(held, 2.7f, 3.2f);
    }

    [Fact]
    public void Camera_FollowsTheCandleInsideItsBounds()
    {
        Transform camera = Camera.main.transform;
        Do("press space");
        Do("hold a 1");
        Assert.True(Flame.transform.position.x < -4f);
        // The candle walks past x -4 while the camera stays at (0, 1), its left limit.
        Assert.Equal(0f, camera.position.x);
        Assert.Equal(1f, camera.position.y);
        Do("hold d 3");
        Assert.InRange(Flame.transform.position.x - camera.position.x, 0f, 1.5f);
        Assert.Equal(-10f, camera.position.z);
    }

    [Fact]
    public void Flame_BurnsOnlyInPlayAndTheHudFollowsIt()
    {
        Do("wait 1");
        Assert.Equal(100f, Flame.Value);
        Do("press space");
        Do("wait 1");
        // One second of play burns about 2; with timeScale 0 the next second burns nothing.
        Assert.Equal(98f, Flame.Value, 0.1f);
        Do("press escape");
        Assert.Equal(0f, Time.timeScale);
        Do("wait 1");
        Assert.Equal(98f, Flame.Value, 0.1f);
        Assert.Contains("FlameLabel: 98%", Do("press escape"));
        Assert.Equal(Flame.Normalized, Object.FindFirstObjectByType<Slider>().value);

        Image fill = Named("Fill").GetComponent<Image>();
        Assert.Equal(CandleMenuArt.Gold, fill.color);
        Flame.Hurt(75f);
        // From about 98, Hurt(75) leaves 23, and two seconds burn 4 more: the 19% shown, low
        // enough for the warning and a fill that is no longer gold.
        string screen = Do("wait 2");
        Assert.Contains("PickupFeedback: ПЛАМЯ УГАСАЕТ — ИЩИ ВОСК", screen);
        Assert.Contains("FlameLabel: 19%", screen);
        Assert.NotEqual(CandleMenuArt.Gold, fill.color);
    }

    [Fact]
    public void Wax_RestoresOnceAndIsGone()
    {
        Do("press space");
        Flame.Hurt(50f);
        string screen = Do("hold d 1");
        // 50 left after Hurt, 2 burned, about 25 restored: 72 to 75.
        Assert.InRange(Flame.Value, 72f, 75f);
        Assert.Contains("Воск 1 / 3", screen);
        Assert.Contains("+ ВОСК", screen);
        Assert.Null(GameObject.Find("WaxStart"));
        Do("hold a 1");
        // Walking back over the spot costs only the burn, since the wax is gone.
        Assert.InRange(Flame.Value, 70f, 73f);
    }

    [Fact]
    public void HazardZone_HurtsOncePerEntry()
    {
        Do("press space");
        Do("hold d 1.4");
        float before = Flame.Value;
        Do("hold d 0.4");
        // A drop of 20 to 21 in 0.4 s is one hit of about 20 plus 0.8 burned.
        Assert.InRange(before - Flame.Value, 20f, 21f);
        before = Flame.Value;
        Do("wait 1");
        Assert.InRange(before - Flame.Value, 1.5f, 2.5f);
        Do("hold d 0.5");
        before = Flame.Value;
        Do("hold a 0.5");
        // Standing inside costs only the burn, but leaving and walking back in hurts again.
        Assert.InRange(before - Flame.Value, 20f, 21.5f);
    }

    [Fact]
    public void Moth_ChasesInsideItsRadiusAndHurts()
    {
        Transform moth = Object.FindFirstObjectByType<ShadowMoth>().transform;
        Vector3 home = moth.position;
        Do("press space");
        Do("wait 1");
        Assert.Equal(home, moth.position);
        Put(Flame.transform, 24.5f, 0.6f);
        Do("wait 0.5");
        Assert.True(moth.position.x < home.x);
        Do("wait 2");
        // In 3.5 s of play about 7 is burned, so 70 to 75 leaves room for one hit of about 20.
        Assert.InRange(Flame.Value, 70f, 75f);
    }

    [Fact]
    public void Platforms_MoveThereAndBackAndTheTrialCarriesTheCandle()
    {
        Transform lift = Object.FindFirstObjectByType<MovingPlatform2D>().transform;
        float low = 10f, high = -10f;
        // 400 frames is about 6.7 s; low and high start beyond the range, so the first reading
        // replaces both.
        for (int i = 0; i < 400; i++, low = Mathf.Min(low, lift.position.y), high = Mathf.Max(high, lift.position.y)) Engine.Frame();
        Assert.Equal(-0.7f, low, 0.05f);
        Assert.Equal(3.3f, high, 0.05f);

        Program.Start();
        Put(Flame.transform, 31.5f, 0.6f);
        Do("wait 4");
        Assert.Equal(36.5f, Object.FindFirstObjectByType<TrialPlatform>().transform.position.x, 0.1f);
        // The trial platform carries the candle 5 units, from 31.5 to 36.5, keeping its height of
        // 0.6.
        Assert.Equal(36.5f, Flame.transform.position.x, 0.1f);
        Assert.Equal(0.6f, Flame.transform.position.y, 0.1f);
    }

    [Fact]
    public void Altars_LeadToLevel2ThenWinAndTheWinButtonGoesBackToTheStart()
    {
        Do("press space");
        Put(Flame.transform, 54f, 3.6f);
        Do("wait 0.1");
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("Level_02"));
        Assert.Equal(GameState.Playing, State);
        // Level2's altar sits at the same spot, so the same placement wins.
        Put(Flame.transform, 54f, 3.6f);
        Assert.Contains("WinTitle: ОГОНЬ ДОНЕСЁН ДО АЛТАРЯ", Do("wait 0.1"));
        Assert.Equal(GameState.Won, State);
        Assert.Equal(0f, Time.timeScale);
        Flame.Hurt(100f);
        Assert.Equal(GameState.Won, State);

        Assert.Contains("PlayButton: ИГРАТЬ", Do("click WinRestartButton"));
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.Ready, State);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Loss_ByFlameOrPitAndRestartByROrButton()
    {
        Do("press space");
        // Hurt(150) must clamp the flame at 0.
        Flame.Hurt(150f);
        Assert.Equal(0f, Flame.Value);
        Assert.Contains("LoseTitle: ПЛАМЯ ПОГАСЛО", Do("wait 0.1"));
        Assert.Equal(GameState.Lost, State);
        Do("press r");
        Assert.Equal(GameState.Playing, State);
        // 99.9 allows for the burn of a frame after R refills the flame.
        Assert.InRange(Flame.Value, 99.9f, 100f);
        Put(Flame.transform, 15.5f, 0.6f);
        // At x 15.5 the candle falls into the pit; the run is lost within 2 s without any Hurt.
        Do("wait 2");
        Assert.Equal(GameState.Lost, State);
        Do("click LoseRestartButton");
        Assert.Equal((GameState.Playing, 0f), (State, Flame.transform.position.x));
    }

    [Fact]
    public void Overlay_HelpSettingsPauseMenuAndExit()
    {
        Assert.Contains("OverlayTitle: КАК ИГРАТЬ", Do("click HelpButton"));
        Assert.DoesNotContain("OverlayTitle", Do("click CloseOverlayButton"));
        Assert.Contains("VolumeButton: ЗВУК: 70%", Do("click SettingsButton"));
        Do("click CloseOverlayButton");

        Do("press space");
        Do("hold d 0.5");
        Assert.Contains("OverlayTitle: ОГОНЬ ПОДОЖДЁТ", Do("press escape"));
        Assert.Equal(0f, Time.timeScale);
        Assert.DoesNotContain("OverlayTitle", Do("press escape"));
        Assert.Equal(1f, Time.timeScale);
        Do("click PauseButton");
        float x = Flame.transform.position.x;
        Do("hold d 0.5");
        // The pause button stops movement as escape does: a 0.5 s hold leaves x unchanged.
        Assert.Equal(x, Flame.transform.position.x);
        Do("click MenuButton");
        // From that pause, MenuButton must end in play at x 0 with time running.
        Assert.Equal((GameState.Playing, 0f, 1f), (State, Flame.transform.position.x, Time.timeScale));

        Program.Start();
        Do("click ExitButton");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void Settings_StepAndAreReadBackOnTheNextStart()
    {
        Do("click SettingsButton");
        Assert.Contains("ЗВУК: 95%", Do("click VolumeButton"));
        Assert.Contains("ЗВУК: 100%", Do("click VolumeButton"));
        // Volume climbs from the default 70% in steps of 25, stops at 100%, and the next click
        // wraps to 0%.
        Assert.Contains("ЗВУК: 0%", Do("click VolumeButton"));
        Assert.Contains("ЭКРАН: ОКНО", Do("click FullscreenButton"));
        Assert.Contains("АНИМАЦИЯ: МЕНЬШЕ", Do("click MotionButton"));

        // Volume is set to 1 before the restart, so reading 0 afterwards shows the stored setting
        // was loaded.
        AudioListener.volume = 1f;
        Program.Start();
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(CandlePresentation.ReducedMotion);
    }

    [Fact]
    public void Progress_AndTheRunStatsAtTheEnd()
    {
        Do("press space");
        Assert.Contains("JourneyProgress: Путь 9%    •    Воск 1 / 3", Do("hold d 1"));
        Flame.Hurt(100f);
        Assert.Contains("RunStats: Время: 00:01    •    Воск: 1 / 3", Do("wait 0.1"));
    }

    [Fact]
    public void WorldArt_CarvesBlocksMakesGlowsAndFollowsTheCamera()
    {
        SpriteRenderer[] Art(string name) => Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None).Where(r => r.name == name).ToArray();
        Assert.False(Named("GroundStart").GetComponent<SpriteRenderer>().enabled);
        Assert.False(Named("BackgroundPillar").GetComponent<SpriteRenderer>().enabled);
        Assert.True(Named("Wall").GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(6, Art("CarvedStone").Count(r => r.transform.position.x < 14f));
        Assert.Single(Art("LivingFlameGlow"));
        Assert.Equal(3, Art("WaxAura").Length);
        Assert.Equal(35, Art("Ember").Length);
        // Integer division: any 14 to 20 line renderers pass as two groups of 7.
        Assert.Equal(2, Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None).Length / 7);

        Transform ember = Art("Ember")[0].transform;
        Vector3 was = ember.position;
        Do("wait 0.5");
        Assert.NotEqual(was, ember.position);
        Do("click SettingsButton");
        Do("click MotionButton");
        was = ember.position;
        Do("wait 0.5");
        // After reduced motion is chosen in settings, the embers no longer drift.
        Assert.Equal(was, ember.position);

        Do("press space");
        Do("hold d 3");
        float camera = Camera.main.transform.position.x;
        // Some DistantCrypt sprite must lie within 11 units of the camera's x after the walk
        // right.
        Assert.Contains(Art("DistantCrypt"), r => Math.Abs(r.transform.position.x - camera) < 11f);
    }

    [Fact]
    public void Capture_WritesFivePicturesAndQuits()
    {
        // A fresh folder per run, so the listing holds only this run's pictures.
        string folder = Path.Combine(Path.GetTempPath(), "candle-capture-" + Guid.NewGuid());
        using Process run = Process.Start("dotnet", new[] { typeof(Program).Assembly.Location, "-candleCapture", folder });
        Assert.True(run.WaitForExit(60000));
        Assert.Equal(0, run.ExitCode);
        // Names are sorted, so the five files compare in a fixed order.
        Assert.Equal(new[] { "game.png", "help.png", "loss.png", "menu.png", "pause.png" },
            Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        Directory.Delete(folder, true);
    }

    [Fact]
    public void Rules_TwoCollidersOfOneCandleAreHurtOnceAndTakeWaxOnce()
    {
        // A child trigger collider gives the candle two colliders. SetParent with false keeps the
        // local values, so the child sits at the candle's origin at 0.3 scale.
        GameObject wick = new("Wick");
        wick.transform.SetParent(Flame.transform, false);
        wick.transform.localScale = new Vector3(0.3f, 0.3f, 1f);
        wick.AddComponent<BoxCollider2D>().isTrigger = true;
        Do("press space");
        Flame.Hurt(50f);
        Put(Flame.transform, 4f, 0.6f);
        Do("wait 0.1");
        // Wax at x 4: 50, less 0.2 burned, plus one restore of about 25, gives about 74.8; a
        // second restore would pass 75.
        Assert.InRange(Flame.Value, 74.5f, 75f);
        Put(Flame.transform, 9f, 0.6f);
        Do("wait 0.1");
        // Hazard at x 9: 74.8, less one hit of 20 and 0.2 burned, gives about 54.6.
        Assert.InRange(Flame.Value, 54.5f, 55f);
    }

    [Fact]
    public void Rules_TheAltarIgnoresATouchOutsidePlay()
    {
        Put(Flame.transform, 54f, 3.6f);
        Do("wait 0.5");
        Assert.Equal(("Game", GameState.Ready), (SceneManager.GetActiveScene().name, State));
    }

    [Fact]
    public void Rules_TheMothHurtsAtMostOncePerCooldown()
    {
        Do("press space");
        Put(Flame.transform, 27f, 0.6f);
        Do("wait 0.1");
        // First touch: one hit of about 20 and 0.2 burned.
        Assert.InRange(Flame.Value, 79f, 80f);
        Put(Flame.transform, 28.5f, 0.6f);
        Do("wait 1");
        // A full second nearby costs only the burn of about 2, so there is no second hit inside
        // the cooldown.
        Assert.InRange(Flame.Value, 77f, 78f);
        Do("wait 1");
        Put(Flame.transform, 30f, 0.6f);
        Do("wait 1.5");
        // 77 to 78, less 5 burned in 2.5 s and one more hit of about 20, gives 52 to 54.
        Assert.InRange(Flame.Value, 52f, 54f);
    }

    [Fact]
    public void Rules_AMovingPlatformWithoutPointsTurnsItselfOff()
    {
        GameObject platform = new("Platform");
        MovingPlatform2D mover = platform.AddComponent<MovingPlatform2D>();
        // With no points set, the platform must disable itself and stay at x 0.
        Do("wait 1");
        Assert.False(mover.enabled);
        Assert.Equal(0f, platform.transform.position.x);
    }
}
