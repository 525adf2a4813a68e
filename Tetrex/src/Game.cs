/*
 * Runs one game of a falling-piece puzzle on a hex grid. Initialize builds the rotation tables,
 * the level table and the piece objects once; Start then resets the field and state and installs
 * per-frame calc and draw delegates on Myu.Core. Play is a state machine: Calc (or Calc_Replay)
 * handles pause and replay input, then invokes _calc, which moves through the spawn, fall,
 * lock-delay, line-check, vanish and wait phases by reassigning _calc and Myu.Core.Draw. Pieces
 * use half-row coordinates that ExistAt and BlockToField map onto the 13×22 field, and lines run
 * diagonally. Game over, completion and leaving from the pause menu replace Myu.Core.Calc outright
 * and end by starting a Title screen.
 */
using System;
using System.Windows.Forms;
using Myu.DXManager;

namespace Tetrex
{
	internal static class Game
	{
		#region 変数

		//フィールド
		//  0: 空
		//  1: 壁
		private static Block[,] field;
		/// <summary>
		/// Pool for the next-piece randomizer. Entries [0, shapesIndex) are the shapes not yet
		/// dealt from the current set; SetNextShape removes one by moving the last live entry into
		/// its slot.
		/// </summary>
		private static int[] shapes;   //ネクストのパターンを登録する配列
		private static int shapesIndex;//shapesにアクセスするindex
		/// <summary>
		/// The current game phase, run once per unpaused frame by Calc or Calc_Replay. Each phase
		/// hands off by assigning the next phase here and usually swaps Myu.Core.Draw with it.
		/// </summary>
		private static Action _calc;

		private static Tetrahex current;//操作対象テトラヘックス
		private static Tetrahex next1;//ネクスト1
		private static Tetrahex next2;//ネクスト2
		private static Tetrahex next3;//ネクスト3
		private static Tetrahex hold;//ホールド
		/// <summary>
		/// A copy of current moved down to where it would land. ResetShadow rebuilds it after each
		/// move or rotation, and it is the hard-drop target.
		/// </summary>
		private static Tetrahex shadow;//落下予測
		/// <summary>
		/// Index into Patterns[current.Shape].Shapes. Its maximum is Count - 1, which is 1, 2 or 5
		/// depending on the shape.
		/// </summary>
		private static int rotate;//回転状態(0〜5)
		/// <summary>
		/// Shared frame counter whose meaning depends on the active phase. It can be frames to the
		/// next fall step, lock-delay frames left, a vanish or wait countdown, or the timer of the
		/// ready, game-over, complete and pause-exit sequences.
		/// </summary>
		private static int cnt;//カウンタ(主にフレーム版)
		/// <summary>
		/// Frames between one-half-row fall steps, taken from levelData column 0. A value of 0
		/// makes the piece snap straight to its shadow.
		/// </summary>
		private static int speed;//落下速度
		/// <summary>
		/// Lock delay in frames, taken from levelData column 1.
		/// </summary>
		private static int fWait;//落下猶予
		/// <summary>
		/// Frames refunded to the lock countdown on the next successful move while grounded. It
		/// shrinks by one per move, so moving cannot keep a piece unlocked forever.
		/// </summary>
		private static int fWaitReset;//猶予リセット時、リセットする量
		public static bool Pause;//ポーズ状態
		public static int pauseMenu;//ポーズメニューの選択状態
		/// <summary>
		/// True once hold has been used for the current piece; Calc_Standing clears it at each
		/// spawn.
		/// </summary>
		private static bool holded;//ホールド済かどうか
		public static Result result;
		public static int time;
		/// <summary>
		/// Total lines cleared by the chain that the current piece started. It feeds the score
		/// multiplier and result.MaxVanish.
		/// </summary>
		private static int chainLine;
		/// <summary>
		/// Number of successive clearing rounds caused by the current piece.
		/// </summary>
		private static int chain;
		/// <summary>
		/// Points from the latest clearing round. They are shown during the vanish animation and
		/// added to the score when it ends.
		/// </summary>
		private static int score_adding;
		/// <summary>
		/// Level increments collected during a chain. LevelUp applies them once the chain is over.
		/// </summary>
		private static int level_adding;
		/// <summary>
		/// Set on game over or completion; it stops the replay fast-forward loop.
		/// </summary>
		private static bool gameovered;
		public static GameMode Mode;
		#endregion

