/*
 * Runs a two-lane driving game on the shared Brick field. Each tick shifts every row down by one,
 * feeds the next enemy car into row 0 one mask row at a time, and lights the side walls in columns
 * 0 and 9. The player's car exists only in the rendered frame: it is drawn, rendered and erased at
 * once. This keeps the field to road and enemies only, so a collision is any lit cell under the
 * player's 4x3 block. A crash costs a life and plays a blinking explosion for 1.5 s before
 * GameOver or FadeInOut.
 */
using BrickGame;
using UnityEngine;

public class Racing : MonoBehaviour {

    public float updateDelta;
    public int speedUpAfter;
    public float speedUpDelta;

    /// <summary>
    /// Seconds between ticks; shortened while Fire or Up is held, and fixed at 0.075 during the
    /// explosion.
    /// </summary>
    private float delta = 0.01f;
    private float time;

    private float speedUpAfter2;

    /// <summary>
    /// Tick counter that schedules enemy cars, patterns the walls and alternates the explosion
    /// frames.
    /// </summary>
    private int step;

    /// <summary>
    /// Top row of the player car, so the car fills rows 16–19.
    /// </summary>
    private int playerI = 19 - 3;
    /// <summary>
    /// carI is the tick at which the next enemy car starts entering; carJ is its left column, 2 or
    /// 5, matching the player's lanes.
    /// </summary>
    private int carI;
    private int carJ;

    /// <summary>
    /// Lane index 0 or 1; the car's left column is playerJ*3+2, so column 2 or 5.
    /// </summary>
    private int playerJ;

    private bool isGameOver;

    private float gameOverTime;

    private int[,] car = new int[4, 3] {{0, 1, 0},
                                        {1, 1, 1},
                                        {0, 1, 0},
                                        {1, 0, 1}};
    /// <summary>
    /// All-ones 4x3 mask used to test the whole block under the player car for lit cells.
    /// </summary>
    private int[,] ones = new int[4, 3] {{1, 1, 1},
                                         {1, 1, 1},
                                         {1, 1, 1},
                                         {1, 1, 1}};
    /// <summary>
    /// Two complementary explosion frames; drawing one and erasing the other leaves exactly that
    /// frame in the 4x4 area.
    /// </summary>
    private int[,] expl = new int[4, 4] {{1, 0, 0, 1},
                                         {0, 1, 1, 0},
                                         {0, 1, 1, 0},
                                         {1, 0, 0, 1}};
    private int[,] expl2 = new int[4, 4] {{0, 1, 1, 0},
                                          {1, 0, 0, 1},
                                          {1, 0, 0, 1},
                                          {0, 1, 1, 0}};

