/*
 * Runs a matching game on the shared Brick field. Three random shapes fall down field columns 1, 4
 * and 7 toward a player row, where the player cycles each column's shape through four masks or
 * fires the whole row upward. Update drops the falling row one step per speed-dependent interval;
 * when it reaches the player row, the shape types of the two rows are compared. A full match
 * scores 25 and spawns new shapes, and a miss costs a life. While the MoveUpPlayerFigures
 * coroutine runs, it sets isMovingUp, which blocks all input and the fall timer.
 */
using System.Collections;
using BrickGame;
using UnityEngine;

public class Identix : MonoBehaviour {

    public float updateDelta;
    public int speedUpAfter;
    public float speedUpDelta;

    /// <summary>
    /// One Figure per shape type 0–3, indexed by the values held in figureType and playerType.
    /// </summary>
    private Figure[] figures = new Figure[4];

    /// <summary>
    /// Shape type per column for the falling row (figureType) and for the player row (playerType);
    /// column k is drawn at field column k*3+1.
    /// </summary>
    private int[] figureType = new int[3];
    private int[] playerType = new int[3];

    private float time;
    private float delta;

    /// <summary>
    /// Row of the falling shapes (figuresI) and of the player shapes (playerI); a round resolves
    /// when the two are equal.
    /// </summary>
    private int figuresI;
    private int playerI;

    /// <summary>
    /// Score at which the next speed step happens; it rises by speedUpAfter after each step and is
    /// only reset when a game starts with zero score.
    /// </summary>
    private int speedUpAfter2;

    private bool isMovingUp;

    void Start() {
        if (Brick.scores == 0) {
            Brick.lifes = 4;
            speedUpAfter2 = speedUpAfter;
            GameObject.Find("Start").audio.Play();
        }
        Brick.ClearField();
        Brick.RenderLifes();

        isMovingUp = false;

        // Higher levels put the player row nearer the top, so shapes fall fewer rows: level 3
        // gives row 16.
        playerI = 19 - Brick.level;

        playerType[0] = 2;
        playerType[1] = 1;
        playerType[2] = 0;

        time = 0;

        for (int k = 0; k < 4; ++k) {
            figures[k] = new Figure(k);
        }

        // GenerateNewFigures also draws the player shapes at playerI, which is how they first
        // appear on the cleared field.
        GenerateNewFigures();
    }

    /// <summary>
    /// Re-runs the whole setup each time the object is enabled, restarting the round while score,
    /// level and speed stay in Brick.
    /// </summary>
    void OnEnable() {
        Start();
    }

    void Update() {
        if (Brick.isGamePaused) {
            return;
        }

        time += Time.deltaTime;
        // Each speed step shortens the fall interval: updateDelta 1, speedUpDelta 0.1 and speed 3
        // give one row every 0.8 s.
        delta = updateDelta - (Brick.speed - 1) * speedUpDelta;

        if (Brick.IsButtonDown("Left") && !isMovingUp) {
            transform.GetChild(0).audio.Play();
            ChangePlayerFigure(0);
        }
        if (Brick.IsButtonDown("Up") && !isMovingUp) {
            transform.GetChild(0).audio.Play();
            ChangePlayerFigure(1);
        }
        if (Brick.IsButtonDown("Right") && !isMovingUp) {
            transform.GetChild(0).audio.Play();
            ChangePlayerFigure(2);
        }
        if (Brick.IsButtonDown("Fire") && !isMovingUp) {
            transform.GetChild(1).audio.Play();
            StartCoroutine(MoveUpPlayerFigures());
        }

        if (time >= delta && !isMovingUp) {
            MoveDownFigures();

            // MoveDownFigures has just drawn the falling row over the player row, so the match is
            // judged from the type arrays, not from pixels.
            if (playerI == figuresI) {
                if (CheckIdentix()) {
                    transform.GetChild(2).audio.Play();
                    Brick.scores += 25;
                    Brick.BreakTheRecord(gameObject.name);
                    if (Brick.scores >= speedUpAfter2 && 
						Brick.speed < 9) {
                        speedUpAfter2 += speedUpAfter;
                        Brick.speed++;
                    }
                }
                else {
                    // On a miss the method returns at once, leaving the shapes in place while
                    // GameOver or FadeInOut takes over.
                    Brick.lifes--;
                    Brick.RenderLifes();
                    transform.GetChild(3).audio.Play();
                    if (Brick.lifes == 0) {
                        Brick.GameOver(gameObject);
                    }
                    else {
                        StartCoroutine(Brick.FadeInOut(gameObject, null));
                    }
                    return;
                }
                GenerateNewFigures();
            }
            time = 0;
        }
    }

