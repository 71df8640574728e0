using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Старт игры. Делает работу движка: регистрирует сцены, крутит кадры (60 в секунду игры),
/// нажимает клавиши по командам со стандартного ввода и печатает, что на экране.
/// </summary>
public static class Program
{
    private const float FrameTime = 1f / 60f;

    public static void Main(string[] args)
    {
        Start();
        if (args.Contains("-candleCapture"))
        {
            // Съёмку ведёт CandlePresentation сама и сама же выходит.
            while (!Application.quitRequested) Engine.Frame(FrameTime);
            return;
        }
        Console.WriteLine(Show());
        for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;)
            Console.WriteLine(Command(line));
    }

    /// <summary>
    /// Загружает первый уровень на стартовом экране.
    /// </summary>
    public static void Start()
    {
        Engine.Scenes["Game"] = () => LevelBuilder.Build("Level_01", "Level2");
        Engine.Scenes["Level2"] = () => LevelBuilder.Build("Level_02", "");
        GameManager.ResetRun();
        Time.timeScale = 1f;
        SceneManager.LoadScene("Game");
        Run(FrameTime);
    }

    /// <summary>
    /// hold KEYS SECONDS, press KEY, wait SECONDS, click BUTTON; возвращает экран после команды.
    /// </summary>
    public static string Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        if (command == "hold" && words.Length == 3 || command == "press" && words.Length == 2)
        {
            string[] keys = words[1].Split('+');
            if (!keys.All(key => Keyboard.current.Set(key, true)))
            {
                foreach (string key in keys) Keyboard.current.Set(key, false);
                return "нет такой клавиши: " + words[1];
            }
            Run(command == "press" ? FrameTime : Seconds(words[2]));
            foreach (string key in keys) Keyboard.current.Set(key, false);
        }
        else if (command == "wait" && words.Length == 2)
        {
            Run(Seconds(words[1]));
        }
        else if (command == "click" && words.Length == 2)
        {
            Button button = Object.FindObjectsByType<Button>(FindObjectsSortMode.None).FirstOrDefault(b => b.name == words[1]);
            if (button == null) return "нет такой кнопки: " + words[1];
            button.onClick.Invoke();
            Run(FrameTime);
        }
        else
        {
            return "неизвестная команда: " + line;
        }
        return Show();
    }

    private static float Seconds(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static void Run(float seconds)
    {
        // Сцена, загруженная в конце кадра, показывается после своего первого кадра.
        bool loaded = false;
        for (int frame = 0; (frame < Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)) || loaded) && !Application.quitRequested; frame++)
            loaded = Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Строка состояния, затем каждый видимый непустой текст: «имя: текст».
    /// </summary>
    public static string Show()
    {
        CandleFlame flame = Object.FindFirstObjectByType<CandleFlame>();
        string status = string.Format(CultureInfo.InvariantCulture, "[{0} {1}] свеча ({2:0.00}; {3:0.00}), пламя {4:0.0}",
            SceneManager.GetActiveScene().name, GameManager.Instance?.State, flame.transform.position.x, flame.transform.position.y, flame.Value);
        return string.Join("\n", Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None)
            .Where(t => t.text != "").Select(t => t.name + ": " + t.text).Prepend(status));
    }
}