    void Start() {
        if (Brick.scores == 0) {
            GameObject.Find("Start").audio.Play();
            Brick.lifes = 4;
            speedUpAfter2 = speedUpAfter;
        }
        Brick.RenderLifes();
        Brick.ClearField();

        // For example, updateDelta 0.5, speedUpDelta 0.05 and speed 3 give a tick every 0.4 s.
        delta = updateDelta - (Brick.speed - 1) * speedUpDelta;
        isGameOver = false;
        gameOverTime = 0;

        step = 0;
        playerI = 16;
        playerJ = 0;
        Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 1);
        Brick.Render();
        Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 0);

        // Schedules the first car 6, 10 or 14 ticks ahead, since Random.Range(1, 4) yields 1 to 3.
        carI = step + Random.Range(1, 4) * 4 + 2;
        carJ = Random.Range(0, 2) * 3 + 2;
    }

    void OnEnable() {
        Start();
    }

    void Update() {
        if (Brick.isGamePaused) {
            return;
        }

        if (Brick.IsButtonDown("Left") && !isGameOver) {
            playerJ = 0;

            Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 1);
            Brick.Render();
            Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 0);

            // Switching lanes checks the new block at once, so steering into a car crashes without
            // waiting for a tick.
            if (!Brick.IsSpaceEmpty(playerI, playerJ * 3 + 2, ones)) {
                if (Brick.lifes > 0) {
                    Brick.lifes--;
                    Brick.RenderLifes();
                }
                transform.GetChild(1).audio.Play();
                isGameOver = true;
            }
        }

        if (Brick.IsButtonDown("Right") && !isGameOver) {
            playerJ = 1;

            Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 1);
            Brick.Render();
            Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 0);

            if (!Brick.IsSpaceEmpty(playerI, playerJ * 3 + 2, ones)) {
                if (Brick.lifes > 0) {
                    Brick.lifes--;
                    Brick.RenderLifes();
                }
                transform.GetChild(1).audio.Play();
                isGameOver = true;
            }
        }

        // The boost is set on press and kept while either button stays held; the next block
        // restores the normal interval once both are released or the game is over.
        if (Brick.IsButtonDown("Fire") || Brick.IsButtonDown("Up")) {
            if (!isGameOver) {
                transform.GetChild(0).audio.Play();
                delta = 0.015f;
            }
        }
        if ((!Brick.IsButton("Fire") && !Brick.IsButton("Up")) || isGameOver) {
            transform.GetChild(0).audio.Stop();
            delta = updateDelta - (Brick.speed - 1) * speedUpDelta;
        }
        if (isGameOver) {
            delta = 0.075f;
        }

        time += Time.deltaTime;

        if (isGameOver) {
            gameOverTime += Time.deltaTime;
        }
        // After 1.5 s of explosion the round ends: GameOver with no lives left, otherwise
        // FadeInOut.
        if (gameOverTime >= 1.5f) {
            if (Brick.lifes == 0) {
                Brick.GameOver(gameObject);
            }
            else {
                StartCoroutine(Brick.FadeInOut(gameObject, null));
            }
            return;
        }

        if (time >= delta) {
            if (isGameOver) {
                if (step % 2 == 0) {
                    // playerJ*3 - playerJ + 2 equals playerJ*2+2, so the 4x4 explosion covers
                    // columns 2–5 or 4–7 and stays inside the 10 columns.
                    Brick.DrawOnField(playerI, playerJ * 3 - playerJ + 2, 
                                      expl, 1);
                    Brick.DrawOnField(playerI, playerJ * 3 - playerJ + 2, 
                                      expl2, 0);
                }
                else {
                    Brick.DrawOnField(playerI, playerJ * 3 - playerJ + 2, 
                                      expl2, 1);
                    Brick.DrawOnField(playerI, playerJ * 3 - playerJ + 2, 
                                      expl, 0);
                }
                Brick.Render();
                step++;
                time = 0;
                return;
            }

            // Columns 3 and 6 are the middle columns of the lanes. An enemy car's middle column
            // reads lit, lit, lit, dark from the top, so row 19 lit under a dark row 18 only
            // occurs on the tick the car's top cell reaches the bottom row. This scores 10 once
            // per passing car.
            if ((Brick.field[19, 3] == 1 && Brick.field[18, 3] == 0) 
                || (Brick.field[19, 6] == 1 && Brick.field[18, 6] == 0)) {
                Brick.scores += 10;
                Brick.BreakTheRecord(gameObject.name);
            }
            if (Brick.scores >= speedUpAfter2 && Brick.speed < 9) {
                speedUpAfter2 += speedUpAfter;
                Brick.speed++;
                delta -= speedUpDelta;
            }

            // Scrolls the road: rows 19 down to 1 copy the row above, dropping the old row 19, and
            // row 0 is then cleared for new content.
            for (int i = 19; i > 0; --i) {
                for (int j = 0; j < 10; ++j) {
                    Brick.field[i, j] = Brick.field[i - 1, j];
                }
            }
            for (int j = 0; j < 10; ++j) {
                Brick.field[0, j] = 0;
            }
            // Over the four ticks from carI, row 0 receives car rows 3, 2, 1 and 0 in turn, so
            // after scrolling the enemy stands upright like the player's car.
            if (step >= carI && step - carI < 4) {
                for (int j = 0; j < 3; ++j) {
                    Brick.field[0, carJ + j] = car[carI - step + 3, j];
                }
            }
            else if (step >= carI){
                carI = step + Random.Range(1, 4) * 4 + 2;
                carJ = Random.Range(0, 2) * 3 + 2;
            }
            // Walls are lit on two ticks out of three, so their gaps scroll down the sides.
            if (step % 3 < 2) {
                Brick.field[0, 0] = 1;
                Brick.field[0, 9] = 1;
            }

            // The collision test runs after the scroll, so an enemy entering the player's rows
            // ends the round on that same tick.
            if (!Brick.IsSpaceEmpty(playerI, playerJ * 3 + 2, ones)) {
                if (Brick.lifes > 0) {
                    Brick.lifes--;
                    Brick.RenderLifes();
                }
                transform.GetChild(1).audio.Play();
                isGameOver = true;
                return;
            }

            Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 1);
            Brick.Render();
            Brick.DrawOnField(playerI, playerJ * 3 + 2, car, 0);
            step++;
            time = 0;
        }
    }
}
