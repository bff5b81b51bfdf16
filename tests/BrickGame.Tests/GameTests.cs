/*
 * Scenario tests that load each game through Play.Scene and drive it frame by frame. They press
 * buttons through Engine and check the resulting field cells, rendered rows, scores and lives.
 * Games with random content seed Random first, so the same obstacles, bricks and figures come up
 * on every run. The last two tests follow a lost life through the pause and fade to a restart, and
 * follow the final lost life to a new game.
 */
using BrickGame;
using UnityEngine;
using Xunit;

public class GameTests {

    private static void Frames(int count, float delta) {
        for (int k = 0; k < count; ++k) {
            Engine.Frame(delta);
        }
    }

    /// <summary>
    /// Holds the button down for exactly one frame and then releases it, so each call acts as one
    /// tap.
    /// </summary>
    private static void Press(string button, float delta) {
        Engine.SetButton(button, true);
        Engine.Frame(delta);
        Engine.SetButton(button, false);
    }

    private static string Row(int i) {
        return GameObject.Find("Field").guiText.text.Split('\n')[i];
    }

    [Fact]
    public void SnakeMovesACellAStepTurnsAndLosesALifeAtTheWall() {
        Play.Scene("SnakeGame", 1, 1);
        Engine.Frame(1f);
        Assert.Equal(new[] { 0, 1, 1, 1 },
                     new[] { Brick.field[8, 0], Brick.field[9, 0], Brick.field[10, 0], Brick.field[11, 0] });
        // The head turns from row 11 into column 1 while the tail leaves row 9. Eight more
        // one-second steps reach column 9 with no life lost, and the ninth step hits the wall.
        Press("Right", 1f);
        Assert.Equal(new[] { 0, 1, 1 }, new[] { Brick.field[9, 0], Brick.field[11, 0], Brick.field[11, 1] });
        Frames(8, 1f);
        Assert.Equal(1, Brick.field[11, 9]);
        Assert.Equal(4, Brick.lifes);
        Engine.Frame(1f);
        Assert.Equal(3, Brick.lifes);
    }

    [Fact]
    public void RacingCarChangesLanesAndACrashCostsALife() {
        Random.InitState(1);
        Play.Scene("Racing", 1, 1);
        Press("Right", 0.01f);
        Assert.Equal(".....###..", Row(17));
        Press("Left", 0.01f);
        Assert.Equal("..###.....", Row(17));
        // Steps in 0.2 s frames until the first crash, capped at 500 frames. Expecting exactly 3
        // lives means the frame that ends the loop costs only one life.
        for (int k = 0; k < 500 && Brick.lifes == 4; ++k) {
            Engine.Frame(0.2f);
        }
        Assert.Equal(3, Brick.lifes);
    }

    [Fact]
    public void ShooterShotBreaksTheFirstBrickAboveItAndScores1() {
        Random.InitState(1);
        Play.Scene("Shooter", 2, 1);
        Engine.Frame(0.2f);
        Assert.Equal(new[] { 1, 1 }, new[] { Brick.field[0, 4], Brick.field[1, 4] });
        Press("Fire", 0.02f);
        // The shot appears in row 18 under column 4 with value 3. Then 25 frames of 0.02 s let it
        // clear row 1 but leave row 0.
        Assert.Equal(3, Brick.field[18, 4]);
        Frames(25, 0.02f);
        Assert.Equal(new[] { 1, 0, 0 }, new[] { Brick.field[0, 4], Brick.field[1, 4], Brick.field[18, 4] });
        Assert.Equal(1, Brick.scores);
    }

    [Fact]
    public void TanksTankTurnsMovesAndItsShotScores10OnAnEnemy() {
        Random.InitState(1);
        Play.Scene("Tanks", 1, 1);
        Press("Left", 0.2f);
        Assert.Equal(new[] { 0, 1, 1 }, new[] { Brick.field[9, 3], Brick.field[10, 3], Brick.field[9, 5] });
        Press("Left", 0.2f);
        Assert.Equal(new[] { 1, 1, 0 }, new[] { Brick.field[9, 3], Brick.field[10, 2], Brick.field[9, 5] });
        Press("Left", 0.2f);
        Press("Left", 0.2f);
        Press("Up", 0.2f);
        Assert.Equal(new[] { 1, 0 }, new[] { Brick.field[9, 1], Brick.field[9, 0] });
        // Fires until the first score, capped at 600 shots. The first hit must add exactly 10.
        for (int k = 0; k < 600 && Brick.scores == 0; ++k) {
            Press("Fire", 0.1f);
        }
        Assert.Equal(10, Brick.scores);
    }

