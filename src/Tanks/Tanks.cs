/*
 * Runs a tank battle on the shared Brick field: the player tank is drawn as value 1, up to four
 * enemy tanks as 2 to 5, and bullets in flight as 9. Update advances separate timers each frame.
 * Bullets move every shootDelta, the player may step or turn every playerDelta and fire every
 * playerShootDelta, and enemies act and may spawn every delta. Tanks and bullets are marked
 * inactive by setting their row to -1 rather than being removed. When an enemy bullet reaches the
 * player, an explosion blinks for 1.5 seconds, then the field is flattened and the round restarts
 * with a fade or ends in game over.
 */
using UnityEngine;
using BrickGame;

public class Tanks : MonoBehaviour {
	public float updateDelta;
	public int speedUpAfter;
	public float speedUpDelta;
	
	/// <summary>
	/// Enemy slots; slot k is drawn with value k + 2, and a row of -1 marks the slot as empty.
	/// </summary>
	private Tank[] tanks = new Tank[4];
	private Tank player = new Tank(9, 3, 0);
	
	/// <summary>
	/// Fixed pool of 20 bullet slots; a slot is free when it is null or out of bounds.
	/// </summary>
	private Ball[] balls;
	
	private float time;
	private float delta;
	/// <summary>
	/// Spawn corner for each enemy slot, placed so the 3x3 tank fits, e.g. (17, 7) covers rows 17
	/// to 19 and columns 7 to 9.
	/// </summary>
	private Coords[] startCoords = new Coords[4];
	
	private float shootTime;
	private float shootDelta = 0.12f;
	
	/// <summary>
	/// Full 3x3 block used to test that a tank's whole footprint is free.
	/// </summary>
	private int[,] ones = new int[,] {
		{1, 1, 1},
		{1, 1, 1},
		{1, 1, 1}
	};
	
	private float playerTime;
	private float playerDelta = 0.15f;
	
	private float playerShootTime;
	private float playerShootDelta = 0.75f;
	
	private int speedUpAfter2;
	
	private bool isGameOver;
	private float gameOverTime;
	
	private int[,] expl = new int[,]{
		{1, 0, 0, 1},
		{0, 1, 1, 0},
		{0, 1, 1, 0},
		{1, 0, 0, 1}
	};
	
	private int[,] expl2 = new int[,]{
		{0, 1, 1, 0},
		{1, 0, 0, 1},
		{1, 0, 0, 1},
		{0, 1, 1, 0}
	};
	
	/// <summary>
	/// Lives and the speed threshold reset only when the score is zero, so later rounds keep them;
	/// OnEnable calls this, so each re-enable starts a round.
	/// </summary>
	void Start() {
		
		if (Brick.scores == 0) {
			Brick.lifes = 4;
			speedUpAfter2 = speedUpAfter;
			GameObject.Find("Start").audio.Play();
		}
		
		Brick.RenderLifes();
		
		Brick.DrawOnField(player.i, player.j, player.mask, 1);
		Brick.Render();
		
		isGameOver = false;
		gameOverTime = 0;
		
		balls = new Ball[20];
		
		delta = updateDelta - (Brick.speed - 1) * speedUpDelta;
		
		tanks[0] = new Tank(-1, -1, -1);
		tanks[1] = new Tank(-1, -1, -1);
		tanks[2] = new Tank(-1, -1, -1);
		tanks[3] = new Tank(-1, -1, -1);
		
		startCoords[0] = new Coords(0, 0);
		startCoords[1] = new Coords(0, 7);
		startCoords[2] = new Coords(17, 0);
		startCoords[3] = new Coords(17, 7);
	}
	
	void OnEnable() {
		Start();
	}
	
