/*
 * Unit tests for the static Brick drawing helpers, all sharing the static field, scores and three
 * named text objects. DrawOnField, IsSpaceEmpty and Render are checked against a 20-by-10 field,
 * and BreakTheRecord against stored records. Because every test mutates the same statics, parallel
 * test runs are turned off for the assembly.
 */
using BrickGame;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BrickTests {

    /// <summary>
    /// xUnit builds a new instance for each test, so this resets the engine, field and scores
    /// before every test. It also creates the Field, Scores and Record text objects that the tests
    /// read back through GameObject.Find.
    /// </summary>
    public BrickTests() {
        Engine.Clear();
        Brick.ClearField();
        Brick.scores = 0;
        foreach (string name in new[] { "Field", "Scores", "Record" }) {
            new GameObject(name).AddComponent<GUIText>();
        }
    }

    /// <summary>
    /// A 2x2 mask with its top-right cell zero, so tests can tell masked cells from drawn ones.
    /// </summary>
    private static readonly int[,] hook = { { 1, 0 }, { 1, 1 } };

    [Fact]
    public void DrawOnFieldLeavesMaskZerosAlone() {
        Brick.field[0, 1] = 7;
        Brick.DrawOnField(0, 0, hook, 3);
        Assert.Equal(new[] { 3, 7, 3, 3 },
                     new[] { Brick.field[0, 0], Brick.field[0, 1], Brick.field[1, 0], Brick.field[1, 1] });
        // Drawing with 0 erases only the masked cells, so the 7 under the mask's zero survives.
        Brick.DrawOnField(0, 0, hook, 0);
        Assert.Equal(7, Brick.field[0, 1]);
        Assert.Equal(0, Brick.field[1, 1]);
    }

    [Fact]
    public void IsSpaceEmptyRefusesALitCellAndTheOutside() {
        Brick.field[0, 1] = 5;
        // A lit cell under a mask zero does not block; one under a mask one does.
        Assert.True(Brick.IsSpaceEmpty(0, 0, hook));
        Brick.field[1, 1] = 5;
        Assert.False(Brick.IsSpaceEmpty(0, 0, hook));
        // With a 2x2 mask, the highest legal origin is (18, 8), the last rows 18-19 and columns
        // 8-9 of the 20-by-10 field.
        Assert.True(Brick.IsSpaceEmpty(18, 8, hook));
        Assert.False(Brick.IsSpaceEmpty(19, 8, hook));
        Assert.False(Brick.IsSpaceEmpty(18, 9, hook));
        Assert.False(Brick.IsSpaceEmpty(-1, 3, hook));
    }

    [Fact]
    public void RenderShowsTheFieldAsItWasAtTheCall() {
        Brick.scores = 30;
        Brick.DrawOnField(18, 0, hook, 1);
        Brick.Render();
        // Erasing after Render must not change the text until Render runs again.
        Brick.DrawOnField(18, 0, hook, 0);
        string[] lines = GameObject.Find("Field").guiText.text.Split('\n');
        Assert.Equal(20, lines.Length);
        Assert.Equal("..........", lines[17]);
        Assert.Equal("#.........", lines[18]);
        Assert.Equal("##........", lines[19]);
        Assert.Equal("30", GameObject.Find("Scores").guiText.text);
        Brick.Render();
        Assert.DoesNotContain("#", GameObject.Find("Field").guiText.text);
    }

    [Fact]
    public void BreakTheRecordKeepsTheBestOfEachGame() {
        Brick.scores = 50;
        Brick.BreakTheRecord("RecordA");
        Brick.scores = 20;
        Brick.BreakTheRecord("RecordA");
        Assert.Equal("50", GameObject.Find("Record").guiText.text);
        // Each key keeps its own best, so RecordB shows its first score of 20 while RecordA stays
        // at 50.
        Brick.BreakTheRecord("RecordB");
        Assert.Equal("20", GameObject.Find("Record").guiText.text);
        Assert.Equal(50, PlayerPrefs.GetInt("RecordA"));
    }
}