		#region メソッド
		/// <summary>
		/// Must run before Start and before any Tetrahex is built, because the Tetrahex constructor
		/// reads Patterns. Every later game reuses the field array and the pieces allocated here.
		/// </summary>
		public static void Initialize()
		{
			SetPatterns();
			SetLevelData();
			
			field = new Block[13, 22];
			
			shapes = new int[10];
			
			current = new Tetrahex(0, 0, 0);
			shadow = new Tetrahex(0, 0, 0);
			next1 = new Tetrahex(0, 0, 0);
			next2 = new Tetrahex(0, 0, 0);
			next3 = new Tetrahex(0, 0, 0);
			hold = new Tetrahex(0, 0, 0);
		}
		/// <summary>
		/// Resets all per-game state and installs the first delegates. The replay flag chooses
		/// between reading and recording input. During replay it also skips the Ready screen, so
		/// play begins directly in the 15-frame wait before the first spawn.
		/// </summary>
		public static void Start(GameMode mode, byte bgm, int initialLevel, bool replay)
		{
			FMC.SetRndBase();
			
			if (replay)
				Replay.ReplayStart();
			else
				Replay.RecordStart();
			
			SetField();
			
			Mode = mode;
			//シェイプ初期化
			for (int i = 0; i < 10; i++)
				shapes[i] = i;

			// Pre-deals the first two upcoming pieces outside the pool. shapes holds 0–9, and each
			// dealt shape's slot is overwritten with 8 or 9, so for dealt shapes below 8 the live
			// slots [0, 8) no longer hold them. The n == next2.Shape test substitutes 7 so next3
			// differs from next2.
			shapesIndex = 8;
			next2.Reset(16, 13, FMC.Rnd2(6) + 2);
			shapes[next2.Shape] = 8;
			int n = FMC.Rnd2(5) + 2;
			next3.Reset(16, 20, n == next2.Shape ? 7 : n);
			shapes[next3.Shape] = 9;
			// Shifts next2 and next3 forward and deals a new next3. current takes a leftover shape
			// but is parked off-field below; the first playable piece comes from the SetNextShape
			// call in Calc_Standing.
			SetNextShape();
			
			// Y -8 keeps current above the field, so DrawBlock draws none of it until the first
			// spawn.
			current.Reset(6, -8, 0);
			hold.Reset(-5, 6, 5);
			rotate = 0;
			cnt = 0;
			chainLine = 0;
			chain = 0;
			fWaitReset = 0;
			score_adding = 0;
			level_adding = 0;
			time = 0;

			result.Reset();
			result.Level = initialLevel;
			result.InitialLevel = initialLevel;
			result.BGMNumber = bgm;
			
			// Looks up gravity and lock delay for the starting level. levelData has rows 0–99, so
			// initialLevel must stay in that range.
			speed = levelData[result.Level, 0];
			fWait = levelData[result.Level, 1];
			
			Pause = false;
			holded = false;
			gameovered = false;
			pauseMenu = 0;

			BGM.Number = bgm;
			switch (mode)
			{
				// Challenge ignores initialLevel. It starts at stage level 10 with a 15-line quota
				// and reads levelData 20 rows further on; for example, level 10 uses row 30, which
				// gives speed 30 and lock delay 45.
				case GameMode.Challange:
					result.Lines = 15;
					result.InitialLevel = 10;
					result.Level = 10;
					speed = levelData[result.Level + 20, 0];
					fWait = levelData[result.Level + 20, 1];
					break;

				case GameMode.Practice:
					// 216000 frames is the count Draw_General treats as one hour, so gravity and
					// lock delay practically never run out on their own. Down still moves the
					// piece.
					speed = 216000;
					fWait = 216000;
					result.Level = 0;
					result.InitialLevel = 0;
					break;
			}
			
			if (replay)
			{
				// A replay starts its music immediately, with cnt 15 feeding the Calc_Waiting
				// phase.
				Myu.Core.Calc = Calc_Replay;
				_calc = Calc_Waiting;
				Myu.Core.Draw = Draw;
				BGM.Play();
				cnt = 15;
			}
			else
			{
				// A live game starts on the blinking Ready screen. Calc_Ready switches to Calc on
				// a button press, and _calc already holds the 15-frame wait.
				Myu.Core.Calc = Calc_Ready;
				Myu.Core.Draw = Draw_Ready;
				_calc = Calc_Waiting;
			}
		}
		#region 初期化用
		/// <summary>
		/// Indexed by shape 0–9. SetPatterns fills it, and this must happen before any Tetrahex is
		/// created.
		/// </summary>
		private static Pattern[] Patterns = null;
		/// <summary>
		/// A position or offset in half-row coordinates: X is a field column and Y counts half
		/// rows, so one full cell down is Y + 2.
		/// </summary>
		private struct Point
		{
			public int X, Y;
			public Point(int X, int Y)
			{
				this.X = X;
				this.Y = Y;
			}
			public static Point operator +(Point arg1, Point arg2) => new Point(arg1.X + arg2.X, arg1.Y + arg2.Y);
			public static Point operator -(Point arg1, Point arg2) => new Point(arg1.X - arg2.X, arg1.Y - arg2.Y);
		}
		/// <summary>
		/// The rotation states of one shape. Shapes[r] holds the four block offsets of state r, and
		/// Count is the number of states. The source array is laid out as [state, block, {x, y}].
		/// </summary>
		private struct Pattern
		{
			public Point[][] Shapes;
			public int Count;
			public Pattern(int[,,] source)
			{
				Count = source.GetLength(0);
				var num = source.GetLength(1);
				Shapes = new Point[Count][];
				for (int i = 0; i < Count; i++)
				{
					Shapes[i] = new Point[num];
					for (int j = 0; j < num; j++)
					{
						Shapes[i][j].X = source[i, j, 0];
						Shapes[i][j].Y = source[i, j, 1];
					}
				}
			}
		}
		/// <summary>
		/// Ten shapes with 2, 3 or 6 rotation states each. Calc_Control wraps rotate modulo a
		/// shape's count.
		/// </summary>
		private static void SetPatterns()
		{
			Patterns = new Pattern[10];

			Patterns[0] = new Pattern(new[,,] {
				{{ 2, 1},{ 1, 0},{ 0, 1},{-1, 0}},
				{{ 0,-4},{ 0,-2},{ 1,-1},{ 1, 1}},
				{{ 2,-3},{ 1,-2},{ 1, 0},{ 0, 1}}
			});
			Patterns[1] = new Pattern(new[,,] {
				{{-1, 1},{ 0, 0},{ 1, 1},{ 2, 0}},
				{{-1,-3},{ 0,-2},{ 0, 0},{ 1, 1}},
				{{ 1,-4},{ 1,-2},{ 0,-1},{ 0, 1}}
			});
			Patterns[2] = new Pattern(new[,,] {
				{{ 0,-1},{-1, 0},{ 0, 1},{ 1, 0}},
				{{ 1,-1},{ 0,-2},{ 0, 0},{ 1, 1}},
				{{ 1,-2},{ 0,-1},{ 0, 1},{ 1, 0}}
			});
			Patterns[3] = new Pattern(new[,,] {
				{{ 2, 0},{ 1, 1},{ 0, 0},{-1,-1}},
				{{ 1, 1},{ 0, 0},{ 0,-2},{ 0,-4}},
				{{-1, 1},{-1,-1},{ 0,-2},{ 1,-3}},
				{{-1, 0},{ 0,-1},{ 1, 0},{ 2, 1}},
				{{ 0,-4},{ 1,-3},{ 1,-1},{ 1, 1}},
				{{ 2,-3},{ 2,-1},{ 1, 0},{ 0, 1}}
			});
			Patterns[4] = new Pattern(new[,,] {
				{{-1, 0},{ 0, 1},{ 1, 0},{ 2,-1}},
				{{-1,-3},{-1,-1},{ 0, 0},{ 1, 1}},
				{{ 1,-4},{ 0,-3},{ 0,-1},{ 0, 1}},
				{{ 2, 0},{ 1,-1},{ 0, 0},{-1, 1}},
				{{ 2, 1},{ 2,-1},{ 1,-2},{ 0,-3}},
				{{ 0, 1},{ 1, 0},{ 1,-2},{ 1,-4}}
			});
			Patterns[5] = new Pattern(new[,,] {
				{{-1,-2},{ 0,-1},{ 1, 0},{ 2, 1}},
				{{ 0,-4},{ 0,-2},{ 0, 0},{ 0, 2}},
				{{-1, 1},{ 0, 0},{ 1,-1},{ 2,-2}}
			});
			Patterns[6] = new Pattern(new[,,] {
				{{-1,-1},{-1, 1},{ 0, 0},{ 1,-1}},
				{{ 0,-2},{-1,-1},{ 0, 0},{ 1, 1}},
				{{ 1,-2},{ 0,-3},{ 0,-1},{ 0, 1}},
				{{ 1, 1},{ 1,-1},{ 0, 0},{-1, 1}},
				{{ 0, 1},{ 1, 0},{ 0,-1},{-1,-2}},
				{{-1, 0},{ 0, 1},{ 0,-1},{ 0,-3}}
			});
			Patterns[7] = new Pattern(new[,,] {
				{{ 1,-1},{ 1, 1},{ 0, 0},{-1,-1}},
				{{ 1, 0},{ 0, 1},{ 0,-1},{ 0,-3}},
				{{ 0, 1},{-1, 0},{ 0,-1},{ 1,-2}},
				{{-1, 1},{-1,-1},{ 0, 0},{ 1, 1}},
				{{-1,-2},{ 0,-3},{ 0,-1},{ 0, 1}},
				{{ 0,-2},{ 1,-1},{ 0, 0},{-1, 1}}
			});
			Patterns[8] = new Pattern(new[,,] {
				{{-1,-2},{-1, 0},{ 0, 1},{ 1, 0}},
				{{ 0,-3},{-1,-2},{-1, 0},{ 0, 1}},
				{{ 1,-1},{ 0,-2},{-1,-1},{-1, 1}},
				{{-1,-1},{ 0,-2},{ 1,-1},{ 1, 1}},
				{{ 0,-3},{ 1,-2},{ 1, 0},{ 0, 1}},
				{{ 1,-2},{ 1, 0},{ 0, 1},{-1, 0}}
			});
			Patterns[9] = new Pattern(new[,,] {
				{{ 0,-1},{-1,-2},{ 1,-2},{ 0, 1}},
				{{ 0,-2},{ 0, 0},{-1, 1},{ 1, 1}}
			});
		}

		/// <summary>
		/// 100 rows, one per level 0–99. Column 0 is speed (frames per half-row step, where 0 means
		/// instant drop) and column 1 is fWait (lock-delay frames). Challenge stages 10–60 read
		/// rows 30–80 through Level + 20.
		/// </summary>
		private static int[,] levelData = null;
		private static void SetLevelData()
		{
			levelData =new[,] {
				{  50,  60},{  46,  60},{  42,  60},{  38,  60},{  34,  60},{  30,  60},{  26,  60},{  22,  60},{  18,  60},{  15,  60},
				{  40,  55},{  37,  55},{  34,  55},{  31,  55},{  28,  55},{  25,  55},{  22,  55},{  19,  55},{  16,  55},{  13,  55},
				{  35,  50},{  32,  50},{  30,  50},{  27,  50},{  25,  50},{  22,  50},{  20,  50},{  17,  50},{  15,  50},{  12,  50},
				{  30,  45},{  27,  45},{  25,  45},{  22,  45},{  20,  45},{  18,  45},{  16,  45},{  14,  45},{  12,  45},{  10,  45},
				{  26,  40},{  24,  40},{  22,  40},{  20,  40},{  18,  40},{  16,  40},{  14,  40},{  12,  40},{  10,  40},{   8,  40},
				{  20,  35},{  18,  35},{  16,  35},{  14,  35},{  12,  35},{  10,  35},{   9,  35},{   8,  35},{   7,  40},{   6,  40},
				{  15,  30},{  13,  30},{  11,  30},{  10,  30},{   9,  30},{   8,  30},{   7,  30},{   6,  30},{   5,  35},{   4,  40},
				{  12,  30},{  10,  30},{   9,  30},{   8,  30},{   7,  30},{   6,  30},{   5,  30},{   4,  30},{   3,  35},{   2,  40},
				{  10,  30},{   8,  30},{   7,  30},{   6,  30},{   5,  30},{   4,  30},{   3,  30},{   2,  40},{   1,  50},{   0,  60},
				{   7,  30},{   6,  30},{   5,  30},{   4,  30},{   3,  30},{   2,  30},{   1,  30},{   0,  50},{   0,  40},{   0,  30}
			};
		}
		#endregion
		/// <summary>
		/// Clears every cell and builds the walls. Cnt 255 marks a cell as not vanishing. The walls
		/// are side columns 0 and 12 and bottom row 21, plus a raised floor in row 20 (columns 3–9)
		/// and row 19 (columns 5–7).
		/// </summary>
		private static void SetField()
		{
			for (int h = 0; h < 22; h++)
			{
				for (int w = 0; w < 13; w++)
				{
					field[w, h].Fall = 0;
					field[w, h].Cnt = 255;
					field[w, h].Color = 0;
				}
				field[ 0, h].Color = 1;
				field[12, h].Color = 1;
			}
			for (int w = 0; w < 13; w++)
				field[w, 21].Color = 1;
			for (int w = 3; w < 10; w++)
				field[w, 20].Color = 1;
			for (int w = 5; w < 8; w++)
				field[w, 19].Color = 1;
		}
		