    // The type of each of the three figures at row i: a figure of type t lights t + 1 cells.
    private static int[] Figures(int i) {
        // Sums the 2x2 block at columns 3f+1 and 3f+2. For example, three lit cells sum to 3,
        // giving type 2; a fully lit block gives type 3.
        int[] types = new int[3];
        for (int f = 0; f < 3; ++f) {
            types[f] = Brick.field[i, f * 3 + 1] + Brick.field[i, f * 3 + 2] +
                       Brick.field[i + 1, f * 3 + 1] + Brick.field[i + 1, f * 3 + 2] - 1;
        }
        return types;
    }

    [Fact]
    public void IdentixButtonsChangeFiguresMatchesScoreAndAMismatchCostsALife() {
        Random.InitState(1);
        Play.Scene("Identix", 1, 1);
        Engine.Frame(0.01f);
        string[] buttons = { "Left", "Up", "Right" };
        Assert.Equal(new[] { 2, 1, 0 }, Figures(18));
        // Fired figures fly up to the falling ones and back; no button changes them on the way.
        Press("Fire", 0.01f);
        Press("Left", 0.01f);
        Frames(20, 0.01f);
        Assert.Equal(new[] { 2, 1, 0 }, Figures(18));
        for (int f = 0; f < 3; ++f) {
            Press(buttons[f], 0.01f);
        }
        int[] player = Figures(18);
        Assert.Equal(new[] { 3, 2, 1 }, player);

        int[] falling = Figures(0);
        for (int f = 0; f < 3; ++f) {
            // Each press steps the figure's type by one modulo 4. A player type 3 against a
            // falling type 1 takes two presses, 3 to 0 to 1.
            for (int type = player[f]; type != falling[f]; type = (type + 1) % 4) {
                Press(buttons[f], 0.01f);
            }
        }
        // Nine seconds in half-second frames let the falling figures reach the player. A full
        // match adds 25 and keeps all 4 lives.
        Frames(18, 0.5f);
        Assert.Equal(25, Brick.scores);
        Assert.Equal(4, Brick.lifes);

        // The player figures still equal the old falling ones. If the next first figure repeats
        // that type, one Left press forces a mismatch.
        if (Figures(0)[0] == falling[0]) {
            Press("Left", 0.01f);
        }
        Frames(18, 0.5f);
        Assert.Equal(3, Brick.lifes);
        Assert.Equal(25, Brick.scores);
    }

    // The snake heads up column 1, eats the food at (1, 1) and runs into the top.
    private static void SnakeScoresAndHitsTheTop() {
        Press("Right", 1f);
        Press("Up", 1f);
        for (int k = 0; k < 20 && !Brick.isGamePaused; ++k) {
            Engine.Frame(1f);
        }
    }

    [Fact]
    public void ALostLifeFadesAndRestartsTheGameWithItsScoresKept() {
        Random.InitState(1);
        Play.Scene("SnakeGame", 1, 1);
        SnakeScoresAndHitsTheTop();
        Assert.Equal(3, Brick.lifes);
        int scores = Brick.scores;
        // The food at (1, 1) was eaten before the crash, so at least 10 points were scored.
        Assert.True(scores >= 10);
        Assert.Equal(new string('#', 10), Row(19));
        // The pause lasts 40 frames of 0.02 s: still paused after 39 and running again after the
        // 40th. The snake restarts at rows 8-9 of column 0 with the scores kept.
        Frames(39, 0.02f);
        Assert.True(Brick.isGamePaused);
        Engine.Frame(0.02f);
        Assert.False(Brick.isGamePaused);
        Assert.Equal(scores, Brick.scores);
        Assert.Equal("###", GameObject.Find("Lifes").guiText.text);
        Assert.Equal(new[] { 1, 1, 0 }, new[] { Brick.field[8, 0], Brick.field[9, 0], Brick.field[11, 0] });
        Engine.Frame(1f);
        Assert.Equal(1, Brick.field[11, 0]);
    }

    [Fact]
    public void TheLastLifeLostEndsInGameOverAndANewGame() {
        Random.InitState(1);
        Play.Scene("SnakeGame", 1, 1);
        Engine.Frame(0.01f);
        Brick.lifes = 1;
        SnakeScoresAndHitsTheTop();
        // Losing the last life clears the scores at once, before the pause ends; 40 frames later a
        // new game starts with 4 lives and 0 shown.
        Assert.Equal(0, Brick.scores);
        Frames(40, 0.02f);
        Assert.False(Brick.isGamePaused);
        Assert.Equal(4, Brick.lifes);
        Assert.Equal("####", GameObject.Find("Lifes").guiText.text);
        Assert.Equal("0", GameObject.Find("Scores").guiText.text);
    }
}
