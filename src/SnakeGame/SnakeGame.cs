/*
 * Runs a snake game on the shared Brick field, where cell value 1 marks walls and body and 2 marks
 * food. Start is also called from OnEnable, so each re-enable starts a fresh round; lives and the
 * speed threshold reset only when the score is zero. Start loads the level layout from text and
 * lays down a three-segment snake. Update blinks the food and the head, reads buttons to turn or
 * speed up, and moves the snake one cell each time the accumulated time reaches delta. A crash
 * shows a 1.5 second explosion before a fade restart or game over, and reaching 25 segments
 * advances the level.
 */
using UnityEngine;
using BrickGame;

public class SnakeGame : MonoBehaviour {
	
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
	
	public float updateDelta;
	public int speedUpAfter;
	public float speedUpDelta;
	
	public TextAsset snakeLevels;
	
	/// <summary>
	/// Body segments, head first; lastSegment indexes the tail, and the slot after it keeps the old
	/// tail position for growth.
	/// </summary>
	private Coords[] snake = new Coords[100];
	private int lastSegment;
	private Coords direction = new Coords(1, 0);
	private Coords food = new Coords(1, 1);
	
	private float time;
	private float delta = 0.5f;
	
	private bool isGameOver = false;
	private float gameOverTime;
	private float speedUpAfter2;
	
	private float buttonTime;
	private float buttonDelay = 0.3f;
	
	void Start() {
		if (Brick.scores == 0) {
			GameObject.Find("Start").audio.Play();
			Brick.lifes = 4;
			speedUpAfter2 = speedUpAfter;
		}
		Brick.RenderLifes();
		
		// The step delay shrinks by speedUpDelta per speed level, e.g. updateDelta 0.5,
		// speedUpDelta 0.05 and speed 3 give 0.4 seconds.
		delta = updateDelta - (Brick.speed - 1) * speedUpDelta;
		gameOverTime = 0;
		direction = new Coords(1, 0);
		food = new Coords(1, 1);
		isGameOver = false;
		time = 0;
		
		Brick.ClearField();
		
		snake[0] = new Coords(10, 0);
		snake[1] = new Coords(9, 0);
		snake[2] = new Coords(8, 0);
		
		lastSegment = 2;
		for (int i = 0; i <= lastSegment; ++i) {
			Brick.field[snake[i].i, snake[i].j] = 1;
		}
		
		// Each level takes 221 characters of the text and is read as rows of 11 characters, so
		// offset 25 maps to row 2, column 3.
		int k = (Brick.level - 1) * 221;
		for (int i = k; i < k + 220 - 1; ++i) {
			if (snakeLevels.text[i] == '1') { 
				Brick.field[(i - k) / 11, (i - k) % 11] = 1;
			}
		}
		
		
		Brick.Render();
	}
	
	void OnEnable() {
		Start();
	}
	