		#region 計算
		/// <summary>
		/// Per-frame update for a live game. A Pause press toggles pause and resets the menu
		/// choice. Unpaused frames advance time, run _calc, then call Replay.Write after the phase
		/// has set this frame's Replay flags. SE.PlayAll runs last so the sounds queued by SE.Stand
		/// this frame play together.
		/// </summary>
		private static void Calc()
		{
			UI.GetState();
			if (UI.Pause == 1)
			{
				Pause = !Pause;
				pauseMenu = 0;
			}
			if (!Pause)
			{
				time++;
				_calc();
				Replay.Write();
			}
			else
				Calc_Puase();
			SE.PlayAll();
		}
		/// <summary>
		/// Replay.Read runs before each _calc so the phase sees the replayed frame. Holding Decide
		/// runs up to seven extra frames, eight per call in all, and stops early once gameovered is
		/// set so no frames run past the end.
		/// </summary>
		private static void Calc_Replay()
		{
			UI.GetState();
			if (UI.Pause == 1)
				Pause = !Pause;
			if (!Pause)
			{
				time++;
				Replay.Read();
				_calc();
				if (UI.Decide > 0)
				{
					for (int i = 0; i < 7 && !gameovered; i++)
					{
						time++;
						Replay.Read();
						_calc();
					}
				}
			}
			else
				Calc_Puase();
			SE.PlayAll();
		}
		#region ゲームオーバー演出
		/// <summary>
		/// Starts at cnt 41 and fills the field from the bottom up, one row every two frames as cnt
		/// / 2 goes 20, 19, ... 0. Rows 20 and 19 only get the cells outside the raised floor
		/// walls. Case 0 hands over to Calc_GameOver2 with cnt at 0.
		/// </summary>
		private static void Calc_GameOver1()
		{
			UI.GetState();
			cnt--;
			if (cnt % 2 == 0)
			{
				SE.Stand(SE.Line);
				switch (cnt / 2)
				{
					case  0: Myu.Core.Calc = Calc_GameOver2; Myu.Core.Draw = Draw_GameOver; Pause = false; break;
					case 19: for (int w = 1; w < 5 ; w++) field[w, 19].Color = 26; for (int w = 8; w < 12; w++) field[w, 19].Color = 26; break;
					case 20: field[1, 20].Color = field[2, 20].Color = field[10, 20].Color = field[11, 20].Color = 26; break;
					default: for (int w = 1; w < 12; w++) field[w, cnt / 2].Color = 26; break;
				}
			}
			SE.PlayAll();
		}
		/// <summary>
		/// Counts up from 0. At 30 it empties columns 3–9 of rows 9–11 and plays the game-over
		/// sound. Draw_GameOver fades to black from 150, and at 200 a title screen takes over.
		/// </summary>
		private static void Calc_GameOver2()
		{
			UI.GetState();
			cnt++;
			if (cnt == 30)
			{
				SE.Stand(SE.GameOver);
				for (int w = 3; w < 10; w++)
				{
					field[w, 9 ].Color = 0;
					field[w, 10].Color = 0;
					field[w, 11].Color = 0;
				}
			}
			if (cnt >= 200)
				ToTitle();
			SE.PlayAll();
		}
		#endregion
		#region ゲームコンプリート演出
		/// <summary>
		/// ToComplete starts this at cnt 105. Sixty frames later, at cnt 45, every piece cell gets
		/// the staggered vanish timer 29 + column. During cnt 44–0 those timers count down, and a
		/// byte wraparound clears each cell; column 11 needs 41 frames, which fits the 45-frame
		/// window. cnt keeps falling to -300 while Draw_Complete fades out.
		/// </summary>
		private static void Calc_Complete()
		{
			UI.GetState();
			cnt--;
			if (cnt == 45)
			{
				SE.Stand(SE.Fanfare);
				for (int w = 1; w < 12; w++)
				for (int h = 1; h < 21; h++)
				{
					if (field[w, h].Color >= 2)
						field[w, h].Cnt = (byte)(29 + w);
				}
			}
			if (0 <= cnt && cnt < 45)
			{
				for (int w = 1; w < 12; w++)
				for (int h = 0; h < 21; h++)
				{
					if (field[w, h].Cnt <= 40)
					{
						field[w, h].Cnt--;
						if (field[w, h].Cnt > 40)
							field[w, h].Color = 0;
					}
				}
			}
			if (cnt <= -300)
				ToTitle();
			SE.PlayAll();
		}
		#endregion
		#region ポーズ
		/// <summary>
		/// Two-entry pause menu; Up or Down flips pauseMenu between 0 and 1 with XOR. Choosing
		/// entry 1 replaces both core delegates with a 51-frame fade. Volume cnt * 2 falls from 100
		/// to 0 and the overlay alpha 255 - cnt * 5 rises from 5 to 255. After that, a replay title
		/// or the menu starts, depending on whether a replay was playing.
		/// </summary>
		private static void Calc_Puase()
		{
			UI.PadReload();
			if (UI.Up == 1 || UI.Down == 1)
			{
				pauseMenu ^= 1;
				SE.Stand(SE.Pi);
			}
			if (UI.Decide == 1)
			{
				SE.Stand(SE.Decide);
				if (pauseMenu == 0)
					Pause = false;
				else
				{
					cnt = 51;
					Myu.Core.Calc = () =>
					{
						cnt--;
						BGM.Volume = cnt * 2;
						if (cnt <= 0)
						{
							if (Replay.Playing)
								Title.ReplayStart();
							else
								Title.MenuStart();
						}
					};
					Myu.Core.Draw = () =>
					{
						Draw_General();
						FMC.DrawS(result.Score, 8, 55, 200);
						if (cnt >= 0)
							DG.DrawS(DG.ARGB((byte)(255 - cnt * 5), 0), 0, 0, 800, 600);
					};
				}
			}
		}
		#endregion
		#region ゲーム本体
		/// <summary>
		/// cnt cycles 0–79, so Draw_Ready shows its text for the first 40 frames of each cycle.
		/// Decide, Cancel, Drop or Hold starts play, and cnt 15 feeds the Calc_Waiting already in
		/// _calc.
		/// </summary>
		private static void Calc_Ready()
		{
			UI.GetState();
			cnt = (cnt + 1) % 80;
			if (UI.Decide == 1 || UI.Cancel == 1 || UI.Drop == 1 || UI.Hold == 1)
			{
				Pause = false;
				Myu.Core.Calc = Calc;
				Myu.Core.Draw = Draw;
				BGM.Play();
				cnt = 15;
			}
		}

		/// <summary>
		/// Spawns the next piece and clears the per-piece chain state. In Challenge at level 10,
		/// holded is forced true, which blocks the hold swap and shows the hold overlay. fWaitReset
		/// starts at 15 as the first lock-delay refund.
		/// </summary>
		private static void Calc_Standing()
		{
			SetNextShape();
			holded = Mode == GameMode.Challange && result.Level == 10;
			chainLine = 0;
			chain = 0;
			score_adding = 0;
			level_adding = 0;
			fWaitReset = 15;
			Calc_Standing_Hold();
		}
		#region Falling系
		/// <summary>
		/// Falling phase. A move or turn that leaves the piece resting switches to lock delay at
		/// once; resting means the cell one full row below (Y + 2) is blocked. Down soft-drops one
		/// half-row per frame for one point each, and in Practice it only repeats after
		/// Config.KeyPressTime frames. Otherwise cnt counts down to the next gravity step.
		/// </summary>
		private static void Calc_Falling()
		{
			if (Calc_Control() && ExistAtCurrent2(0, 2))
			{
				_calc = Calc_Falled;
				cnt = fWait;
				return;
			}
			if (UI.Down > 0)
			{
				if (Mode != GameMode.Practice || UI.Down == 1 || UI.Down > Config.KeyPressTime)
				{
					Replay.Down = true;
					Calc_Falling_Fall();
					result.Score++;
				}
			}
			else
			{
				cnt--;
				if (cnt <= 0)
					Calc_Falling_Fall();
			}
			// Hard drop: 10 points per half-row between current and shadow, so a 12 half-row drop
			// earns 120. The piece then locks in this same frame.
			if (UI.Drop == 1)
			{
				Replay.Drop = true;
				result.Score += (shadow.Center.Y - current.Center.Y) * 10;
				current.Center.Y = shadow.Center.Y;
				Myu.Core.Draw = Draw;
				FixCurrent();
			}
		}
		/// <summary>
		/// Lock delay. Each successful move refunds fWaitReset frames, capped at fWait, and the
		/// refund then shrinks by one; starting from 15, moves add at most 15 + 14 + ... + 1 = 120
		/// frames. If a move takes the piece off its ledge, it falls again, or with speed 0 it
		/// snaps to the shadow and the full delay restarts. The piece locks when cnt runs out or on
		/// a fresh Drop or Down press.
		/// </summary>
		private static void Calc_Falled()
		{
			cnt--;
			if (Calc_Control())
			{
				cnt = Math.Min(fWait, cnt + fWaitReset);
				fWaitReset = Math.Max(fWaitReset - 1, 0);
				if (!ExistAtCurrent2(0, 2))
				{
					if (speed == 0)
					{
						current.Center.Y = shadow.Center.Y;
						cnt = fWait;
						fWaitReset = 15;
					}
					else
					{
						cnt = speed;
						_calc = Calc_Falling;
						Myu.Core.Draw = Draw_Falling;
						return;
					}
				}
			}
			if (cnt <= 0 || UI.Drop == 1 || UI.Down == 1)
			{
				Replay.Drop = true;
				FixCurrent();
			}
		}
		#endregion
		
