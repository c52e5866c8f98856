// The start: does the engine's part for Unique in place of Unity's scene, which is not in the repo.
// Builds the objects that Unique's fields need, runs frames in real time and carries out typed commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Printed at launch and for any nonempty line that names no button.
    /// </summary>
    const string Help = "commands: start, again, tap N (0 to 15); an empty line shows the screen";

    /// <summary>
    /// Wires the scene by hand: the root carries Unique, and both buttons call StartGame, so Start
    /// and Again begin a game the same way; the tests build their scenes here too.
    /// </summary>
    public static Unique BuildScene()
    {
        RectTransform canvas = Make<RectTransform>("Canvas", null);
        Unique game = canvas.gameObject.AddComponent<Unique>();
        // These clip names are what the stub's AudioSource.Play prints, so taps show on the
        // console as "sound: right" or "sound: wrong".
        canvas.gameObject.AddComponent<AudioSource>().clip = "right";
        canvas.gameObject.AddComponent<AudioSource>().clip = "wrong";
        game.Score = Make<Text>("Score", canvas);
        game.BestScore = Make<Text>("BestScore", canvas);
        game.StartButton = Make<Button>("StartButton", canvas).gameObject;
        game.AgainButton = Make<Button>("AgainButton", canvas).gameObject;
        game.StartButton.GetComponent<Button>().onClick.AddListener(game.StartGame);
        game.AgainButton.GetComponent<Button>().onClick.AddListener(game.StartGame);
        game.HPS = Enumerable.Range(0, 3).Select(i => Make<RectTransform>("Heart" + i, canvas).gameObject).ToArray();
        RectTransform content = Make<RectTransform>("Content", canvas);
        game.Content = content.gameObject;
        game.TimeLine = Make<RectTransform>("TimeLine", content);
        // A full bar is 1080 wide; the tests expect 1080 at the start of a level and 0 once it has
        // run out.
        game.TimeLine.sizeDelta = new Vector2(1080f, 20f);
        game.countTime = 5f;
        game.gridTime = 1f;
        game.Grids = new RectTransform[16];
        for (int i = 0; i < 16; i++)
        {
            RectTransform grid = game.Grids[i] = Make<RectTransform>("Grid" + i, content);
            // A 4 by 4 layout, 270 apart and centred on 0: grid 0 sits at (-405, 405), grid 5 at
            // (-135, 135) and grid 15 at (405, -405).
            grid.localPosition = new Vector3(i % 4 * 270 - 405, 405 - i / 4 * 270, 0f);
            grid.gameObject.AddComponent<Image>();
            grid.gameObject.AddComponent<Button>();
            Make<Text>("Text", grid);
        }
        return game;
    }

    // A UI object under parent, with a RectTransform and a T
    static T Make<T>(string name, Component parent) where T : Component, new()
    {
        GameObject gameObject = new GameObject(name, parent?.gameObject);
        // When T is RectTransform the cast succeeds and no second component is added; any other T
        // gets both.
        return gameObject.AddComponent<RectTransform>() as T ?? gameObject.AddComponent<T>();
    }

    // As in Unity, a click reaches a button only when it and all its parents are active
    public static bool Click(GameObject button)
    {
        if (!button.activeInHierarchy) return false;
        button.GetComponent<Button>().onClick.Invoke();
        return true;
    }

    public static void Main()
    {
        Unique game = BuildScene();
        // Console.ReadLine blocks, so a reader thread queues the lines; CompleteAdding at the end
        // of input lets the loop stop once the queue is drained.
        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Add(line.Trim());
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        Console.WriteLine(Help);

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        // A zero-length first frame runs every Start before any command arrives.
        MonoBehaviour.Step(0f);
        while (!commands.IsCompleted)
        {
            // Waits at most 16 ms, so frames keep running while nobody types, each lasting the
            // real time since the last one.
            bool had = commands.TryTake(out string command, 16);
            if (had) Carry(game, command);
            double now = clock.Elapsed.TotalSeconds;
            MonoBehaviour.Step((float)(now - last));
            last = now;
            // Printed after the frame so it includes that frame's work; an empty line carries no
            // command and only reaches this.
            if (had) Show(game);
        }
    }

    static void Carry(Unique game, string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // start and again must be the whole line, while tap takes a number 0 to 15 after any run
        // of spaces: "tap 16" or "tap x" gives null and so the help.
        GameObject button = command == "start" ? game.StartButton
            : command == "again" ? game.AgainButton
            : words.Length == 2 && words[0] == "tap" && int.TryParse(words[1], out int n) && n >= 0 && n < 16 ? game.Grids[n].gameObject
            : null;
        if (button != null && !Click(button)) Console.WriteLine(command + ": not on the screen");
        else if (button == null && command != "") Console.WriteLine(Help);
    }

    static void Show(Unique game)
    {
        Console.WriteLine($"score {game.Score.text} | {game.BestScore.text} | hearts {game.HPS.Count(h => h.activeInHierarchy)}"
            + (game.StartButton.activeInHierarchy ? " | Start shows" : "") + (game.AgainButton.activeInHierarchy ? " | Again shows" : ""));
        if (!game.Content.activeInHierarchy) return;
        Console.WriteLine($"bar {game.TimeLine.sizeDelta.x:0}");
        for (int i = 0; i < 16; i++)
        {
            RectTransform grid = game.Grids[i];
            Console.WriteLine($"grid {i,2}: text '{grid.Find("Text").GetComponent<Text>().text}' pos ({grid.localPosition.x:0.0}, {grid.localPosition.y:0.0})"
                + $" rot {grid.localRotation.eulerAngles.z:0.0} scale {grid.localScale.x:0.00} alpha {grid.GetComponent<Image>().color.a:0.00}");
        }
    }
}