	void Update () {
		
		if (Brick.isGamePaused) {
			return;
		}
		
		// While the round is ending, the player is clamped so the 4x4 explosion drawn at its
		// corner stays within rows 0 to 19 and columns 0 to 9, and the two patterns swap every 0.1
		// second.
		if (isGameOver) {
			gameOverTime += Time.deltaTime;
			
			// Borders
			if (player.i > 16) {
				player.i = 16;
			}
			if (player.j > 6) {
				player.j = 6;
			}
			
			if (((int)(Time.time * 10)) % 2 < 1) {
				Brick.DrawOnField(player.i, player.j, expl2, 0);
				Brick.DrawOnField(player.i, player.j, expl, 1);
			} else {
				Brick.DrawOnField(player.i, player.j, expl, 0);
				Brick.DrawOnField(player.i, player.j, expl2, 1);
			}
			Brick.Render();
			
		} else {
			
			// The enemy step delay follows Brick.speed, e.g. updateDelta 0.6, speedUpDelta 0.05
			// and speed 2 give 0.55 seconds.
			delta = updateDelta - (Brick.speed - 1) * speedUpDelta;
			
			shootTime += Time.deltaTime;
			if (shootTime >= shootDelta) {
				for (int i = 0; i < balls.Length; ++i) {
				 	if (balls[i] == null || isOutOfBounds(balls[i].i, balls[i].j)) {
						continue;
					}
					// Only the bullet's own trail mark is cleared; a bullet that starts inside its
					// shooter's cells leaves those cells as they are.
					if (Brick.field[balls[i].i, balls[i].j] == 9) {
						Brick.field[balls[i].i, balls[i].j] = 0;
					}
					
					balls[i].i += balls[i].direction.i;
					balls[i].j += balls[i].direction.j;
					
					if (isOutOfBounds(balls[i].i, balls[i].j)) {
						continue;
					}
					
					// Any bullet not fired by the player ends the round on reaching a player cell.
					if (Brick.field[balls[i].i, balls[i].j] == 1 && balls[i].color != 1) {
						isGameOver = true;
						transform.GetChild(2).audio.Play();
						
						Brick.lifes--;
					} else if (balls[i].color == 1 &&
						Brick.field[balls[i].i, balls[i].j] > 1 &&
						Brick.field[balls[i].i, balls[i].j] < 9) {
						
						// The cell value names the hit tank: value 3 means tanks[1], which is
						// erased and freed.
						int id = Brick.field[balls[i].i, balls[i].j];
						Brick.DrawOnField(tanks[id - 2].i, tanks[id - 2].j, tanks[id - 2].mask, 0);
						tanks[id - 2].i = -1;
						
						Brick.scores += 10;
						Brick.BreakTheRecord(gameObject.name);
						
						// Each kill is worth 10 points; crossing the threshold raises speed and
						// moves the next threshold up by speedUpAfter.
						if (Brick.scores >= speedUpAfter2 && Brick.speed < 9) {
							speedUpAfter2 += speedUpAfter;
							Brick.speed += 1;
							delta -= speedUpDelta;
						}
						
						balls[i].i = -1;
					} else if (Brick.field[balls[i].i, balls[i].j] == 0) {
						// An empty cell takes the trail mark.
						Brick.field[balls[i].i, balls[i].j] = 9;
					} else if (Brick.field[balls[i].i, balls[i].j] == 9) {
						// Two bullets meeting cancel out: every other bullet on that cell is
						// retired along with this one.
						for (int j = 0; j < balls.Length; ++j) {
							if (balls[j] != null &&
								balls[i].i == balls[j].i &&
								balls[i].j == balls[j].j &&
								i != j) {
								
								balls[j].i = -1;
							}
						}
						Brick.field[balls[i].i, balls[i].j] = 0;
						balls[i].i = -1;
					} else {
						// Anything else stops the bullet, such as a value-1 cell hit by the
						// player's bullet or an enemy cell hit by an enemy bullet.
						balls[i].i = -1;
					}
						
				}
				shootTime = 0;
				Brick.Render();
			}
			
			playerTime += Time.deltaTime;
			// Each branch erases the tank first so its own cells do not block IsSpaceEmpty. A new
			// direction only turns the tank in place, and the current one moves it a cell. Because
			// playerTime is reset, at most one direction is taken per frame, checked Up, Right,
			// Down, Left.
			if (Brick.IsButton("Up") && playerTime >= playerDelta) {
				Brick.DrawOnField(player.i, player.j, player.mask, 0);
				transform.GetChild(3).audio.Play();
				if (player.rotation == 0 &&
					player.i > 0 &&
					Brick.IsSpaceEmpty(player.i - 1, player.j, ones)) {
					
					player = new Tank(player.i - 1, player.j, 0);
				} else if (Brick.IsSpaceEmpty(player.i, player.j, ones)) {
					player = new Tank(player.i, player.j, 0);
				}
				Brick.DrawOnField(player.i, player.j, player.mask, 1);
				playerTime = 0;
				Brick.Render();
			}
			
			if (Brick.IsButton("Right") && playerTime >= playerDelta) {
				Brick.DrawOnField(player.i, player.j, player.mask, 0);
				transform.GetChild(3).audio.Play();
				if (player.rotation == 1 &&
					Brick.IsSpaceEmpty(player.i, player.j + 1, ones)) {
					
					player = new Tank(player.i, player.j + 1, 1);
				} else if (Brick.IsSpaceEmpty(player.i, player.j, ones)) {
					player = new Tank(player.i, player.j, 1);
				}
				Brick.DrawOnField(player.i, player.j, player.mask, 1);
				playerTime = 0;
				Brick.Render();
			}
			
			if (Brick.IsButton("Down") && playerTime >= playerDelta) {
				Brick.DrawOnField(player.i, player.j, player.mask, 0);
				transform.GetChild(3).audio.Play();
				if (player.rotation == 2 &&
					Brick.IsSpaceEmpty(player.i + 1, player.j, ones)) {
					
					player = new Tank(player.i + 1, player.j, 2);
				} else if (Brick.IsSpaceEmpty(player.i, player.j, ones)) {
					player = new Tank(player.i, player.j, 2);
				}
				Brick.DrawOnField(player.i, player.j, player.mask, 1);
				playerTime = 0;
				Brick.Render();
			}
			
			if (Brick.IsButton("Left") && playerTime >= playerDelta) {
				Brick.DrawOnField(player.i, player.j, player.mask, 0);
				transform.GetChild(3).audio.Play();
				if (player.rotation == 3 &&
					Brick.IsSpaceEmpty(player.i, player.j - 1, ones)) {
					
					player = new Tank(player.i, player.j - 1, 3);
				} else if (Brick.IsSpaceEmpty(player.i, player.j, ones)) {
					player = new Tank(player.i, player.j, 3);
				}
				Brick.DrawOnField(player.i, player.j, player.mask, 1);
				playerTime = 0;
				Brick.Render();
			}
			
			playerShootTime += Time.deltaTime;
			// Firing also resets playerTime, so the tank cannot move for playerDelta after a shot.
			if (Brick.IsButton("Fire") && playerShootTime >= playerShootDelta) {
				transform.GetChild(1).audio.Play();
				Shoot(player, 1);
				playerShootTime = 0;
				playerTime = 0;
			}
			
			
			time += Time.deltaTime;
			if (time >= delta) {
				for (int i = 0; i < 4; ++i) {
					if (tanks[i].i == -1) {
						continue;
					}
					
					// Each active enemy picks with equal chance to turn left, turn right, move
					// forward or shoot.
					int action = Random.Range(0, 4);
					if (action == 0) {
						Rotate(tanks[i], -1, i + 2);
					} else if (action == 1) {
						Rotate(tanks[i], 1, i + 2);
					} else if (action == 2) {
						Move(tanks[i], i + 2);
					} else {
						Shoot(tanks[i], i + 2);
					}
				}
				
				time = 0;
				
				// At most one enemy spawns per tick: a random slot is filled only if it is empty
				// and its corner is clear.
				int id = Random.Range(0, 4);
				if (tanks[id].i == -1 &&
					Brick.IsSpaceEmpty(startCoords[id].i, startCoords[id].j, ones)) {
					
					tanks[id] = new Tank(
						startCoords[id].i, startCoords[id].j,
						Random.Range(0, 4) // Rotation
					);
					Brick.DrawOnField(tanks[id].i, tanks[id].j, tanks[id].mask, 2 + id);
				}
				
				Brick.Render();
			}
		}
		
		if (isGameOver && gameOverTime >= 1.5f) {
			// Enemy and bullet marks are folded into 1 before the restart or game over.
			for (int i = 0; i < 20; ++i) {
				for (int j = 0; j < 10; ++j) {
					if (Brick.field[i, j] > 1) {
						Brick.field[i, j] = 1;
					}
				}
			}
			if (Brick.lifes > 0) {
				StartCoroutine(Brick.FadeInOut(gameObject, null));
			} else {
				Brick.GameOver(gameObject);
			}
		}
	}
	