	void Update () {
		
		if (Brick.isGamePaused) {
			return;
		}
		
		// Win!
		if (lastSegment == 24) {
			// Cycles the level through 1 to 9, so level 9 goes back to 1.
			Brick.level = Brick.level % 9 + 1;
			GameObject.Find("Start").audio.Play();
			StartCoroutine(Brick.FadeInOut(gameObject, null));
			return;
		}
		
		if (isGameOver) {
			gameOverTime += Time.deltaTime;
		}
		if (gameOverTime >= 1.5f) {
			if (Brick.lifes > 0) {
				StartCoroutine(Brick.FadeInOut(gameObject, null));
			} else {
				Brick.GameOver(gameObject);
			}
			return;
		}
		
		// Restores the head cell hidden by the previous frame's blink, so the food search below
		// cannot pick it.
		if (!isGameOver) {
			Brick.field[snake[0].i, snake[0].j] = 1;
		}
		// Food is relocated whenever its cell holds anything but 0 or 2, including right after it
		// is eaten and the head is drawn there.
		while (Brick.field[food.i, food.j] != 2 && Brick.field[food.i, food.j] != 0) {
			food.i = Random.Range(0, 20);
			food.j = Random.Range(0, 10);
		}
		// Food is shown for 0.3 seconds and hidden for 0.3; at Time.time 1.25 the value 12 % 6 is
		// 0, so it is drawn.
		if (((int)(Time.time * 10)) % 6 < 3) {
			Brick.field[food.i, food.j] = 2;
		} else {
			Brick.field[food.i, food.j] = 0;
		}
		
		Brick.Render();
		
		// While the round is ending, the head is clamped so the 4x4 explosion, drawn one cell up
		// and left of it, stays inside the 20x10 field.
		if (isGameOver) {
			
			// Borders
			if (snake[0].i < 1) {
				snake[0].i = 1;
			}
			if (snake[0].i > 17) {
				snake[0].i = 17;
			}
			if (snake[0].j < 1) {
				snake[0].j = 1;
			}
			if (snake[0].j > 7) {
				snake[0].j = 7;
			}
			
			// Swaps the two explosion patterns every 0.1 second by erasing one and drawing the
			// other.
			if (((int)(Time.time * 10)) % 2 < 1) {
				Brick.DrawOnField(snake[0].i - 1, snake[0].j - 1, expl2, 0);
				Brick.DrawOnField(snake[0].i - 1, snake[0].j - 1, expl, 1);
			} else {
				Brick.DrawOnField(snake[0].i - 1, snake[0].j - 1, expl, 0);
				Brick.DrawOnField(snake[0].i - 1, snake[0].j - 1, expl2, 1);
			}
			return;
		} else {
			
			buttonTime += Time.deltaTime;
			
			// A turn is accepted only across the current axis, which blocks reversing into the
			// body; setting time to delta makes the step happen this frame.
			if (direction.i == 0 && Brick.IsButtonDown("Up")) {
				direction.i = -1;
				direction.j = 0;
				time = delta;
				buttonTime = 0;
			}
			if (direction.j == 0 && Brick.IsButtonDown("Left")) {
				direction.i = 0;
				direction.j = -1;
				time = delta;
				buttonTime = 0;
			}
			if (direction.i == 0 && Brick.IsButtonDown("Down")) {
				direction.i = 1;
				direction.j = 0;
				time = delta;
				buttonTime = 0;
			}
			if (direction.j == 0 && Brick.IsButtonDown("Right")) {
				direction.i = 0;
				direction.j = 1;
				time = delta;
				buttonTime = 0;
			}
			
			// Fire, or holding the current direction for at least buttonDelay after the last turn,
			// switches to the fast step delay.
			if (Brick.IsButtonDown("Fire")) {
				delta = 0.075f;
			} else if (
				(Brick.IsButton("Up") && direction.i < 0) ||
				(Brick.IsButton("Down") && direction.i > 0) ||
				(Brick.IsButton("Left") && direction.j < 0) ||
				(Brick.IsButton("Right") && direction.j > 0)) {
				
				if (buttonTime >= buttonDelay) {
                	delta = 0.075f;
				}
			}
			// While Fire is held the fast delay is kept; otherwise the normal delay returns once
			// no direction is held or a turn was just made.
			if (!Brick.IsButton("Fire")) {
				if ((!Brick.IsButton("Up") &&
					!Brick.IsButton("Down") &&
					!Brick.IsButton("Left") &&
					!Brick.IsButton("Right")) ||
					buttonTime < buttonDelay) {
					
	                delta = updateDelta - (Brick.speed - 1) * speedUpDelta;
				}
			}
			
			time += Time.deltaTime;
			if (time >= delta) {
				// The tail cell is cleared before the shift, so the head may move into the cell
				// the tail just left.
				Brick.field[snake[lastSegment].i, snake[lastSegment].j] = 0;
				
				snake[lastSegment + 1] = new Coords(0, 0);
				
				for (int i = lastSegment + 1; i > 0; --i) {
					snake[i].i = snake[i - 1].i;
					snake[i].j = snake[i - 1].j;
				}
				
				snake[0].i += direction.i;
				snake[0].j += direction.j;
				
				transform.GetChild(0).audio.Play();
				
				// Bounds are checked before indexing the field, since the head may now lie one
				// cell outside it.
				if (snake[0].i < 0 ||
					snake[0].j < 0 ||
					snake[0].i >= 20 ||
					snake[0].j >= 10) {
					
					Brick.Render();
					
					if (Brick.lifes > 0) {
						Brick.lifes--;
						Brick.RenderLifes();
					}
					
					transform.GetChild(2).audio.Play();
					
					isGameOver = true;
					return;
				}
				
				// Food is rewritten as 2 before the collision test so that eating works even
				// during the hidden half of its blink.
				Brick.field[food.i, food.j] = 2;
				
				if (Brick.field[snake[0].i, snake[0].j] == 1) {
					
					if (Brick.lifes > 0) {
						Brick.lifes--;
						Brick.RenderLifes();
					}
					
					transform.GetChild(2).audio.Play();
					isGameOver = true;
				} else if (Brick.field[snake[0].i, snake[0].j] == 2) {
					
					transform.GetChild(1).audio.Play();
					
					Brick.scores += 10;
					Brick.BreakTheRecord(gameObject.name);
					
					// With speedUpAfter 100, speed rises at 100 points, then at 200, and so on up
					// to 9.
					if (Brick.scores >= speedUpAfter2 && Brick.speed < 9) {
						speedUpAfter2 += speedUpAfter;
						Brick.speed += 1;
					}
					
					// Growth reuses the slot that kept the previous tail, which was cleared from
					// the field, so it is drawn again.
					++lastSegment;
					
					Brick.field[snake[lastSegment].i, snake[lastSegment].j] = 1;
				}
				Brick.field[snake[0].i, snake[0].j] = 1;
				
				// The food cell is left alone if the head now covers it.
				if (((int)(Time.time * 10)) % 6 < 3 && Brick.field[food.i, food.j] != 1) {
					Brick.field[food.i, food.j] = 2;
				} else if (Brick.field[food.i, food.j] != 1) {
					Brick.field[food.i, food.j] = 0;
				}
				
				time = 0;
			}
			// The head blinks every 0.1 second.
			if (((int)(Time.time * 10)) % 2 < 1) {
				Brick.field[snake[0].i, snake[0].j] = 1;
			} else {
				Brick.field[snake[0].i, snake[0].j] = 0;
			}
		}
		
		Brick.Render();
	}
	
	/// <summary>
	/// Mutable row (i) and column (j) pair used for segments, direction and food.
	/// </summary>
	private class Coords {
		
		public int i, j;
		
		public Coords(int i1, int j1) {
			i = i1;
			j = j1;
		}
	}
}
