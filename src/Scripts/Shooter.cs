/*
 * Runs a shooting game on the shared Brick field, where cell value 0 is empty, 1 a brick, 2 the
 * player and 3 a bullet. Update drives separate timers: bullets rise and destroy bricks, a
 * blinking enemy drops down one column, and the player fires and moves along row 19. On the main
 * tick the brick rows slide down by one and a new random row fills the top. A brick or enemy
 * reaching the player sets isGameOver, after which Update only plays the explosion for 1.5 s
 * before GameOver or FadeInOut.
 */
using BrickGame;
using UnityEngine;

public class Shooter : MonoBehaviour {

    public float updateDelta;
    public int speedUpAfter;
    public float speedUpDelta;

    /// <summary>
    /// Interval of the main brick tick, recomputed from Brick.speed on each frame of play.
    /// </summary>
    private float delta = 2f;
    /// <summary>
    /// Fixed intervals in seconds for bullet steps, player moves, shots and enemy drops.
    /// </summary>
    private float ballDelta = 0.015f;
    private float playerDelta = 0.15f;
    private float shootDelta = 0.2f;
    private float enemyDelta = 0.10f;

    private float time;
    private float ballTime;
    private float playerTime;
    private float shootTime;

    private bool isGameOver;
    private int speedUpAfter2;

    private float gameOverTime;

    private Coords player = new Coords(0, 0);

    private float enemyTime;
    /// <summary>
    /// Falling enemy cell; a row above 19 marks it as off the field and free to respawn. It is
    /// never stored in the field, only shown for one render at a time.
    /// </summary>
    private Coords enemy;

    private int[,] expl = new int[4, 4] {{1, 0, 0, 1}, {0, 1, 1, 0},
                                         {0, 1, 1, 0}, {1, 0, 0, 1}};
    private int[,] expl2 = new int[4, 4] {{0, 1, 1, 0}, {1, 0, 0, 1},
                                          {1, 0, 0, 1}, {0, 1, 1, 0}};

    void Start() {
        if (Brick.scores == 0) {
            speedUpAfter2 = speedUpAfter;
            GameObject.Find("Start").audio.Play();
            Brick.lifes = 4;
            Brick.RenderLifes();
        }
        enemy = new Coords(20, 20);
        isGameOver = false;
        gameOverTime = 0;

        Brick.ClearField();

        player.i = 19;
        player.j = 4;
        Brick.field[player.i, player.j] = 2;

        // Level sets how many brick rows the game starts with: level 3 fills rows 0–2.
        for (int i = 0; i < Brick.level; i++) {
            GenerateLine(i);
        }

        Brick.Render();
    }

    void OnEnable() {
        Start();
    }