		/// <summary>
		/// Tests each diagonal line. c is the starting half-row in steps of 2, and j walks all 11
		/// columns, going one half-row lower per column. line1 runs from column 1 to 11 and line2
		/// from 11 to 1. Challenge level 40 only tests c up to 14.
		/// </summary>
		private static void Calc_Examine()
		{
			int line1 = 0;
			int line2 = 0;
			for (int i = Mode == GameMode.Challange && result.Level == 40 ? 14 : 30, c = 0; c <= i; c += 2)
			{
				bool filled = true;
				for (int j = 0; j <= 10 && filled; j++)
					filled = ExistAt(j + 1, c + j);
				if (filled)
				{
					line1++;
					for (int j = 0; j <= 10; j++)
					{
						Point temp = BlockToField(new Point(j + 1, c + j));
						// Staggers the vanish along the line. With j = 0 the cell clears after 31
						// frames of Calc_Vanishing and with j = 10 after 41, both inside the
						// 45-frame phase.
						field[temp.X, temp.Y].Cnt = (byte)(30 + j);
						// Each cleared cell raises Fall for every cell above it. A column crossed
						// by two full lines therefore drops its upper cells two rows.
						for (int k = 0; k < temp.Y; k++)
							field[temp.X, k].Fall++;
					}
				}
				filled = true;
				for (int j = 0; j <= 10 && filled; j++)
					filled = ExistAt(11 - j, c + j);
				if (filled)
				{
					line2++;
					for (int j = 0; j <= 10; j++)
					{
						Point temp = BlockToField(new Point(11 - j, c + j));
						field[temp.X, temp.Y].Cnt = (byte)(30 + j);
						for (int k = 0; k < temp.Y; k++)
							field[temp.X, k].Fall++;
					}
				}
			}
			// A clear was found, so the score, the line quota or level progress, and the vanish
			// animation are set up.
			if (line1 + line2 > 0)
			{
				ScoreCalc(line1, line2);
				if (Mode == GameMode.Challange)
				{
					// The Challenge quota counts down from 15; reaching 0 queues one stage step
					// and clamps the count at 0.
					result.Lines -= line1 + line2;
					if (result.Lines <= 0)
					{
						level_adding = 1;
						result.Lines = 0;
					}
				}
				else
				{
					// Level steps come from the multiples of 5 crossed. For example, 13 + 4 = 17
					// crosses 15 and adds 1.
					int previousFives = result.Lines / 5;
					result.Lines += line1 + line2;
					level_adding += result.Lines / 5 - previousFives;
				}
				SE.Stand(SE.Line);
				cnt = 45;
				_calc = Calc_Vanishing;
				Myu.Core.Draw = Draw_Vanish;
			}
			else
			{
				// No clear means the chain is over, so its totals go to the result stats. A field
				// with no cell colored 2–11 counts as an all-clear; barrier cells colored 26 do
				// not prevent it.
				if (result.MaxVanish < chainLine)
					result.MaxVanish = chainLine;
				if (result.MaxChain < chain)
					result.MaxChain = chain;
				if (chain >= 2)
					result.ChainCount++;
				bool remaining = false;
				for (int w = 1; w < 12 && !remaining; w++)
				{
					for (int h = 0; h < 21 && !remaining; h++)
					{
						if (2 <= field[w, h].Color && field[w, h].Color <= 11)
							remaining = true;
					}
				}
				if (!remaining)
					result.AllClearCount++;
				// Sets cnt 15 for Calc_Waiting. LevelUp runs afterwards so it can replace _calc
				// with a field-reset or music-change phase.
				cnt = 15;
				_calc = Calc_Waiting;

				if (level_adding > 0)
					LevelUp();
			}
			SE.Stand(SE.Ga);
		}
		/// <summary>
		/// Vanish animation, where a Cnt of 40 or less marks a vanishing cell. Decrementing the
		/// byte from 0 wraps it to 255, which is above 40, so the cell is cleared and Cnt returns
		/// to its idle value in one step. When cnt reaches 0, cells with Fall move their color down
		/// Fall rows. Each column is scanned bottom-up so lower cells leave first. The pending
		/// points are then added and Calc_Examine looks for chain clears.
		/// </summary>
		private static void Calc_Vanishing()
		{
			cnt--;
			for (int w = 1; w < 12; w++)
			{
				for (int h = 0; h < 21; h++)
				{
					if (field[w, h].Cnt <= 40)
					{
						field[w, h].Cnt--;
						if (field[w, h].Cnt > 40)
							field[w, h].Color = 0;
					}
				}
			}
			if (cnt <= 0)
			{
				for (int w = 1; w < 12; w++)
				{
					for (int h = 20; h >= 0; h--)
					{
						if (field[w, h].Fall > 0)
						{
							// Targets past row 21 are discarded, and a color only lands on an
							// empty cell; the source cell is cleared either way.
							if (h + field[w, h].Fall < 22)
							{
								if (field[w, h + field[w, h].Fall].Color == 0)
									field[w, h + field[w, h].Fall].Color = field[w, h].Color;
							}
							field[w, h].Color = 0;
							field[w, h].Fall = 0;
						}
					}
				}
				result.Score += score_adding;
				_calc = Calc_Examine;
			}
		}
		
		/// <summary>
		/// Waits cnt frames between pieces, then spawns.
		/// </summary>
		private static void Calc_Waiting()
		{
			cnt--;
			if (cnt <= 0)
			{
				_calc = Calc_Standing;
				Myu.Core.Draw = Draw;
			}
		}
		#endregion
		/// <summary>
		/// Started with cnt 20, so the volume cnt * 5 fades from 95 to 0. The next track then
		/// starts and the next piece spawns directly.
		/// </summary>
		private static void Calc_BGMChange()
		{
			cnt--;
			BGM.Volume = cnt * 5;
			if (cnt <= 0)
			{
				BGM.Stop();
				BGM.Number++;
				BGM.Play();
				_calc = Calc_Standing;
				Myu.Core.Draw = Draw;
			}
		}
		/// <summary>
		/// Practice-only hold. While Hold is down, Right and Left cycle the hold shape through 0–9;
		/// (+9) % 10 steps back, so 0 goes to 9. When UI.Hold turns negative, the chosen shape
		/// replaces current at column 6, half-row 3.
		/// </summary>
		private static void Calc_Holding()
		{
			if (UI.Right == 1)
			{
				hold.Reset(-5, 6, (hold.Shape + 1) % 10);
				SE.Stand(SE.Pi);
			}
			if (UI.Left == 1)
			{
				hold.Reset(-5, 6, (hold.Shape + 9) % 10);
				SE.Stand(SE.Pi);
			}
			
			if (UI.Hold < 0)
			{
				current.Reset(6, 3, hold.Shape);
				SE.Stand(SE.Hold);
				Calc_Standing_Hold();
			}
		}
		/// <summary>
		/// Runs after each lock at Challenge level 50. Draw_Shift slides the blocks for 23 frames,
		/// then every column's contents move one column right. Column 11 wraps into column 1, with
		/// column 12 used as scratch and then reset to wall. Some steps also move a row by one (h
		/// to h+1 or h+1 to h). The row limits keep writes above each column's floor wall. Lines
		/// are then checked.
		/// </summary>
		private static void Calc_Shift()
		{
			cnt++;
			if (cnt >= 23)
			{
				Myu.Core.Draw = Draw;
				_calc = Calc_Examine;
				for (int h = 0; h < 21; h++)
				{
					field[12, h].Color = field[11, h].Color;
					field[11, h].Color = field[10, h].Color;
				}
				for (int h = 0; h < 20; h++)
				{
					field[10, h + 1].Color = field[9, h].Color;
					field[9, h].Color = field[8, h].Color;
				}
				for (int h = 0; h < 19; h++)
				{	
					field[8, h + 1].Color = field[7, h].Color;
					field[7, h].Color = field[6, h].Color;
					field[6, h].Color = field[5, h].Color;
					field[5, h] .Color = field[4, h + 1].Color;
				}
				for (int h = 0; h < 20; h++)
				{	
					field[4, h].Color = field[3, h].Color;
					field[3, h].Color = field[2, h + 1].Color;
				}
				for (int h = 0; h < 21; h++)
				{
					field[2, h].Color = field[1, h].Color;
					field[1, h].Color = field[12, h].Color;
					field[12, h].Color = 1;
				}
			}
		}
		/// <summary>
		/// Field-reset animation started by FieldReset at cnt 50. It uses the same Cnt countdown as
		/// Calc_Vanishing but drops nothing. At Challenge level 40, the music fades with volume cnt
		/// * 2 and switches to track 2 when done.
		/// </summary>
		private static void Calc_Vanish2()
		{
			cnt--;
			for (int w = 1; w < 12; w++)
			{
				for (int h = 0; h < 21; h++)
				{
					if (field[w, h].Cnt <= 40)
					{
						field[w, h].Cnt--;
						if (field[w, h].Cnt > 40)
							field[w, h].Color = 0;
					}
				}
			}
			if (result.Level == 40)
				BGM.Volume = cnt * 2;
			if (cnt <= 0)
			{
				if (result.Level == 40)
				{
					BGM.Stop();
					BGM.Number = 2;
					BGM.Play();
				}
				_calc = Calc_Waiting;
				cnt = 15;
			}
		}
		#endregion

