using System;
using System.Globalization;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Plays a session: commands from the file named on the command line, else from standard input.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        Engine.Log = new RepeatCollapsingWriter(Console.Out);
        Session session = new Session();
        string line;
        while (!session.Ended && (line = input.ReadLine()) != null)
        {
            string command = line.Trim();
            if (command.Length == 0 || command.StartsWith("#"))
                continue;
            Engine.Log.WriteLine("> " + command);
            session.Execute(command);
        }

        if (Engine.QuitRequested)
            Engine.Log.WriteLine("application quit");
        Engine.Log.Flush();
        return 0;
    }
}

/// <summary>
/// Prints a line that repeats at once (the game logs every contact frame) as one line with a
/// count, so the session stays readable.
/// </summary>
public class RepeatCollapsingWriter : TextWriter
{
    private readonly TextWriter target;
    private readonly StringBuilder current = new StringBuilder();
    private string last;
    private int repeats;

    public RepeatCollapsingWriter(TextWriter target)
    {
        this.target = target;
    }

    public override Encoding Encoding => target.Encoding;

    public override void Write(char value)
    {
        if (value == '\r')
            return;
        if (value != '\n')
        {
            current.Append(value);
            return;
        }

        string line = current.ToString();
        current.Clear();
        if (line == last)
        {
            repeats++;
            return;
        }

        Flush();
        last = line;
        target.WriteLine(line);
    }

    public override void Flush()
    {
        if (repeats > 0)
            target.WriteLine("  (last line " + repeats + " more times)");
        repeats = 0;
        target.Flush();
    }
}

/// <summary>
/// The player at the keyboard and mouse: turns one command line into input and frames, and tells
/// what the screen shows.
/// </summary>
public class Session
{
    public const float FrameTime = 1f / 60f;
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private GameObject hovered;
    private Vector3? aimed;

    /// <summary>
    /// By default starts from a fresh engine with the game scene loaded (GameScene.Start); pass
    /// false to play on whatever scene the caller has loaded.
    /// </summary>
    public Session(bool startGame = true)
    {
        if (startGame)
            GameScene.Start();
    }

    public bool Ended => Engine.QuitRequested;