    void GenerateNewFigures() {
        // Erasing the old falling row can clear pixels of the player row when both share a row, so
        // the player shapes are redrawn right after it.
        for (int i = 0; i < 3; ++i) {
            Brick.DrawOnField(figuresI, i * 3 + 1, 
							  figures[figureType[i]].mask, 0);
            Brick.DrawOnField(playerI, i * 3 + 1, 
					   		  figures[playerType[i]].mask, 1);
        }
        time = 0;
        figuresI = 0;
        for (int i = 0; i < 3; ++i) {
            // The integer Random.Range excludes its upper bound, so each column gets a type from 0
            // to 3.
            figureType[i] = Random.Range(0, 4);
            Brick.DrawOnField(figuresI, i * 3 + 1, 
							  figures[figureType[i]].mask, 1);
        }
        Brick.Render();
    }

    void ChangePlayerFigure(int i) {
        Brick.DrawOnField(playerI, i * 3 + 1, figures[playerType[i]].mask, 0);
        // Cycles the column's shape 0→1→2→3→0.
        playerType[i] = (playerType[i] + 1) % 4;
        Brick.DrawOnField(playerI, i * 3 + 1, figures[playerType[i]].mask, 1);
        Brick.Render();
    }

    IEnumerator MoveUpPlayerFigures() {
        isMovingUp = true;
        // Each step erases the shapes one row lower, draws them one row higher and yields, so the
        // rise shows one row per frame.
        for (int i = playerI - 1; i >= figuresI; --i) {
            for (int j = 0; j < 3; ++j) {
                Brick.DrawOnField(i + 1, j * 3 + 1, 
								  figures[playerType[j]].mask, 0);
                Brick.DrawOnField(i, j * 3 + 1, 
							      figures[playerType[j]].mask, 1);
            }
            Brick.Render();
            if (i == figuresI) {
                if (CheckIdentix()) {
                    Brick.scores += 25;
                    Brick.BreakTheRecord(gameObject.name);
                    transform.GetChild(2).audio.Play();
                    if (Brick.scores >= speedUpAfter2 && Brick.speed < 9) {
                        speedUpAfter2 += speedUpAfter;
                        Brick.speed++;
                    }
                    GenerateNewFigures();
                }
                else {
                    // On a miss the rising copies are erased, the player row is restored at
                    // playerI, and the falling shapes are redrawn because the erase cleared the
                    // cells they share.
                    for (int j = 0; j < 3; ++j) {
                        Brick.DrawOnField(i, j * 3 + 1, 
										  figures[playerType[j]].mask, 0);
                        Brick.DrawOnField(playerI, j * 3 + 1, 
										  figures[playerType[j]].mask, 1);
                        Brick.DrawOnField(i, j * 3 + 1, 
										  figures[figureType[j]].mask, 1);
                    }
                    Brick.Render();
                }
                // Setting i to 0 ends the loop after the decrement, since figuresI is never below
                // 0.
                i = 0;
            }
            yield return true;
        }
        isMovingUp = false;
    }

    void MoveDownFigures() {
        for (int i = 0; i < 3; ++i) {
            Brick.DrawOnField(figuresI, i * 3 + 1, 
							  figures[figureType[i]].mask, 0);
            Brick.DrawOnField(figuresI + 1, i * 3 + 1, 
							  figures[figureType[i]].mask, 1);
        }
        figuresI++;
        Brick.Render();
    }

    /// <summary>
    /// True only when all three columns hold the same type in both rows.
    /// </summary>
    bool CheckIdentix() {
        bool ok = true;
        for (int i = 0; i < 3; ++i) {
            if (playerType[i] != figureType[i]) {
                ok = false;
            }
        }
        return ok;
    }

    /// <summary>
    /// Type 0 lights one cell, type 1 two, type 2 three and type 3 all four cells of its 2x2 mask.
    /// </summary>
    class Figure {
        public int[,] mask;

        public Figure(int i) {
            if (i == 0) {
                mask = new int[2,2] {{0, 0}, {1, 0}};
            }
            else if (i == 1) {
                mask = new int[2,2] {{1, 0}, {1, 0}};
            }
            else if (i == 2) {
                mask = new int[2,2] {{1, 0}, {1, 1}};
            }
            else if (i == 3) {
                mask = new int[2,2] {{1, 1}, {1, 1}};
            }
        }
    }
}