		#region 描画
		/// <summary>
		/// A field cell is drawn at half-row Y = 2h - 1 in even columns and 2h in odd ones, the
		/// inverse of BlockToField. For example, cell (4, 5) draws at Y 9 and (3, 5) at Y 10. Color
		/// - 2 turns the stored shape + 2 back into a sprite index.
		/// </summary>
		private static void Draw()
		{
			Draw_General();
			FMC.DrawS(result.Score, 8, 55, 200);
			if (Pause)
				return;
			for (int w = 1; w < 12; w++)
			for (int h = 1; h < 21; h++)
			{
				if (field[w, h].Color >= 2)
					DrawBlock(w, (h << 1) - 1 + (w & 1), field[w, h].Color - 2);
			}
			current.Draw();
		}
		/// <summary>
		/// Same as Draw but without current. It is used while a hold shape is chosen and during
		/// game over.
		/// </summary>
		private static void Draw_NoCurrent()
		{
			Draw_General();
			FMC.DrawS(result.Score, 8, 55, 200);
			if (Pause)
				return;
			for (int w = 1; w < 12; w++)
			for (int h = 1; h < 21; h++)
			{
				if (field[w, h].Color >= 2)
					DrawBlock(w, (h << 1) - 1 + (w & 1), field[w, h].Color - 2);
			}
		}
		/// <summary>
		/// Adds the landing shadow, except at Challenge level 20.
		/// </summary>
		private static void Draw_Falling()
		{
			Draw_General();
			FMC.DrawS(result.Score, 8, 55, 200);
			if (Pause)
				return;
			for (int w = 1; w < 12; w++)
			for (int h = 1; h < 21; h++)
			{
				if (field[w, h].Color >= 2)
					DrawBlock(w, (h << 1) - 1 + (w & 1), field[w, h].Color - 2);
			}
			if (Mode != GameMode.Challange || result.Level != 20)
				shadow.DrawShadow();
			current.Draw();
		}
		/// <summary>
		/// While score_adding is nonzero, the pending points replace the score display. Cells fade
		/// by Cnt: 30 and up draw normally, while 15–29 draw the block at alpha (Cnt - 15) * 17 (29
		/// gives 238) with sprite 20 over it. Below 15, sprite 20 itself fades at Cnt * 17. Idle
		/// cells have Cnt 255 and draw normally.
		/// </summary>
		private static void Draw_Vanish()
		{
			Draw_General();
			if (score_adding > 0)
				FMC.DrawSPlus(score_adding, 8, 55, 200);
			else
				FMC.DrawS(result.Score, 8, 55, 200);

			if (Pause)
				return;
			for (int w = 1; w < 12; w++)
			for (int h = 1; h < 21; h++)
			{
				if (field[w, h].Color >= 2)
				{
					if (field[w, h].Cnt >= 30)
						DrawBlock(w, (h << 1) - 1 + (w & 1), field[w, h].Color - 2);
					else if (field[w, h].Cnt >= 15)
					{
						DrawBlock(w, (h << 1) - 1 + (w & 1), field[w, h].Color - 2, (byte)((field[w, h].Cnt - 15) * 17));
						DrawBlock(w, (h << 1) - 1 + (w & 1), 20);
					}
					else
						DrawBlock(w, (h << 1) - 1 + (w & 1), 20, (byte)(field[w, h].Cnt * 17));
				}
			}
		}
		/// <summary>
		/// Shows the prompt for 40 of every 80 frames.
		/// </summary>
		private static void Draw_Ready()
		{
			Draw_General();
			if (cnt < 40)
				FMC.DrawC(w_ready, 400, 300);
			FMC.DrawS(result.Score, 8, 55, 200);
		}
		/// <summary>
		/// Slides blocks during Calc_Shift: X moves by cnt pixels and Y by cnt * 14 / 23, up for
		/// source columns 1–5 and down for 6–11. At cnt 23 a block has moved 23 px and 14 px, one
		/// column and one half-row, which matches where Calc_Shift puts it.
		/// </summary>
		private static void Draw_Shift()
		{
			Draw_General();
			FMC.DrawS(result.Score, 8, 55, 200);
			if (Pause)
				return;
			for (int h = 1; h < 21; h++)
			{
				for (int w = 1; w <= 5; w++)
				{
					if (field[w, h].Color >= 2)
						DrawBlock(w, (h << 1) - 1 + (w & 1), cnt, cnt * 14 / -23, field[w, h].Color - 2);
				}
				for (int w = 6; w <= 11; w++)
				{
					if (field[w, h].Color >= 2)
						DrawBlock(w, (h << 1) - 1 + (w & 1), cnt, cnt * 14 / 23, field[w, h].Color - 2);
				}
			}
		}
		/// <summary>
		/// The black overlay alpha is (cnt - 149) * 5, going from 5 at cnt 150 to 255 at 200.
		/// </summary>
		private static void Draw_GameOver()
		{
			Draw_General();
			FMC.DrawS(result.Score, 8, 55, 200);
			FMC.DrawC(w_gameover, 400, 280);
			for (int w = 1; w < 12; w++)
			for (int h = 1; h < 21; h++)
			{
				if (field[w, h].Color >= 2)
					DrawBlock(w, (h << 1) - 1 + (w & 1), field[w, h].Color - 2);
			}
			if (cnt > 149)
				DG.DrawS(DG.ARGB((byte)((cnt - 149) * 5), unchecked((int)0xff000000)), 0, 0, 800, 600);
		}
		/// <summary>
		/// The text appears from cnt 45. The fade alpha (249 + cnt) * -5 goes from 5 at cnt -250 to
		/// 255 at -300.
		/// </summary>
		private static void Draw_Complete()
		{
			Draw_Vanish();
			if (cnt <= 45)
				FMC.DrawC(w_complete, 400, 280);
			if (cnt < -249)
				DG.DrawS(DG.ARGB((byte)((249 + cnt) * -5), unchecked((int)0xff000000)), 0, 0, 800, 600);
		}

