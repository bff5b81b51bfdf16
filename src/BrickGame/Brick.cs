/*
 * Keeps the handheld's state in statics that callers share: a 20 by 10 field of cells, scores,
 * lifes, level, speed and a pause flag. Shapes are tested with IsSpaceEmpty and drawn with
 * DrawOnField, then Render turns the field and scores into text on the GUIText objects found by
 * name. FadeInOut is a coroutine that sets the pause flag while it sweeps the field a row per
 * frame, then swaps which object is active. GameOver zeroes scores and starts that coroutine on
 * the game's first MonoBehaviour.
 */
using System.Collections;
using System.Text;
using UnityEngine;

namespace BrickGame {

    public class Coords {

        public int i, j;

        public Coords(int i, int j) {
            this.i = i;
            this.j = j;
        }
    }

    // The handheld itself: a field of 20 rows by 10 columns, row 0 at the top,
    // 0 an empty cell and any other value a lit one, with its panel and buttons.
    public static class Brick {

        public static int[,] field = new int[20, 10];

        public static int scores;
        public static int lifes;
        public static int level = 1;
        public static int speed = 1;

        public static bool isGamePaused;

        public static void ClearField() {
            System.Array.Clear(field);
        }

        /// <summary>
        /// Only mask cells equal to 1 are written, so a value of 0 erases a shape; there is no
        /// bounds check, and a cell outside the field throws IndexOutOfRangeException.
        /// </summary>
        public static void DrawOnField(int i, int j, int[,] mask, int value) {
            for (int k = 0; k < mask.GetLength(0); ++k) {
                for (int l = 0; l < mask.GetLength(1); ++l) {
                    if (mask[k, l] == 1) {
                        field[i + k, j + l] = value;
                    }
                }
            }
        }

        public static bool IsSpaceEmpty(int i, int j, int[,] mask) {
            for (int k = 0; k < mask.GetLength(0); ++k) {
                for (int l = 0; l < mask.GetLength(1); ++l) {
                    // A cell off the field counts as taken: at j = 9 a mask whose column 1 holds a
                    // 1 reaches j + l = 10 and fails.
                    if (mask[k, l] == 1 &&
                        (i + k < 0 || i + k >= 20 || j + l < 0 || j + l >= 10 ||
                         field[i + k, j + l] != 0)) {
                        return false;
                    }
                }
            }
            return true;
        }

        public static void Render() {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 20; ++i) {
                if (i > 0) {
                    text.Append('\n');
                }
                for (int j = 0; j < 10; ++j) {
                    text.Append(field[i, j] == 0 ? '.' : '#');
                }
            }
            GameObject.Find("Field").guiText.text = text.ToString();
            GameObject.Find("Scores").guiText.text = scores.ToString();
        }

        public static void RenderLifes() {
            // Lifes 3 gives "###"; a negative count throws.
            GameObject.Find("Lifes").guiText.text = new string('#', lifes);
        }

        public static bool IsButtonDown(string name) {
            return Input.GetButtonDown(name);
        }

        public static bool IsButton(string name) {
            return Input.GetButton(name);
        }

        public static void BreakTheRecord(string game) {
            if (scores > PlayerPrefs.GetInt(game)) {
                PlayerPrefs.SetInt(game, scores);
            }
            GameObject.Find("Record").guiText.text = PlayerPrefs.GetInt(game).ToString();
        }

        // Fills the field from the bottom and clears it from the top, a row a frame,
        // with the games paused; then starts next, or game anew.
        public static IEnumerator FadeInOut(GameObject game, GameObject next) {
            isGamePaused = true;
            // Twenty filling passes and twenty clearing ones, each ending in a yield, take forty
            // frames.
            for (int i = 19; i >= 0; --i) {
                for (int j = 0; j < 10; ++j) {
                    field[i, j] = 1;
                }
                Render();
                yield return null;
            }
            for (int i = 0; i < 20; ++i) {
                for (int j = 0; j < 10; ++j) {
                    field[i, j] = 0;
                }
                Render();
                yield return null;
            }
            isGamePaused = false;
            game.SetActive(false);
            // With no next the same game is deactivated and reactivated, so its OnEnable runs
            // again.
            if (next == null) {
                next = game;
            }
            next.SetActive(true);
        }

        public static void GameOver(GameObject game) {
            scores = 0;
            game.GetComponent<MonoBehaviour>().StartCoroutine(FadeInOut(game, null));
        }
    }
}
