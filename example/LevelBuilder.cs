/*
 * Builds one level's scene in code, in a fixed left-to-right layout, and is run for each scene
 * load with the level's object name and the scene the exit altar leads to. A chain of helpers
 * makes the objects: Point places a transform at world coordinates, Block scales it to a size and
 * adds a sprite, and Box adds a solid or trigger collider. UI, Text and Button make RectTransform
 * children for the canvas. Engine.Set fills the serialized fields of each added component by name,
 * right after its AddComponent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Собирает сцену уровня так, как её загрузил бы движок: объекты, компоненты и их сериализованные поля.
/// Свеча идёт слева направо: ветер, пропасть, тень с молью, платформа испытания, подъёмник к алтарю.
/// </summary>
public static class LevelBuilder
{
    public static void Build(string levelName, string nextSceneName)
    {
        GameObject manager = new("GameManager");
        manager.AddComponent<GameManager>();
        manager.AddComponent<TempStartOnKey>();
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The 0.6 by 1.2 box centred at y 0.6 spans y 0 to 1.2, so the candle starts standing on
        // GroundStart, whose top is at y 0 (centre -0.5, height 1).
        GameObject candle = Box("Candle", null, 0f, 0.6f, 0.6f, 1.2f);
        // Added before PlayerMovement2D because that class fetches the Rigidbody2D in Awake, which
        // here runs inside AddComponent; the RequireComponent on that class adds nothing in this
        // engine.
        candle.AddComponent<Rigidbody2D>();
        candle.AddComponent<CandleFlame>();
        candle.AddComponent<PlayerMovement2D>();

        GameObject camera = new("Main Camera");
        camera.transform.position = new Vector3(0f, 1f, -10f);
        camera.AddComponent<Camera>();
        // Names must match CameraFollow2D's fields exactly, or GetField gives null and the call
        // throws, and each boxed value must match its field's type (0f, not 0); the component's
        // Awake has already run with the defaults.
        Engine.Set(camera.AddComponent<CameraFollow2D>(), "target", candle.transform, "useBounds", true,
            "minX", 0f, "maxX", 50f, "minY", 1f, "maxY", 5f);

        Transform level = new GameObject(levelName).transform;
        Box("Wall", level, -6.5f, 2f, 1f, 6f);
        // Edges of the ground: Wall covers x -7 to -6 and GroundStart covers -6 to 14 with its top
        // at y 0, then a 3-wide gap to LandingEdge (17 to 18). GroundShadow covers 18 to 30,
        // followed by an 8-wide gap to GroundTrial (38 to 46), and GroundAltar covers 48 to 56
        // with its top at y 3.
        Box("GroundStart", level, 4f, -0.5f, 20f, 1f);
        // Block, not Box: no collider, so the pillar is scenery the candle passes through.
        Block("BackgroundPillar", level, 2f, 2f, 1f, 4f);
        Box("LandingEdge", level, 17.5f, -0.5f, 1f, 1f);
        Box("GroundShadow", level, 24f, -0.5f, 12f, 1f);
        Box("GroundTrial", level, 42f, -0.5f, 8f, 1f);
        Box("GroundAltar", level, 52f, 1f, 8f, 4f);

        Box("WaxStart", level, 4f, 0.5f, 0.4f, 0.6f, true).AddComponent<WaxPickup>();
        Box("WaxShadow", level, 20f, 0.5f, 0.4f, 0.6f, true).AddComponent<WaxPickup>();
        Box("WaxTrial", level, 40f, 0.5f, 0.4f, 0.6f, true).AddComponent<WaxPickup>();
        Box("WindZone", level, 9f, 1f, 1.5f, 2f, true).AddComponent<HazardZone>();
        Box("ShadowZone", level, 22f, 1f, 1.5f, 2f, true).AddComponent<HazardZone>();
        Box("ShadowMoth", level, 27f, 1.5f, 0.6f, 0.6f, true).AddComponent<ShadowMoth>();

        // Платформа испытания возит через провал за GroundShadow; подъёмник у GroundAltar ходит
        // из пропасти на верх алтарной площадки.
        GameObject trial = Box("TrialPlatform", level, 31.5f, -0.25f, 3f, 0.5f);
        // The 3-wide platform starts over x 30 to 33, at the left edge of the 8-wide gap that runs
        // from 30 to 38.
        Engine.Set(trial.AddComponent<TrialPlatform>(), "travel", new Vector2(5f, 0f));
        // The lift spans x 46 to 48, filling the gap between GroundTrial and GroundAltar; its two
        // points sit at world x 47, 4 units apart (y -0.7 and 3.3).
        GameObject lift = Box("LiftPlatform", level, 47f, -0.2f, 2f, 0.4f);
        Engine.Set(lift.AddComponent<MovingPlatform2D>(), "pointA", Point("PointA", lift.transform, 47f, -0.7f),
            "pointB", Point("PointB", lift.transform, 47f, 3.3f), "travelTime", 3f);
        Engine.Set(Box("ExitAltar", level, 54f, 4f, 1.5f, 2f, true).AddComponent<ExitAltar>(), "nextSceneName", nextSceneName);

        Transform canvas = new GameObject("Canvas", typeof(RectTransform)).transform;
        Transform start = UI("StartPanel", canvas).transform;
        UI("CryptArtwork", start).AddComponent<RawImage>().texture = Resources.Load<Texture2D>("CandleArt/LevelCrypt");
        Text("Title", start, "СВЕЧА");
        Text("Hint", start, "Донеси живой огонь до алтаря. Любая клавиша — начать.");
        Button("PlayButton", start, "ИГРАТЬ");
        Button("HelpButton", start, "КАК ИГРАТЬ");
        Button("SettingsButton", start, "НАСТРОЙКИ");
        Button("ExitButton", start, "ВЫХОД");

        Transform hud = UI("HUD", canvas).transform;
        Slider slider = UI("FlameSlider", hud).AddComponent<Slider>();
        slider.fillRect = (RectTransform)UI("Fill", slider.transform).transform;
        slider.fillRect.gameObject.AddComponent<Image>();
        Text("FlameLabel", hud, "");
        Text("JourneyProgress", hud, "");
        Text("PickupFeedback", hud, "");
        Button("PauseButton", hud, "ПАУЗА");

        Transform win = UI("WinPanel", canvas).transform;
        Text("WinTitle", win, "ОГОНЬ ДОНЕСЁН ДО АЛТАРЯ");
        Text("RunStats", win, "");
        Button("WinRestartButton", win, "СНАЧАЛА");
        Transform lose = UI("LosePanel", canvas).transform;
        Text("LoseTitle", lose, "ПЛАМЯ ПОГАСЛО");
        Text("RunStats", lose, "");
        Button("LoseRestartButton", lose, "ЕЩЁ РАЗ");

        GameObject overlay = UI("Overlay", canvas);
        Text("OverlayTitle", overlay.transform, "");
        Text("OverlayBody", overlay.transform, "");
        foreach (string name in new[] { "VolumeButton", "FullscreenButton", "MotionButton", "MenuButton", "CloseOverlayButton" })
            Button(name, overlay.transform, name == "MenuButton" ? "В НАЧАЛО УРОВНЯ" : "");
        // Hidden only after its children exist, so their Awake has already run; while inactive
        // they drop out of FindObjectsByType, so a click command cannot reach them.
        overlay.SetActive(false);

        canvas.gameObject.AddComponent<CandleUIController>();
        canvas.gameObject.AddComponent<CandlePresentation>();
    }

    /// <summary>
    /// Position is set after SetParent, so x and y are world coordinates, not offsets from the
    /// parent.
    /// </summary>
    private static Transform Point(string name, Transform parent, float x, float y)
    {
        Transform point = new GameObject(name).transform;
        point.SetParent(parent);
        point.position = new Vector3(x, y);
        return point;
    }

    /// <summary>
    /// Заглушка спрайта: блок шириной width и высотой height с центром в (x, y).
    /// </summary>
    private static GameObject Block(string name, Transform parent, float x, float y, float width, float height)
    {
        Transform block = Point(name, parent, x, y);
        block.localScale = new Vector3(width, height, 1f);
        block.gameObject.AddComponent<SpriteRenderer>();
        return block.gameObject;
    }

    private static GameObject Box(string name, Transform parent, float x, float y, float width, float height, bool trigger = false)
    {
        GameObject box = Block(name, parent, x, y, width, height);
        // isTrigger is set on every box, so the default false gives a solid collider.
        box.AddComponent<BoxCollider2D>().isTrigger = trigger;
        return box;
    }

    private static GameObject UI(string name, Transform parent)
    {
        GameObject element = new(name, typeof(RectTransform));
        // With worldPositionStays false, the element's local position stays at zero under its
        // parent.
        element.transform.SetParent(parent, false);
        return element;
    }

    private static void Text(string name, Transform parent, string text)
    {
        UI(name, parent).AddComponent<TMP_Text>().text = text;
    }

    /// <summary>
    /// Кнопка с подписью; подпись носит имя кнопки, чтобы на экране было видно, что нажимать.
    /// </summary>
    private static void Button(string name, Transform parent, string label)
    {
        GameObject button = UI(name, parent);
        button.AddComponent<Button>();
        button.AddComponent<Image>();
        Text(name, button.transform, label);
    }
}