		/// <summary>
		/// Shared display of the background, line count, level or Challenge stage name, play time,
		/// pause menu, previews and hold. Time is in frames at 60 per second. Under 216000 (one
		/// hour) it shows minutes, seconds and (time % 60) * 5 / 3, which maps frames 0–59 to
		/// hundredths 0–98; from an hour on it shows hours, minutes and seconds.
		/// </summary>
		private static void Draw_General()
		{
			DG.Clear(unchecked((int)0xff000000));
			DG.DrawS(GR.Back, 0, 0);
			FMC.DrawS(result.Lines, 8, 55, 290);
			if (Mode == GameMode.Challange)
			{
				DG.DrawS(GR.Title, 421, 289,
					90, 22, 81, 350);
				FMC.DrawC(stageName[result.Level / 10], 126, 394);
			}
			else
				FMC.DrawS(result.Level, 8, 55, 380);
			if (time >= 216000)
			{
				FMC.DrawS((short)58, 145, 470);
				FMC.DrawS(time / 216000, 2, 55, 470);
				FMC.DrawS0((time / 3600) % 60, 2, 109, 470);
				FMC.DrawS0((time / 60) % 60, 2, 163, 470);
			}
			else
			{
				FMC.DrawS((short)34, 145, 470);
				FMC.DrawS(time / 3600, 2, 55, 470);
				FMC.DrawS0((time / 60) % 60, 2, 109, 470);
				FMC.DrawS0((time % 60) * 5 / 3, 2, 163, 470);
			}
			if (Pause)
			{
				FMC.DrawC(w_pause, 400, 250);
				// The unselected entry is drawn at alpha 100.
				FMC.DrawC(w_resume, 400, 300, pauseMenu == 0 ? -1 : DG.ARGB((byte)100));
				FMC.DrawC(w_return, 400, 340, pauseMenu == 1 ? -1 : DG.ARGB((byte)100));
			}
			else
			{
				// Challenge level 60 hides all previews and the hold piece; level 30 hides only
				// next1.
				if (Mode != GameMode.Challange || result.Level != 60)
				{
					if (Mode != GameMode.Challange || result.Level != 30)
						next1.Draw();
					next2.Draw();
					next3.Draw();
					hold.Draw();
				}
				if (holded)
					DG.DrawS(GR.Block, 166, 56, 88, 70, 115, 49);
			}
		}
		#endregion
		#region ゲームメイク用諸関数
		/// <summary>
		/// Handles hold, turns and sideways moves for one frame. It returns whether the piece
		/// turned or moved, which Calc_Falling and Calc_Falled use to start or refund lock delay. A
		/// hold swap alone does not count. Right takes priority when both directions are pressed.
		/// </summary>
		private static bool Calc_Control()
		{
			bool moved = false;
			if (UI.Hold == 1)
			{
				if (Mode == GameMode.Practice)
				{
					result.HoldCount ++;
					SE.Stand(SE.Hold);
					Replay.Hold = true;
					_calc = Calc_Holding;
					Myu.Core.Draw = Draw_NoCurrent;
				}
				else if (!holded && UI.Hold == 1)
				{
					// Swaps current with hold and respawns through Calc_Standing_Hold. holded
					// blocks a second swap until the next spawn.
					result.HoldCount ++;
					int temp = current.Shape;
					current.Reset(6, 3, hold.Shape);
					hold.Reset(-5, 6, temp);
					holded = true;
					SE.Stand(SE.Hold);
					Calc_Standing_Hold();
					Replay.Hold = true;
				}
			}
			if (UI.RTurn == 1)
			{
				Replay.RTurn = true;
				int temp = rotate;
				// Writes the new state into current first, so RotateMove tests it. If no kick
				// fits, the old state is restored. With 3 states, state 2 wraps to 0.
				rotate = (rotate + 1) % Patterns[current.Shape].Count;
				current.Rotate(rotate);
				if (RotateMove(true))
				{
					moved = true;
					ResetShadow();
					SE.Stand(SE.Turn);
				}
				else
				{
					rotate = temp;
					current.Rotate(rotate);
					SE.Stand(SE.Cancel);
				}
			}
			if (UI.LTurn == 1)
			{
				Replay.LTurn = true;
				int temp = rotate;
				// Adding Count before subtracting keeps the value non-negative, so 0 goes to Count
				// - 1.
				rotate = (rotate + Patterns[current.Shape].Count - 1) % Patterns[current.Shape].Count;
				current.Rotate(rotate);
				if (RotateMove(false))
				{
					moved = true;
					ResetShadow();
					SE.Stand(SE.Turn);
				}
				else
				{
					rotate = temp;
					current.Rotate(rotate);
					SE.Stand(SE.Cancel);
				}
			}
			if (UI.Right == 1 || UI.Right > Config.KeyPressTime)
			{
				// If the piece cannot shift level, it also tries one half-row lower.
				if (CurrentMove(1, 0) || CurrentMove(1, 1))
				{
					Replay.Right = true;
					moved = true;
					SE.Stand(SE.Pi);
					ResetShadow();
				}
			}
			else if (UI.Left == 1 || UI.Left > Config.KeyPressTime)
			{
				if (CurrentMove(-1, 0) || CurrentMove(-1, 1))
				{
					Replay.Left = true;
					moved = true;
					SE.Stand(SE.Pi);
					ResetShadow();
				}
			}
			return moved;
		}
		/// <summary>
		/// Finishes a spawn and also runs after a hold swap. It enters falling with a full gravity
		/// count, turns a held turn or direction key into an initial rotation or one-column shift,
		/// and rebuilds the shadow. If the piece overlaps anything where it spawned, the game is
		/// over: the piece is written into the field and the game-over sequence starts at cnt 41.
		/// With speed 0 the piece snaps to its shadow, and a piece already resting goes straight to
		/// lock delay.
		/// </summary>
		private static void Calc_Standing_Hold()
		{
			rotate = 0;
			_calc = Calc_Falling;
			Myu.Core.Draw = Draw_Falling;
			cnt = speed;
			if (UI.RTurn > 0)
			{
				Replay.RTurn = true;
				rotate = 1;
				current.Rotate(rotate);
				SE.Stand(SE.Turn);
			}
			else if (UI.LTurn > 0)
			{
				Replay.LTurn = true;
				rotate = Patterns[current.Shape].Count - 1;
				current.Rotate(rotate);
				SE.Stand(SE.Turn);
			}
			if (UI.Right > 0)
			{
				Replay.Right = true;
				current.Center.X++;
			}
			else if (UI.Left > 0)
			{
				Replay.Left = true;
				current.Center.X--;
			}
			ResetShadow();
			if (ExistAtCurrent2(0, 0))
			{
				BGM.Stop();
				FixCurrent();
				result.TimeFrame = time;
				cnt = 41;
				gameovered = true;
				Myu.Core.Calc = Calc_GameOver1;
				Myu.Core.Draw = Draw_NoCurrent;
			}
			else if (speed == 0)
			{
				current.Center.Y = shadow.Center.Y;
				_calc = Calc_Falled;
				Myu.Core.Draw = Draw;
				cnt = fWait;
			}
			else if (ExistAtCurrent2(0, 2))
			{
				_calc = Calc_Falled;
				Myu.Core.Draw = Draw;
				cnt = fWait;
			}
		}
		/// <summary>
		/// Moves one half-row down. If the next full cell below is blocked, lock delay starts with
		/// a 15-frame refund; otherwise the gravity count restarts.
		/// </summary>
		private static void Calc_Falling_Fall()
		{
			current.Center.Y++;
			if (ExistAtCurrent2(0, 2))
			{
				fWaitReset = 15;
				_calc = Calc_Falled;
				Myu.Core.Draw = Draw;
				cnt = fWait;
			}
			else
				cnt = speed;
		}
		/// <summary>
		/// Writes the four blocks into the field as shape + 2 and skips blocks above the field (row
		/// below 0). current and shadow are parked at Y -8 until the next spawn. At Challenge level
		/// 50, play goes through Calc_Shift before lines are checked; Calc_Shift counts up from the
		/// cnt of 0 set here.
		/// </summary>
		private static void FixCurrent()
		{
			for (int i = 0; i < 4; i++)
			{
				var temp = BlockToField(current.Center + current.Blocks[i]);
				if (temp.Y >= 0)
					field[temp.X, temp.Y].Color = (byte)(current.Shape + 2);
			}
			cnt = 0;
			current.Center.Y = -8;
			shadow.Center.Y = -8;
			if (Mode == GameMode.Challange && result.Level == 50)
			{
				_calc = Calc_Shift;
				Myu.Core.Draw = Draw_Shift;
				SE.Stand(SE.Ga);
			}
			else
				_calc = Calc_Examine;
		}
		/// <summary>
		/// Copies the position, shape and rotation, then counts half-row steps down while the cell
		/// a full row below is still free. The tests use current's blocks offset by dis, since
		/// shadow starts at the same spot. The loop ends at the latest because ExistAt treats Y 42
		/// and beyond as filled.
		/// </summary>
		private static void ResetShadow()
		{
			shadow.Reset(current.Center.X, current.Center.Y, current.Shape);
			shadow.Rotate(rotate);
			int dis = 0;
			while (!ExistAtCurrent2(0, dis + 2))
				dis++;
			shadow.Center.Y = current.Center.Y + dis;
		}
		/// <summary>
		/// Advances the preview queue and deals next3 from the pool. A random live slot n is dealt
		/// and refilled with the last live entry, so nothing is dealt twice before the refill. For
		/// example, pool [3, 7, 1] with n 0 deals 3 and leaves [1, 7]. When one entry is left, it
		/// is dealt and the pool resets to all ten.
		/// </summary>
		private static void SetNextShape()
		{
			current.Reset(6, 2, next1.Shape);
			next1.Reset(16, 6, next2.Shape);
			next2.Reset(16, 13, next3.Shape);
			#region ネクストパターン選択
			if (shapesIndex == 1)
			{
				next3.Reset(16, 20, shapes[0]);
				for (int i = 0; i < 10; i++)
					shapes[i] = i;
				shapesIndex = 10;
				return;
			}
			int n = FMC.Rnd2(shapesIndex);
			next3.Reset(16, 20, shapes[n]);
			--shapesIndex;
			shapes[n] = shapes[shapesIndex];
			#endregion
		}
		/// <summary>
		/// Applies level_adding. Challenge advances one stage (10 levels) per call: 80 completes
		/// the game, 70 gets instant drop with a time-based lock delay, and other stages read
		/// levelData 20 rows on. Standard and Endless add the pending levels but stop at the next
		/// multiple of ten, so 18 + 3 becomes 20, not 21. Practice never levels.
		/// </summary>
		private static void LevelUp()
		{
			switch (Mode)
			{
				case GameMode.Challange:
					result.Level += 10;
					if (result.Level == 80)
					{
						ToComplete();
						return;
					}
					level_adding = 0;
					if (result.Level == 70)
					{
						speed = 0;
						// Below 36000 frames this is max(16, time / 1800) * 5 - 50, so 30000 gives
						// 30 and 35999 gives 19 * 5 - 50 = 45. From 36000 frames on it is 50.
						fWait = time < 36000 ? Math.Max(16, time / 1800) * 5 - 50 : 50;
					}
					else
					{
						speed = levelData[result.Level + 20, 0];
						fWait = levelData[result.Level + 20, 1];
					}
					result.Lines = 15;
					SE.Stand(SE.Level);
					FieldReset();
					if (result.Level == 60)
					{
						cnt = 20;
						_calc = Calc_BGMChange;
					}
					break;

				case GameMode.Practice:
					break;

				default:
					if ((result.Level / 10) != ((result.Level + level_adding) / 10))
					{
						result.Level = ((result.Level + level_adding) / 10) * 10;
						// Outside replays, records reaching one stage beyond the new level.
						if (!Replay.Playing && SaveData.ArrivedLevel <= result.Level)
							SaveData.ArrivedLevel = (byte)(result.Level + 10);
					}
					else
						result.Level += level_adding;
					level_adding = 0;
					// Past 99, Standard completes at 100 and Endless holds at 99, the last row of
					// levelData.
					if (result.Level > 99)
					{
						if (!Replay.Playing)
							SaveData.ArrivedLevel = 100;
						if(Mode == GameMode.Standard)
						{
							result.Level = 100;
							ToComplete();
							return;
						}
						else
							result.Level = 99;
					}
					speed = levelData[result.Level, 0];
					fWait = levelData[result.Level, 1];
					SE.Stand(SE.Level);
					if (Mode == GameMode.Standard)
					{
						if (result.Level == 30 || result.Level == 60)
						{
							cnt = 20;
							_calc = Calc_BGMChange;
						}
					}
					break;
			}
		}
		/// <summary>
		/// Runs at Challenge levels 40 and 50, and at 70 once time has reached 36000. Every piece
		/// cell gets the staggered timer 29 + column, and Calc_Vanish2 clears them over 50 frames.
		/// </summary>
		private static void FieldReset()
		{
			if (result.Level == 40 || result.Level == 50 || (result.Level == 70 && time >= 36000))
			{
				for (int w = 1; w < 12; w++)
				for (int h = 1; h < 21; h++)
				{
					if (field[w, h].Color >= 2)
						field[w, h].Cnt = (byte)(29 + w);
				}
				if (result.Level == 40)
				{
					for (int w = 1; w < 12; w++)
					{
						// Lays a color-26 barrier with Cnt 255, so it does not vanish, at row 11 +
						// |6 - w| / 2: row 11 in column 6 and row 13 in columns 1 and 11.
						field[w, 11 + Math.Abs(6 - w) / 2].Color = 26;
						field[w, 11 + Math.Abs(6 - w) / 2].Cnt = 255;
					}
				}
				cnt = 50;
				score_adding = 0;
				level_adding = 0;
				chain = 0;
				chainLine = 0;
				_calc = Calc_Vanish2;
				Myu.Core.Draw = Draw_Vanish;
				SE.Stand(SE.Line);
			}
		}
		/// <summary>
		/// lineR and lineL are the two diagonal directions. The base is lines × (5 for a single
		/// first line, else (chainLine - 1) × 10) × min(10 + level, 100); clearing both directions
		/// doubles it, then it is multiplied by chain squared. At level 5, two lines in one
		/// direction give 2 × 10 × 15 = 300. A second round of one line makes chainLine 3 and gives
		/// 1 × 20 × 15 × 4 = 1200.
		/// </summary>
		private static void ScoreCalc(int lineR, int lineL)
		{
			score_adding = (lineL + lineR);
			chainLine += lineL + lineR;
			score_adding *= (chainLine > 1 ? (chainLine - 1) * 10 : 5) * Math.Min(10 + result.Level, 100);
			if (lineL > 0 && lineR > 0)
			{
				result.CrossCount++;
				score_adding *= 2;
			}
			chain++;
			// Outside Challenge, each chain round from the second on adds a level.
			if (chain >= 2 && Mode != GameMode.Challange)
				level_adding++;
			score_adding *= chain * chain;
			// Four or more lines multiply by 4 for shapes 8 and 9 and by 2 for the others except
			// shape 5. Outside Challenge they also add (lines - 2) / 2 levels: 4 lines add 1 and 6
			// add 2. With fewer lines, shapes 8 and 9 get ×1.5, rounded down.
			if (lineL + lineR >= 4)
			{
				if (current.Shape >= 8)
					score_adding *= 4;
				else if (current.Shape != 5)
					score_adding *= 2;
				if (Mode == GameMode.Challange)
					return;
				level_adding += (lineL + lineR - 2) / 2;
			}
			else
			{
				if (current.Shape >= 8)
					score_adding = (score_adding * 3) / 2;
			}
		}
		/// <summary>
		/// Stops the music, records the play time and starts the completion sequence at cnt 105.
		/// gameovered ends replay fast-forward.
		/// </summary>
		private static void ToComplete()
		{
			BGM.Stop();
			cnt = 105;
			result.TimeFrame = time;
			Myu.Core.Calc = Calc_Complete;
			Myu.Core.Draw = Draw_Complete;
			gameovered = true;
		}
		/// <summary>
		/// Practice returns to the menu, a recorded game goes to results, and a replay goes back to
		/// the replay title.
		/// </summary>
		private static void ToTitle()
		{
			if (Mode == GameMode.Practice)
				Title.MenuStart();
			else if (Replay.Recording)
				Title.ResultStart();
			else
				Title.ReplayStart();
		}

