// Plays one of the five games in a terminal, doing what the Unity scene and player
// would: builds the scene, feeds keys to the buttons, runs frames, prints the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BrickGame;
using UnityEngine;

public static class Play {

    // Each game with its inspector values: updateDelta, speedUpAfter and speedUpDelta.
    private static readonly Dictionary<string, (Type type, float updateDelta, int speedUpAfter, float speedUpDelta)> games =
        new Dictionary<string, (Type, float, int, float)> {
            { "SnakeGame", (typeof(SnakeGame), 0.5f, 100, 0.05f) },
            { "Racing", (typeof(Racing), 0.15f, 100, 0.01f) },
            { "Shooter", (typeof(Shooter), 2f, 50, 0.15f) },
            { "Tanks", (typeof(Tanks), 0.5f, 100, 0.04f) },
            { "Identix", (typeof(Identix), 0.5f, 100, 0.04f) }
        };

    /// <summary>
    /// Q and Escape are checked before this lookup; other unmapped keys are skipped.
    /// </summary>
    private static readonly Dictionary<ConsoleKey, string> buttons = new Dictionary<ConsoleKey, string> {
        { ConsoleKey.LeftArrow, "Left" },
        { ConsoleKey.RightArrow, "Right" },
        { ConsoleKey.UpArrow, "Up" },
        { ConsoleKey.DownArrow, "Down" },
        { ConsoleKey.Spacebar, "Fire" }
    };

    public static int Main(string[] args) {
        // Digit gives 0 for anything but one digit from 1 to 9, so "0" or "12" fail the check
        // below; a missing argument means 1.
        int level = args.Length > 1 ? Digit(args[1]) : 1;
        int speed = args.Length > 2 ? Digit(args[2]) : 1;
        if (args.Length == 0 || !games.ContainsKey(args[0]) || level == 0 || speed == 0) {
            Console.WriteLine("Usage: Play GAME [LEVEL] [SPEED], GAME one of SnakeGame, Racing, Shooter, " +
                              "Tanks, Identix; LEVEL and SPEED from 1 to 9");
            return 1;
        }
        Scene(args[0], level, speed);

        Console.Clear();
        Console.CursorVisible = false;
        Stopwatch clock = Stopwatch.StartNew();
        while (true) {
            List<string> pressed = new List<string>();
            // All keys queued since the last pass reach the same frame.
            while (Console.KeyAvailable) {
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Q || key.Key == ConsoleKey.Escape) {
                    Console.CursorVisible = true;
                    return 0;
                }
                if (buttons.TryGetValue(key.Key, out string button)) {
                    pressed.Add(button);
                    Engine.SetButton(button, true);
                }
            }
            // The delta is the wall time since the previous frame, sleep and drawing included.
            Engine.Frame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            // A terminal reports no key-up, so each press is released after its frame, making it
            // held and down for that one frame only.
            foreach (string button in pressed) {
                Engine.SetButton(button, false);
            }

            string[] field = GameObject.Find("Field").guiText.text.Split('\n');
            string[] panel = {
                "Scores " + GameObject.Find("Scores").guiText.text, "",
                "Record " + GameObject.Find("Record").guiText.text, "",
                "Lifes  " + GameObject.Find("Lifes").guiText.text
            };
            // Homing the cursor redraws over the last screen; PadRight(12) blanks leftovers, so
            // "Scores 100" followed by "Scores 0" leaves no stray "00".
            Console.SetCursorPosition(0, 0);
            for (int i = 0; i < field.Length; ++i) {
                Console.WriteLine(field[i] + "   " + (i < panel.Length ? panel[i] : "").PadRight(12));
            }
            Thread.Sleep(16);
        }
    }

    private static int Digit(string text) {
        return text.Length == 1 && text[0] >= '1' && text[0] <= '9' ? text[0] - '0' : 0;
    }

    // The scene that Unity's would hold, with the game's object active and started.
    public static GameObject Scene(string game, int level, int speed) {
        // Brick's statics outlive a scene, so they are reset along with the engine's objects,
        // coroutines, buttons and time.
        Engine.Clear();
        Brick.scores = 0;
        Brick.ClearField();
        Brick.isGamePaused = false;
        Brick.level = level;
        Brick.speed = speed;

        // These names are what GameObject.Find looks up; Render, RenderLifes, BreakTheRecord and
        // the main loop read the four GUIText objects.
        new GameObject("Start").AddComponent<AudioSource>();
        foreach (string name in new[] { "Field", "Scores", "Record", "Lifes" }) {
            new GameObject(name).AddComponent<GUIText>();
        }
        GameObject gameObject = new GameObject(game);
        for (int i = 0; i < 4; ++i) {
            GameObject sound = new GameObject("Sound " + i);
            sound.AddComponent<AudioSource>();
            sound.transform.parent = gameObject.transform;
        }

        var values = games[game];
        // Inactive while the script is added, the object gets OnEnable only at SetActive(true)
        // below, after the values are set; Start waits for the first Frame.
        gameObject.SetActive(false);
        Component script = gameObject.AddComponent(values.type);
        // Each game type needs public fields with these names: GetField gives null for a missing
        // one and SetValue then throws.
        values.type.GetField("updateDelta").SetValue(script, values.updateDelta);
        values.type.GetField("speedUpAfter").SetValue(script, values.speedUpAfter);
        values.type.GetField("speedUpDelta").SetValue(script, values.speedUpDelta);
        if (script is SnakeGame snake) {
            // File.ReadAllText throws if SnakeLevels.txt is not beside the program.
            snake.snakeLevels = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "SnakeLevels.txt")));
        }
        // With scores at 0 this never sets a record; it only shows the stored one in Record.
        Brick.BreakTheRecord(game);
        gameObject.SetActive(true);
        return gameObject;
    }
}