    /// <summary>
    /// Runs one command; returns what it printed (the look report or a complaint), also written
    /// to Engine.Log.
    /// </summary>
    public string Execute(string line)
    {
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
            return "";

        string output;
        try
        {
            output = Run(words, line.Trim().Substring(words[0].Length).Trim());
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
        {
            output = "cannot read command: " + line.Trim();
        }

        if (output.Length > 0)
            Engine.Log.WriteLine(output);
        return output;
    }

    private string Run(string[] words, string argument)
    {
        string output = "";
        switch (words[0].ToLowerInvariant())
        {
            case "seed":
                UnityEngine.Random.InitState(int.Parse(words[1], Invariant));
                break;
            case "wait":
                Wait(float.Parse(words[1], Invariant));
                break;
            case "press":
                Engine.SetKey(Key(words[1]), true);
                break;
            case "release":
                Engine.SetKey(Key(words[1]), false);
                break;
            case "tap":
                Engine.SetKey(Key(words[1]), true);
                Frame();
                Engine.SetKey(Key(words[1]), false);
                Frame();
                break;
            case "aim":
                Aim(new Vector3(float.Parse(words[1], Invariant), float.Parse(words[2], Invariant), 0f));
                break;
            case "mouse":
                if (words[2] != "down" && words[2] != "up")
                    throw new ArgumentException(words[2]);
                Engine.SetMouseButton(MouseButton(words[1]), words[2] == "down");
                break;
            case "click":
                Engine.SetMouseButton(MouseButton(words[1]), true);
                Frame();
                Engine.SetMouseButton(MouseButton(words[1]), false);
                Frame();
                break;
            case "button":
                output = PressButton(argument);
                break;
            case "hover":
                output = Hover(argument);
                break;
            case "look":
                output = Look();
                break;
            default:
                output = "unknown command: " + words[0];
                break;
        }

        return output;
    }

    /// <summary>
    /// Frames of 1/60 s until the time has passed or the application quits.
    /// </summary>
    public void Wait(float seconds)
    {
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
        for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            Frame();
    }

    /// <summary>
    /// Puts the cursor over a world point as the main camera shows it.
    /// </summary>
    public void Aim(Vector3 world)
    {
        aimed = world;
        Engine.SetMousePosition(Camera.main.WorldToScreenPoint(world));
    }

    /// <summary>
    /// Clicks the first active button whose label contains the text.
    /// </summary>
    public string PressButton(string text)
    {
        Button button = FindButton(text);
        if (button == null)
            return "no button \"" + text + "\"";
        if (!button.interactable)
            return "button \"" + text + "\" is not interactable";
        button.onClick.Invoke();
        return "";
    }

    /// <summary>
    /// Moves the pointer onto the button or card: the previous one gets its exit, this one its
    /// enter.
    /// </summary>
    public string Hover(string text)
    {
        Button button = FindButton(text);
        if (button == null)
            return "no button \"" + text + "\"";

        PointerEventData pointer = new PointerEventData(UnityEngine.Object.FindAnyObjectByType<EventSystem>());
        if (hovered != null && hovered != button.gameObject)
        {
            foreach (IPointerExitHandler handler in hovered.GetComponents<IPointerExitHandler>())
                handler.OnPointerExit(pointer);
        }

        hovered = button.gameObject;
        foreach (IPointerEnterHandler handler in hovered.GetComponents<IPointerEnterHandler>())
            handler.OnPointerEnter(pointer);
        return "";
    }

    /// <summary>
    /// What the screen shows: the run's clock, level, kills and health, every visible sprite and
    /// every shown text.
    /// </summary>
    public string Look()
    {
        StringBuilder text = new StringBuilder();
        GameSettings settings = GameSettings.Instance;
        if (settings != null)
        {
            text.Append(string.Format(Invariant, "look: time {0:0.0} s{1}, level {2}, kills {3}, health {4}/{5}",
                settings.ElapsedGameTime, Time.timeScale == 0f ? " (paused)" : "", settings.CurrentLevel,
                settings.KillCount, settings.CurrentHealth, settings.MaxHealth));
        }
        else
        {
            text.Append("look: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        foreach (SpriteRenderer sprite in UnityEngine.Object.FindObjectsOfType<SpriteRenderer>())
        {
            if (!sprite.enabled)
                continue;
            Vector3 p = sprite.transform.position;
            text.Append(string.Format(Invariant, "\n  sprite {0} ({1:0.00}, {2:0.00})", sprite.gameObject.name, p.x, p.y));
        }

        foreach (ParticleSystem particles in UnityEngine.Object.FindObjectsOfType<ParticleSystem>())
        {
            if (particles.particleCount == 0)
                continue;
            Vector3 p = particles.transform.position;
            text.Append(string.Format(Invariant, "\n  particles {0} ({1:0.00}, {2:0.00}) x{3}", particles.gameObject.name, p.x, p.y, particles.particleCount));
        }

        foreach (TMP_Text label in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
        {
            if (label.enabled && !string.IsNullOrEmpty(label.text))
                text.Append("\n  text \"" + label.text.Replace("\n", " / ") + "\"");
        }

        return text.ToString();
    }

    /// <summary>
    /// One frame; the cursor is first put back over the aimed point, since the camera follows the
    /// body and the point would slide away under a still cursor.
    /// </summary>
    private void Frame()
    {
        if (aimed.HasValue && Camera.main != null)
        {
            Engine.SetMousePosition(Camera.main.WorldToScreenPoint(aimed.Value));
        }

        Engine.Step(FrameTime);
    }

    private static Button FindButton(string text)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            foreach (TMP_Text label in button.GetComponentsInChildren<TMP_Text>())
            {
                if (label.text != null && label.text.Contains(text))
                    return button;
            }
        }

        return null;
    }

    private static KeyCode Key(string name)
    {
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    private static int MouseButton(string name)
    {
        switch (name)
        {
            case "left": return 0;
            case "right": return 1;
            case "middle": return 2;
            default: throw new ArgumentException(name);
        }
    }
}