		/// <summary>
		/// Sprite sheet cells are 33×30, four per column: sprite index color maps to column color
		/// &gt;&gt; 2 and row color &amp; 3, so 6 gives source (33, 60). Screen X is 23 px per
		/// column from 246 and Y is 14 px per half-row. Y 1 draws only the lower half, starting at
		/// the field top (pixel 20), and Y below 1 is not drawn.
		/// </summary>
		private static void DrawBlock(int x, int y, int color)
		{
			if (y > 1)
				DG.DrawS(GR.Block, (color >> 2) * 33, (color & 3) * 30, 33, 30, x * 23 + 246, y * 14 - 9);
			else if (y == 1)
				DG.DrawS(GR.Block, (color >> 2) * 33, (color & 3) * 30 + 15, 33, 15, x * 23 + 246, y * 14 + 6);
		}

		/// <summary>
		/// Variant used by Draw_Shift for sliding blocks. Near the top it crops the source so
		/// nothing lands above pixel 20. A block leaving column 11 is cut at its right edge, and
		/// its remainder is drawn entering column 0 one half-row lower with the vertical offset
		/// negated, cropped to start at X 270.
		/// </summary>
		private static void DrawBlock(int x, int y, int offsetX, int offsetY, int color)
		{
			int srcX = (color >> 2) * 33;
			int srcY = (color & 3) * 30;
			int width = 33;
			int height = 30;
			int destX = x * 23 + 246 + offsetX;
			int destY = y * 14 - 9 + offsetY;
			if (y == 2 && offsetY < 0)
			{
				srcY += 1 - offsetY;
				height = 29 + offsetY;
				destY = 20;
			}
			else if (y == 1)
			{
				srcY += 15 - offsetY;
				height = 15 + offsetY;
				destY = 20;
			}
			else if (y == 0 && offsetY > 0)
			{
				srcY += 29 - offsetY;
				height = 1 + offsetY;
				destY = 20;
			}
			else if (y < 1)
				return;
			if (x == 11 && offsetX > 0)
			{
				width = 32 - offsetX;
				DrawBlock(0, y + 1, offsetX, -offsetY, color);
			}
			if (x == 0 && offsetX > 0)
			{
				srcX += 24 - offsetX;
				width = offsetX + 9;
				destX = 270;
			}
			DG.DrawS(GR.Block, srcX, srcY, width, height, destX, destY);
		}