	/// <summary>
	/// Turns a tank one step with wrap-around (3 then 0) and rebuilds its mask. If the 3x3 block is
	/// not clear after erasing the tank, the old orientation is restored, and the tank is then
	/// drawn with the given value.
	/// </summary>
	private void Rotate(Tank tank, int direction, int color) {
		Tank cloned = new Tank(tank.i, tank.j, tank.rotation);
		Brick.DrawOnField(tank.i, tank.j, tank.mask, 0);
		tank.rotation += direction;
		if (tank.rotation < 0) {
			tank.rotation = 3;
		} else if (tank.rotation > 3) {
			tank.rotation = 0;
		}
		tank.mask = new Tank(tank.i, tank.j, tank.rotation).mask;
		
		if (!Brick.IsSpaceEmpty(tank.i, tank.j, ones)) {
			tank.i = cloned.i;
			tank.j = cloned.j;
			tank.rotation = cloned.rotation;
			tank.mask = cloned.mask;
		}
		
		Brick.DrawOnField(tank.i, tank.j, tank.mask, color);
	}
	
	/// <summary>
	/// Steps a tank one cell in the direction of its rotation (0 up, 1 right, 2 down, 3 left),
	/// undoing the step if it leaves the top row or the block is taken.
	/// </summary>
	private void Move(Tank tank, int color) {
		Tank cloned = new Tank(tank.i, tank.j, tank.rotation);
		Brick.DrawOnField(tank.i, tank.j, tank.mask, 0);
		if (tank.rotation == 0) {
			--tank.i;
		} else if (tank.rotation == 1) {
			++tank.j;
		} else if (tank.rotation == 2) {
			++tank.i;
		} else {
			--tank.j;
		}
		
		if (tank.i < 0 || !Brick.IsSpaceEmpty(tank.i, tank.j, ones)) {
			tank.i = cloned.i;
			tank.j = cloned.j;
			tank.rotation = cloned.rotation;
			tank.mask = cloned.mask;
		}
		
		Brick.DrawOnField(tank.i, tank.j, tank.mask, color);
	}
	
