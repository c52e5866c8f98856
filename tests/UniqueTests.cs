// Plays the start's scene through the engine stand-in: fixed frame time and seed, no saved best score.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UniqueTests : IDisposable
{
    /// <summary>
    /// Every Step is 1/64 s, exact in binary; Run rounds up to whole frames, so Run(0.6f) plays 39
    /// frames (0.609 s) and Run(0.2f) plays 13.
    /// </summary>
    const float Frame = 1f / 64;
    readonly StringWriter output = new StringWriter();
    Unique game;
    Vector3[] places;

    public UniqueTests()
    {
        // With no prefs file the best score starts at 0, and the fixed seed makes every run draw
        // the same random numbers.
        File.Delete("PlayerPrefs.txt");
        UnityEngine.Random.InitState(1);
        // Captures the stub's "sound: ..." lines for the EndsWith checks.
        Console.SetOut(output);
        Launch();
    }

    // The scene goes with its test, as when Unity leaves it
    public void Dispose() => game.gameObject.SetActive(false);

    void Launch()
    {
        // The stub's behaviour list keeps every scene ever built, so the last one is switched off,
        // which in the stub stops its Update and coroutines.
        game?.gameObject.SetActive(false);
        game = Program.BuildScene();
        // Starting places, so Look can report each grid's offset from its own place.
        places = game.Grids.Select(g => g.localPosition).ToArray();
        Run(Frame);
    }

    static void Run(float seconds)
    {
        for (int i = 0; i < Math.Ceiling(seconds / Frame); i++) MonoBehaviour.Step(Frame);
    }

    int Hearts => game.HPS.Count(h => h.activeInHierarchy);

    float Bar => game.TimeLine.sizeDelta.x;

    string Text(int i) => game.Grids[i].Find("Text").GetComponent<Text>().text;

    void Tap(int i) => Assert.True(Program.Click(game.Grids[i].gameObject));

    // What a player sees of grid i; of a number, whether it is a multiple of the others' common factor
    string Look(int i)
    {
        RectTransform grid = game.Grids[i];
        string text = Text(i);
        if (int.TryParse(text, out int n))
        {
            // The common factor is the gcd of the other 15 numbers: with others 12, 18 and 30, it
            // is 6, and a 9 gives 9 % 6 = 3, so "False". Every other grid must show a number, else
            // int.Parse throws.
            text = (n % Enumerable.Range(0, 16).Where(j => j != i).Select(j => int.Parse(Text(j))).Aggregate(Gcd) == 0).ToString();
        }
        // Two grids look alike only when text, offset, turn, scale and alpha all agree.
        return $"{text} {grid.localPosition.x - places[i].x:0.0} {grid.localPosition.y - places[i].y:0.0}"
            + $" {grid.localRotation.eulerAngles.z:0} {grid.localScale.x:0.00} {grid.GetComponent<Image>().color.a:0.00}";
    }

    static int Gcd(int a, int b) => b == 0 ? a : Gcd(b, a % b);

    // The one grid that differs, 0.1 s plus half a gridTime into the level
    int Odd()
    {
        string[] looks = Enumerable.Range(0, 16).Select(Look).ToArray();
        int[] odd = Enumerable.Range(0, 16).Where(i => looks.Count(l => l == looks[i]) == 1).ToArray();
        Assert.Single(odd);
        // Exactly one unique look and two looks in all means fifteen grids alike and one
        // different.
        Assert.Equal(2, looks.Distinct().Count());
        return odd[0];
    }

    // The bar is nearly out, and out within 0.2 s
    void BarRunsOut()
    {
        Assert.InRange(Bar, 1f, 50f);
        Run(0.2f);
        Assert.Equal(0f, Bar);
    }

    // Taps the odd grid of each level till the score is reached
    void ScoreTo(int score)
    {
        for (int s = int.Parse(game.Score.text) + 1; s <= score; s++)
        {
            // 39 frames, 0.609 s, just past the 0.6 s that 0.1 s plus half of gridTime 1 makes.
            Run(0.6f);
            Tap(Odd());
            Assert.Equal(s.ToString(), game.Score.text);
        }
    }

    [Fact]
    public void LaunchShowsStartAndTheSavedBestScore()
    {
        PlayerPrefs.SetInt("BestScore", 7);
        Launch();
        Assert.True(game.StartButton.activeInHierarchy);
        Assert.False(game.AgainButton.activeInHierarchy || game.Content.activeInHierarchy);
        Assert.Equal(0, Hearts);
        Assert.Equal("Best Score:7", game.BestScore.text);
    }

    [Fact]
    public void StartAndAgainBeginAFullGameWhoseBarRunsOverCountTime()
    {
        foreach (GameObject button in new[] { game.StartButton, game.AgainButton })
        {
            // On the second pass Again is clickable only because the first pass ended with the bar
            // run out.
            Assert.True(Program.Click(button));
            Run(Frame);
            Assert.False(Program.Click(game.StartButton));
            Assert.True(game.Content.activeInHierarchy);
            Assert.Equal(3, Hearts);
            Assert.Equal("0", game.Score.text);
            Assert.Equal(1080f, Bar);
            Run(0.6f);
            // The tap misses on purpose, costing a heart while the level goes on.
            Tap((Odd() + 1) % 16);
            // Never two odd grids: no level of the game before goes on after Again
            for (int frame = 40; frame < game.countTime * 64; frame++)
            {
                Run(Frame);
                // One frame after the click and 39 more make 40; the loop checks each frame up to
                // 320 frames, countTime's 5 s at 1/64 s.
                Assert.InRange(Enumerable.Range(0, 16).Select(Look).Distinct().Count(), 1, 2);
            }
            BarRunsOut();
        }
    }

    [Fact]
    public void EveryKindOfLevelHasOneOddGridAndItScores()
    {
        Program.Click(game.StartButton);
        ScoreTo(40);
    }

    [Fact]
    public void TappingTheOddGridScoresGivesAHeartBackAndBringsANewLevel()
    {
        PlayerPrefs.SetInt("BestScore", 1);
        Launch();
        Program.Click(game.StartButton);
        Run(0.6f);
        int odd = Odd();
        // A wrong tap first, so the right one is seen to give back the heart it cost.
        Tap((odd + 1) % 16);
        Tap(odd);
        Assert.Equal(3, Hearts);
        Assert.Equal("1", game.Score.text);
        Assert.Equal("Best Score:1", game.BestScore.text);
        Assert.Equal(1080f, Bar);
        Assert.EndsWith("sound: right" + Environment.NewLine, output.ToString());
        ScoreTo(51);
        Assert.Equal(3, Hearts);
        Assert.Equal("Best Score:51", game.BestScore.text);
        Run(2.5f);
        BarRunsOut();
    }

    [Fact]
    public void WrongTapsTakeHeartsTillTheGameIsOver()
    {
        Program.Click(game.StartButton);
        Run(0.6f);
        int wrong = (Odd() + 1) % 16;
        // Three wrong taps on one grid take the hearts to 2, 1 and 0.
        for (int hearts = 2; hearts >= 0; hearts--)
        {
            Tap(wrong);
            Assert.Equal(hearts, Hearts);
            Assert.EndsWith("sound: wrong" + Environment.NewLine, output.ToString());
            Run(Frame);
        }
        Assert.True(game.AgainButton.activeInHierarchy);
        // With the game over the grids are hidden, so a tap no longer reaches them.
        Assert.False(Program.Click(game.Grids[wrong].gameObject));
    }

    [Fact]
    public void WhenTheBarRunsOutTheGameIsOverAndTheBestScoreIsKept()
    {
        Program.Click(game.StartButton);
        ScoreTo(1);
        // 333 frames, 5.203 s, past countTime's 5 s with no tap.
        Run(5.2f);
        Assert.False(game.Content.activeInHierarchy);
        Assert.True(game.AgainButton.activeInHierarchy);
        Assert.Equal(0, Hearts);
        // The new scene reads the best score back from the prefs file.
        Launch();
        Assert.Equal("Best Score:1", game.BestScore.text);
    }
}