    void Update() {
        if (Brick.isGamePaused) {
            return;
        }

        // While the explosion plays, every frame ends in this block, so all other timers stop.
        if (isGameOver) {
            gameOverTime += Time.deltaTime;

            if (Brick.lifes == 0 && gameOverTime >= 1.5f) {
                Brick.GameOver(gameObject);
                return;
            }

            if (gameOverTime >= 1.5f) {
                StartCoroutine(Brick.FadeInOut(gameObject, null));
                return;
            }

            // Clamps the explosion origin so the 4x4 frame drawn at (i-1, j-1) stays within rows
            // 0–19 and columns 0–9; a player on row 19 becomes row 17, and the frame covers rows
            // 16–19.
            if (player.i < 1) {
                player.i = 1;
            }
            if (player.i > 17) {
                player.i = 17;
            }
            if (player.j < 1) {
                player.j = 1;
            }
            if (player.j > 7) {
                player.j = 7;
            }

            // Alternates the two frames every 0.1 s of game time.
            if ((int)(Time.time * 10) % 2 < 1) {
                Brick.DrawOnField(player.i - 1, player.j - 1, expl2, 0);
                Brick.DrawOnField(player.i - 1, player.j - 1, expl, 1);
            }
            else {
                Brick.DrawOnField(player.i - 1, player.j - 1, expl, 0);
                Brick.DrawOnField(player.i - 1, player.j - 1, expl2, 1);
            }
            Brick.Render();
            return;
        }

        delta = updateDelta - (Brick.speed - 1) * speedUpDelta;

        ballTime += Time.deltaTime;
        if (ballTime >= ballDelta) {
            // Scanning from the top moves each bullet at most one row per pass, since a bullet
            // just moved to row i is never the lower cell checked later; a bullet only enters an
            // empty cell, so a brick or another bullet holds it back.
            for (int i = 0; i < 19; i++) {
                for (int j = 0; j < 10; ++j) {
                    if (Brick.field[i, j] == 0 && 
                        Brick.field[i + 1, j] == 3) {
                        Brick.field[i, j] = 3;
                        Brick.field[i + 1, j] = 0;
                    }
                }
            }
            Brick.Render();
            // A bullet directly under a brick clears both and scores 1, with the speed step
            // checked after each hit; a bullet on row 0 is removed.
            for (int i = 0; i < 19; i++) {
                for (int j = 0; j < 10; ++j) {
                    if (i != 0 && Brick.field[i, j] == 3 && 
                        Brick.field[i - 1, j] == 1) {
                        Brick.field[i - 1, j] = 0;
                        Brick.field[i, j] = 0;
                        Brick.scores++;
                        Brick.BreakTheRecord(gameObject.name);
                        if (Brick.scores >= speedUpAfter2 && Brick.speed < 9) {
                            speedUpAfter2 += speedUpAfter;
                            Brick.speed++;
                        }
                    }
                    else if (i == 0 && Brick.field[i, j] == 3) {
                        Brick.field[i, j] = 0;
                    }
                }
            }
            ballTime = 0;
        }

        enemyTime += Time.deltaTime;
        if (enemyTime >= enemyDelta) {
            enemy.i++;
            enemyTime = 0;
        }

        // The enemy only hurts when it enters the player's cell; bricks do not stop it.
        if (enemy.i <= 19) {
            if (Brick.field[enemy.i, enemy.j] == 2) {
                transform.GetChild(0).audio.Play();
                Brick.lifes--;
                Brick.RenderLifes();
                isGameOver = true;
                return;
            }

            // The cell is saved, overwritten with the blink value for one Render and then
            // restored, so the enemy never changes the field.
            int cell = Brick.field[enemy.i, enemy.j];

            if ((int)(Time.time * 10) % 2 == 0) {
                Brick.field[enemy.i, enemy.j] = 1;
            }
            else {
                Brick.field[enemy.i, enemy.j] = 0;
            }
            Brick.Render();
            Brick.field[enemy.i, enemy.j] = cell;
        }

        shootTime += Time.deltaTime;
        // A shot needs the 0.2 s cooldown and an empty cell on row 18 in the player's column,
        // where the bullet is placed.
        if (Brick.IsButton("Fire") && shootTime >= shootDelta && 
            Brick.field[18, player.j] == 0) {
            transform.GetChild(2).audio.Play();
            Brick.field[18, player.j] = 3;
            shootTime = 0;
            Brick.Render();
        }

        playerTime += Time.deltaTime;
        // Left and right share playerTime, so a move in either direction restarts the cooldown for
        // both; a move also needs an empty neighbouring cell.
        if (playerTime >= playerDelta && Brick.IsButton("Left") && 
            player.j > 0 && Brick.field[player.i, player.j - 1] == 0) {

            transform.GetChild(1).audio.Play();
            Brick.field[player.i, player.j] = 0;
            player.j--;
            Brick.field[player.i, player.j] = 2;
            playerTime = 0;
            Brick.Render();
        }

        if (playerTime >= playerDelta && Brick.IsButton("Right") && 
            player.j < 9 && 
            Brick.field[player.i, player.j + 1] == 0) {

            transform.GetChild(1).audio.Play();
            Brick.field[player.i, player.j] = 0;
            player.j++;
            Brick.field[player.i, player.j] = 2;
            playerTime = 0;
            Brick.Render();
        }

        time += Time.deltaTime;
        if (time >= delta) {
            // When no enemy is on the field, each main tick spawns one with a one-in-two chance at
            // row 0 in a random column.
            if ((enemy.i > 19) && (Random.Range(0, 2) == 0)) {
                transform.GetChild(3).audio.Play();
                enemy.i = 0;
                enemy.j = Random.Range(0, 10);
                enemyTime = 0;
            }
            // Only empty and brick cells shift down; bullets and the player keep their cells, and
            // a brick directly above the player ends the round.
            for (int i = 19; i > 0; --i) {
                for (int j = 0; j < 10; ++j) {
                    if (Brick.field[i - 1, j] < 2 && Brick.field[i, j] < 2) {
                        Brick.field[i, j] = Brick.field[i - 1, j];
                    }
                    else if (Brick.field[i - 1, j] == 1 && 
                             Brick.field[i, j] == 2) {
                        Brick.lifes--;
                        Brick.RenderLifes();
                        isGameOver = true;
                    }
                }
            }
            // A second check, after the shift, on the player's own cell.
            if (Brick.field[player.i, player.j] == 1) {
                Brick.lifes--;
                Brick.RenderLifes();
                isGameOver = true;
            }
            if (isGameOver) {
                transform.GetChild(0).audio.Play();
            }
            // The shift leaves row 0 as it was, so it is replaced here with a new random row.
            GenerateLine(0);
            time = 0;
            // Shows the enemy over the shifted field by the same save, blink and restore steps.
            if (enemy.i <= 19) {
                int cell = Brick.field[enemy.i, enemy.j];
                if ((int)(Time.time * 10) % 2 == 0) {
                    Brick.field[enemy.i, enemy.j] = 1;
                }
                else {
                    Brick.field[enemy.i, enemy.j] = 0;
                }
                Brick.Render();
                Brick.field[enemy.i, enemy.j] = cell;
            }
            else {
                Brick.Render();
            }
        }
    }
    
    /// <summary>
    /// Each cell becomes a brick with chance 2/3, since Random.Range(0, 3) yields 0 to 2; a full
    /// row of 10 gets one random cell cleared, so every row has a gap.
    /// </summary>
    void GenerateLine(int i) {
        int bricks = 0;
        for (int j = 0; j < 10; ++j) {
            Brick.field[i, j] = (Random.Range(0, 3) > 0) ? 1 : 0;
            bricks += Brick.field[i, j];
        }
        if (bricks == 10) {
            Brick.field[i, Random.Range(0, 10)] = 0;
        }
    }
}