		/// <summary>
		/// Same geometry as the first overload, drawn at the given alpha.
		/// </summary>
		private static void DrawBlock(int x, int y, int color, byte alpha)
		{
			if (y > 1)
				DG.DrawS(GR.Block, (color >> 2) * 33, (color & 3) * 30, 33, 30, x * 23 + 246, y * 14 - 9, DG.ARGB(alpha));
			else if (y == 1)
				DG.DrawS(GR.Block, (color >> 2) * 33, (color & 3) * 30 + 15, 33, 15, x * 23 + 246, y * 14 + 6, DG.ARGB(alpha));
		}
		#region テトラヘックス衝突判定補助
		/// <summary>
		/// Collision test in half-row coordinates. Columns outside 1–11 and Y 42 or more count as
		/// filled, while Y below 0 is open so pieces can start above the field. Otherwise the cell
		/// is row Y / 2 in odd columns and (Y + 1) / 2 in even ones. For example, (3, 8) and (3, 9)
		/// are both row 4, while (4, 9) is row 4 and (4, 10) row 5. Any nonzero color blocks.
		/// </summary>
		private static bool ExistAt(int x, int y)
		{
			if (x < 1 || 11 < x || 42 <= y)
				return true;
			else if (y < 0)
				return false;
			else
				return field[x, ((x & 1) == 0 ? y + 1 : y) / 2].Color > 0;
		}
		private static bool ExistAt(Point point) => ExistAt(point.X, point.Y);
		/// <summary>
		/// A block whose Y parity doesn't match its column straddles two cells; testing Y and Y + 1
		/// covers both, while matching parity maps both tests to one cell. Sideways moves and kicks
		/// use this test.
		/// </summary>
		private static bool ExistAtCurrent(int offsetX, int offsetY)
		{
			for (int i = 0; i < 4; i++)
			{
				if (ExistAt(current.Center.X + offsetX + current.Blocks[i].X, current.Center.Y + offsetY + current.Blocks[i].Y) ||
					ExistAt(current.Center.X + offsetX + current.Blocks[i].X, current.Center.Y + offsetY + current.Blocks[i].Y + 1))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Tests only each block's own Y. Used for landing, falling and spawn checks, where offset
		/// (0, 2) asks whether the piece could drop one full row.
		/// </summary>
		private static bool ExistAtCurrent2(int offsetX, int offsetY)
		{
			for (int i = 0; i < 4; i++)
			{
				if (ExistAt(current.Center.X + offsetX + current.Blocks[i].X, current.Center.Y + offsetY + current.Blocks[i].Y))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Moves only when the target is clear and reports success, so the || chains in callers
		/// stop at the first position that fits.
		/// </summary>
		private static bool CurrentMove(int offsetX, int offsetY)
		{
			if (ExistAtCurrent(offsetX, offsetY))
				return false;
			current.Center.X += offsetX;
			current.Center.Y += offsetY;
			return true;
		}
		/// <summary>
		/// Same column-parity mapping as ExistAt, turning a half-row position into a field cell.
		/// </summary>
		private static Point BlockToField(Point point) => new Point(point.X, ((point.X & 1) == 0 ? point.Y + 1 : point.Y) / 2);
		#endregion
		/// <summary>
		/// Kick search after current has been turned in place. If the new state fits, nothing
		/// moves. Otherwise positions are tried in order and the first fit wins: one column toward
		/// the preferred side at 0–3 half-rows down (or one up in kickUp cases), then straight down
		/// 1–3 (or up), then the other side. The preferred side follows the turn direction unless a
		/// sideways key overrides it.
		/// </summary>
		private static bool RotateMove(bool rightTurn)
		{
			if (!ExistAtCurrent(0, 0))
				return true;
			bool rightFirst = rightTurn;
			bool kickUp = false;
			// The upward kick is allowed for shape 8 reaching state 2 by a right turn or state 3
			// by a left turn, and for shape 5 in state 1.
			if(current.Shape == 8)
			{
				if (rightTurn && rotate == 2)
					kickUp = true;
				else if (!rightTurn && rotate == 3)
					kickUp = true;
			}
			else if(current.Shape == 5 && rotate == 1)
				kickUp = true;
			if (!rightFirst && UI.Right == 1 || UI.Right > Config.KeyPressTime)
			{
				rightFirst = true;
				Replay.Right = true;
			}
			else if (rightFirst && UI.Left == 1 || UI.Left > Config.KeyPressTime)
			{
				rightFirst = false;
				Replay.Left = true;
			}
			if (!rightFirst)
			{
				if (CurrentMove(-1, 0) || CurrentMove(-1, 1) || CurrentMove(-1, 2) || CurrentMove(-1, 3) || (kickUp && CurrentMove(-1, -1)) ||
					CurrentMove(0, 1) || CurrentMove(0, 2) || CurrentMove(0, 3) || (kickUp && CurrentMove(0, -1)) ||
					CurrentMove(1, 0) || CurrentMove(1, 1) || CurrentMove(1, 2) || CurrentMove(1, 3) || (kickUp && CurrentMove(1, -1)))
					return true;
			}
			else
			{
				if (CurrentMove(1, 0) || CurrentMove(1, 1) || CurrentMove(1, 2) || CurrentMove(1, 3) || (kickUp && CurrentMove(1, -1)) ||
					CurrentMove(0, 1) || CurrentMove(0, 2) || CurrentMove(0, 3) || (kickUp && CurrentMove(0, -1)) ||
					CurrentMove(-1, 0) || CurrentMove(-1, 1) || CurrentMove(-1, 2) || CurrentMove(-1, 3) || (kickUp && CurrentMove(-1, -1)))
					return true;
			}
			// Shape 5 in any state but 1 may also shift two columns left.
			if (current.Shape == 5 && rotate != 1)
			{
				if (CurrentMove(-2, 0) || CurrentMove(-2, 1) || CurrentMove(-2, 2) || CurrentMove(-2, 3))
					return true;
			}
			return false;
		}
		#endregion
		#endregion
		#region 公開用
		public enum GameMode : byte
		{
			Challange,//チャレンジモード
			Standard,//スタンダードモード
			Endless,//エンドレスモード
			Practice,//練習モード
		}
		/// <summary>
		/// A piece: Center in half-row coordinates plus four block offsets copied from Patterns.
		/// Reset returns to state 0, so callers must keep rotate in step. It is a struct held in
		/// static fields, and calling its methods on those fields changes them in place; Blocks is
		/// allocated once and reused.
		/// </summary>
		private struct Tetrahex
		{
			public Point Center;
			public int Shape;
			public Point[] Blocks;
			public Tetrahex(int X, int Y, int Shape)
			{
				Center.X = X;
				Center.Y = Y;
				this.Shape = Shape;
				Blocks = new Point[4];
				for (int i = 0; i < 4; i++)
					Blocks[i] = Patterns[this.Shape].Shapes[0][i];
			}
			public void Reset(int X, int Y, int Shape)
			{
				Center.X = X;
				Center.Y = Y;
				this.Shape = Shape;
				for (int i = 0; i < 4; i++)
					Blocks[i] = Patterns[this.Shape].Shapes[0][i];
			}
			public void Rotate(int rotate)
			{
				for (int i = 0; i < 4; i++)
					Blocks[i] = Patterns[Shape].Shapes[rotate][i];
			}
			public void Draw()
			{
				for (int i = 0; i < 4; i++)
					DrawBlock(Center.X + Blocks[i].X, Center.Y + Blocks[i].Y, Shape);
			}
			public void DrawShadow()
			{
				for (int i = 0; i < 4; i++)
					DrawBlock(Center.X + Blocks[i].X, Center.Y + Blocks[i].Y, Shape + 10);
			}
		}
		private struct Block
		{
			public byte Color;//情報は色と落とす数だけ
			/// <summary>
			/// 255 means idle; 40 or less is a vanish countdown that clears the cell when it wraps
			/// past 0.
			/// </summary>
			public byte Cnt;
			/// <summary>
			/// Rows the cell drops when the vanish phase ends; it is reset to 0 after the drop.
			/// </summary>
			public byte Fall;//Cnt情報も消える間だけ保存される
		}
		static readonly short[] w_pause = { 80, 97, 117, 115, 101 };
		static readonly short[] w_ready = { 82, 101, 97, 100, 121, 63 };
		static readonly short[] w_gameover = { 71, 97, 109, 101, 79, 118, 101, 114 };
		static readonly short[] w_complete = { 71, 97, 109, 101, 32, 67, 111, 109, 112, 108, 101, 116, 101, 33 };
		static readonly short[] w_resume = { 82, 101, 115, 117, 109, 101 };
		static readonly short[] w_return = { 82, 101, 116, 117, 114, 110, 32, 116, 111, 32, 77, 101, 110, 117 };
		/// <summary>
		/// Indexed by result.Level / 10 in Draw_General, entries 0–8.
		/// </summary>
		static readonly short[][] stageName = new[]{
			new short[] { 45 },
			new short[] { 78, 111, 116, 32, 72, 111, 108, 100 },
			new short[] { 76, 117, 109, 105, 110, 111, 117, 115 },
			new short[] { 82, 101, 109, 101, 109, 98, 101, 114 },
			new short[] { 72, 97, 108, 102, 32, 70, 105, 101, 108, 100 },
			new short[] { 76, 105, 110, 101, 32, 83, 104, 105, 102, 116 },
			new short[] { 74, 117, 115, 116, 32, 78, 111, 119 },
			new short[] { 77, 111, 109, 101, 110, 116 },
			new short[] { 67, 108, 101, 97, 114, 33, 33 },
		};
		#endregion
	}
}