	/// <summary>
	/// Puts a bullet in the first free slot at the tank's nose cell, e.g. a tank at (9, 3) facing
	/// up fires from (9, 4) going up; if all 20 slots are in use, no bullet is made.
	/// </summary>
	private void Shoot(Tank tank, int color) {
		for (int i = 0; i < balls.Length; ++i) {
			if (balls[i] == null || isOutOfBounds(balls[i].i, balls[i].j)) {
				if (tank.rotation == 0) {
					balls[i] = new Ball(tank.i, tank.j + 1, new Coords(-1, 0), color);
				} else if (tank.rotation == 1) {
					balls[i] = new Ball(tank.i + 1, tank.j + 2, new Coords(0, 1), color);
				} else if (tank.rotation == 2) {
					balls[i] = new Ball(tank.i + 2, tank.j + 1, new Coords(1, 0), color);
				} else {
					balls[i] = new Ball(tank.i + 1, tank.j, new Coords(0, -1), color);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// The field is 20 rows by 10 columns.
	/// </summary>
	private bool isOutOfBounds(int i, int j) {
		if (i < 0 || i > 19 || j < 0 || j > 9) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Position is the top-left of a 3x3 mask; each rotation builds a fresh mask whose single nose
	/// cell faces that way.
	/// </summary>
	private class Tank {
		public int i, j, rotation;
		public int[,] mask;
		public Tank(int i1, int j1, int rotation1) {
			i = i1;
			j = j1;
			rotation = rotation1;
			
			if (rotation == 0) {
				mask = new int[,] {
					{0, 1, 0},
					{1, 1, 1},
					{1, 0, 1}
				};
			} else if (rotation == 1) {
				mask = new int[,] {
					{1, 1, 0},
					{0, 1, 1},
					{1, 1, 0}
				};
			} else if (rotation == 2) {
				mask = new int[,] {
					{1, 0, 1},
					{1, 1, 1},
					{0, 1, 0}
				};
			} else {
				mask = new int[,] {
					{0, 1, 1},
					{1, 1, 0},
					{0, 1, 1}
				};
			}
		}
	}
	
	/// <summary>
	/// Color records the shooter, 1 for the player and 2 to 5 for enemy slots, which decides what
	/// the bullet can hit.
	/// </summary>
	private class Ball {
		public int i, j, color;
		public Coords direction;
		public Ball(int i1, int j1, Coords direction1, int color1) {
			i = i1;
			j = j1;
			direction = direction1;
			color = color1;
		}
	}
}
