/*
 * Runs the front-end screens by assigning a per-frame pair to Myu.Core.Calc and Myu.Core.Draw:
 * title, menu, start level, result with name entry, ranking and replay slots. Each Calc_ method
 * reads input, reacts to presses and then calls SE.PlayAll; its Draw_ partner renders from the
 * same static fields. The fields carry state between screens. The menu or the ranking sets mode,
 * and every screen reuses cursor, resetting it on entry. Initialize must run first, because it
 * builds the texts and the name, slot and ranking buffers that the other methods index.
 */
using System;
using System.Linq;
using Myu.DXManager;

namespace Tetrex
{
	/// <summary>
	/// The title screen, the menu, the start level, the result with its name entry, the ranking and
	/// the replay slots.
	/// </summary>
	internal static class Title
	{
		#region 変数
		private static int cnt;
		private static int menu;//メニューの選択
		private static int cursor;//各画面のカーソル
		private static int level;//開始レベル
		private static Game.GameMode mode;//選んだモード、ランキングのモード
		private static short[] name;//名前入力
		private static int nameLength;
		private static bool saving;//リプレイを保存するか、再生するか
		private static ReplayHeader[] slots;
		private static short[][] slotWords;
		private static short[][] rankWords;
		private static short[] detailWord;

		private static readonly string[] menuNames = { "Challenge", "Standard", "Endless", "Practice", "Ranking", "Replay", "Exit" };
		private static short[][] menuWords;
		private static short[] w_press, w_level, w_name, w_end, w_save, w_replay, w_labels;
		#endregion

		#region メソッド
		public static void Initialize()
		{
			menuWords = menuNames.Select(s => s.ToShortArray()).ToArray();
			w_press = "Press Decide".ToShortArray();
			w_level = "Start Level".ToShortArray();
			w_name = "Name".ToShortArray();
			w_end = "End".ToShortArray();
			w_save = "Save the replay? (Cancel: skip)".ToShortArray();
			w_replay = "Replay".ToShortArray();
			w_labels = "Lines    Hold     Time\n\n\nCross    AllClear Date\n\n\nChain    MaxVanish".ToShortArray();
			name = new short[8];
			slots = new ReplayHeader[10];
			slotWords = new short[10][];
			rankWords = new short[10][];
		}
		public static void Start()
		{
			cnt = 0;
			// Core calls Calc and then Draw once a frame, so assigning both switches the screen
			// from the next frame on.
			Myu.Core.Calc = Calc_Title;
			Myu.Core.Draw = Draw_Title;
		}
		public static void MenuStart()
		{
			BGM.Stop();
			Myu.Core.Calc = Calc_Menu;
			Myu.Core.Draw = Draw_Menu;
		}
		/// <summary>
		/// After a Challenge, Standard or Endless game: the result and the name entry.
		/// </summary>
		public static void ResultStart()
		{
			cursor = 0;
			nameLength = 0;
			detailWord = (Game.result.ToString((int)Game.Mode) + "\n\n" + Game.result.Detail).ToShortArray();
			Myu.Core.Calc = Calc_Result;
			Myu.Core.Draw = Draw_Result;
		}
		/// <summary>
		/// The replay list, from the menu and after a playback.
		/// </summary>
		public static void ReplayStart()
		{
			BGM.Stop();
			SlotStart(false);
		}
		#endregion

		#region 計算
		private static void Calc_Title()
		{
			UI.GetState();
			cnt++;
			if (UI.Decide == 1)
			{
				SE.Stand(SE.Decide);
				MenuStart();
			}
			SE.PlayAll();
		}
		private static void Calc_Menu()
		{
			UI.GetState();
			if (UI.Up == 1 || UI.Down == 1)
			{
				// Adding Length - 1 steps back by one modulo the seven entries. Up on Challenge
				// (0) goes to Exit (6), and Down on Exit wraps to 0.
				menu = (menu + (UI.Up == 1 ? menuNames.Length - 1 : 1)) % menuNames.Length;
				SE.Stand(SE.Pi);
			}
			// Cancel is checked first, so it wins when both arrive in the same frame.
			if (UI.Cancel == 1)
			{
				SE.Stand(SE.Cancel);
				Start();
			}
			else if (UI.Decide == 1)
			{
				SE.Stand(SE.Decide);
				switch (menu)
				{
					case 0: Game.Start(Game.GameMode.Challange, 1, 0, false); break;
					case 1:
					case 2:
						// Menu indexes 1 and 2 are cast straight to GameMode, and Draw_Level
						// indexes menuWords with the mode, so these enum values and menu entries
						// must stay paired.
						mode = (Game.GameMode)menu;
						level = 0;
						Myu.Core.Calc = Calc_Level;
						Myu.Core.Draw = Draw_Level;
						break;
					case 3: Game.Start(Game.GameMode.Practice, 1, 0, false); break;
					case 4: RankingStart(); break;
					case 5: ReplayStart(); break;
					default: Myu.Core.EndFlag = true; break;
				}
			}
			SE.PlayAll();
		}
		/// <summary>
		/// The start level goes up in tens to 10 below the level reached, 90 at most. The music is
		/// the track that play changes to at that level.
		/// </summary>
		private static void Calc_Level()
		{
			UI.GetState();
			// With ArrivedLevel 60 the limit is 50, giving levels 0 to 50. Below ArrivedLevel 10
			// the limit is negative, so Right never moves.
			var max = Math.Min(90, SaveData.ArrivedLevel - 10);
			if (UI.Right == 1 && level < max || UI.Left == 1 && level > 0)
			{
				level += UI.Right == 1 ? 10 : -10;
				SE.Stand(SE.Pi);
			}
			if (UI.Cancel == 1)
			{
				SE.Stand(SE.Cancel);
				MenuStart();
			}
			else if (UI.Decide == 1)
			{
				SE.Stand(SE.Decide);
				// The second argument is 1 below level 30, 2 below 60 and 3 from 60 on, so level
				// 40 passes 2.
				Game.Start(mode, (byte)(level < 30 ? 1 : level < 60 ? 2 : 3), level, false);
			}
			SE.PlayAll();
		}
		/// <summary>
		/// The name is chosen from FMC.WordMatrix, 16 to a row, with End in the last cell.
		/// </summary>
		private static void Calc_Result()
		{
			UI.GetState();
			var cells = FMC.WordMatrix.Length + 1;
			// cells includes the End cell. Left adds cells - 1 and Up adds cells - 16, which
			// subtract 1 and 16 modulo cells. With 63 characters (64 cells), Up from 5 gives 53.
			var move = UI.Right == 1 ? 1 : UI.Left == 1 ? cells - 1 : UI.Down == 1 ? 16 : UI.Up == 1 ? cells - 16 : 0;
			if (move != 0)
			{
				cursor = (cursor + move) % cells;
				SE.Stand(SE.Pi);
			}
			// Pause finishes the entry from any cell. It is checked before typing, so it never
			// adds a character.
			if (UI.Pause == 1 || UI.Decide == 1 && cursor == FMC.WordMatrix.Length)
			{
				SE.Stand(SE.Decide);
				EnterResult();
			}
			else if (UI.Decide == 1 && nameLength < name.Length)
			{
				// Characters are appended only while fewer than name.Length (8) are entered;
				// Cancel removes the last one.
				name[nameLength++] = FMC.WordMatrix[cursor];
				SE.Stand(SE.Decide);
			}
			else if (UI.Cancel == 1 && nameLength > 0)
			{
				nameLength--;
				SE.Stand(SE.Cancel);
			}
			SE.PlayAll();
		}
		/// <summary>
		/// A score higher than an entry takes its rank; the entries below move down one and the
		/// tenth drops out.
		/// </summary>
		private static void EnterResult()
		{
			// With no characters entered, the result keeps the Name it already had.
			if (nameLength > 0)
				Game.result.Name = name.Take(nameLength).ToArray().ToString2();
			var m = (int)Game.Mode;
			for (int rank = 0; rank < 10; rank++)
			{
				// The comparison is strict, so a score equal to an entry goes below it. Beating
				// index 2 shifts indexes 2 to 8 down to 3 to 9 before index 2 is written.
				if (Game.result.Score > SaveData.Top10[m, rank].Score)
				{
					for (int i = 9; i > rank; i--)
						SaveData.Top10[m, i] = SaveData.Top10[m, i - 1];
					SaveData.Top10[m, rank] = Game.result;
					break;
				}
			}
			// The slot screen opens in saving mode whether or not the score ranked.
			SlotStart(true);
		}
		private static void RankingStart()
		{
			mode = Game.GameMode.Challange;
			cursor = 0;
			SetRanking();
			Myu.Core.Calc = Calc_Ranking;
			Myu.Core.Draw = Draw_Ranking;
		}
		private static void SetRanking()
		{
			for (int i = 0; i < 10; i++)
				rankWords[i] = $"{i + 1,2}. {SaveData.Top10[(int)mode, i].ToString((int)mode)} {SaveData.Top10[(int)mode, i].Name}".ToShortArray();
			detailWord = SaveData.Top10[(int)mode, cursor].Detail.ToShortArray();
		}
		private static void Calc_Ranking()
		{
			UI.GetState();
			// Only modes 0 to 2 are ranked. Adding 2 modulo 3 steps back one, so Left on 0 goes to
			// 2.
			if (UI.Right == 1 || UI.Left == 1)
				mode = (Game.GameMode)(((int)mode + (UI.Right == 1 ? 1 : 2)) % 3);
			// Adding 9 modulo 10 moves up one, so Up on the first entry goes to the tenth.
			if (UI.Down == 1 || UI.Up == 1)
				cursor = (cursor + (UI.Down == 1 ? 1 : 9)) % 10;
			if (UI.Right == 1 || UI.Left == 1 || UI.Down == 1 || UI.Up == 1)
			{
				SE.Stand(SE.Pi);
				SetRanking();
			}
			if (UI.Cancel == 1)
			{
				SE.Stand(SE.Cancel);
				MenuStart();
			}
			SE.PlayAll();
		}
		private static string SlotPath(int slot) => $"./data/replay{slot}.myu";
		/// <summary>
		/// The ten replay slots, to save the game just played into or to choose a playback from.
		/// </summary>
		private static void SlotStart(bool save)
		{
			saving = save;
			cursor = 0;
			for (int i = 0; i < 10; i++)
			{
				slots[i] = ReplayHeader.LoadFile(SlotPath(i));
				// Every slot header is read from its file each time this screen opens, so the list
				// reflects the files; the name is left-aligned in 8 columns.
				slotWords[i] = $"{i} {slots[i].Name,-8} {slots[i]}".ToShortArray();
			}
			Myu.Core.Calc = Calc_Slot;
			Myu.Core.Draw = Draw_Slot;
		}
		private static void Calc_Slot()
		{
			UI.GetState();
			if (UI.Up == 1 || UI.Down == 1)
			{
				cursor = (cursor + (UI.Up == 1 ? 9 : 1)) % 10;
				SE.Stand(SE.Pi);
			}
			if (UI.Cancel == 1)
			{
				SE.Stand(SE.Cancel);
				MenuStart();
			}
			else if (UI.Decide == 1 && saving)
			{
				SE.Stand(SE.Decide);
				// Saving writes to the slot under the cursor, over whatever it held, then returns
				// to the menu; Cancel returns without saving.
				Replay.SetHeader(ref Game.result, Game.Mode, Game.result.Name);
				Replay.SaveToFile(SlotPath(cursor));
				MenuStart();
			}
			else if (UI.Decide == 1)
			{
				// An empty or broken slot reads as Practice.
				if (slots[cursor].GameMode != Game.GameMode.Practice && Replay.LoadByFile(SlotPath(cursor)))
				{
					SE.Stand(SE.Decide);
					// Playback starts with the mode, the second Game.Start argument and the
					// starting level stored in the slot header.
					Game.Start(slots[cursor].GameMode, slots[cursor].BGMNumber, slots[cursor].InitialLevel, true);
				}
				else
					SE.Stand(SE.Cancel);
			}
			SE.PlayAll();
		}
		#endregion

		#region 描画
		private static void Draw_Back()
		{
			DG.Clear(unchecked((int)0xff000000));
			DG.DrawS(GR.Back, 0, 0);
		}
		private static void Draw_Title()
		{
			DG.Clear(unchecked((int)0xff000000));
			DG.Draw2D(GR.Title, 0, 0, 512, 288, 400, 240, -1);
			// At 60 frames a second the prompt shows for 40 of every 60 frames.
			if (cnt % 60 < 40)
				FMC.DrawC(w_press, 400, 470);
		}
		private static void Draw_Menu()
		{
			Draw_Back();
			// The selected entry is passed -1, and the others are passed DG.ARGB(100), which is
			// white at alpha 100.
			for (int i = 0; i < menuWords.Length; i++)
				FMC.DrawC(menuWords[i], 400, 170 + i * 44, i == menu ? -1 : DG.ARGB((byte)100));
		}
		private static void Draw_Level()
		{
			Draw_Back();
			FMC.DrawC(menuWords[(int)mode], 400, 220);
			FMC.DrawC(w_level, 400, 290);
			FMC.DrawS(level, 2, 382, 330);
		}
		private static void Draw_Result()
		{
			Draw_Back();
			FMC.DrawS(detailWord, 80, 10);
			FMC.DrawS(w_labels, 98, 106, DG.ARGB((byte)120));
			FMC.DrawS(w_name, 80, 336);
			FMC.DrawS(name.Take(nameLength).ToArray(), 200, 336);
			for (int i = 0; i <= FMC.WordMatrix.Length; i++)
			{
				// Cells run 16 to a row, 30 pixels apart across and 36 down, so cell 17 sits at
				// (180, 416).
				int x = 150 + i % 16 * 30, y = 380 + i / 16 * 36;
				// The highlight is filled before the cell is drawn so it lies underneath. The End
				// cell gets a box 62 pixels wide instead of 26.
				if (i == cursor)
					DG.DrawS(DG.ARGB(120, 0x3060ff), x - 4, y, i < FMC.WordMatrix.Length ? 26 : 62, 34);
				if (i < FMC.WordMatrix.Length)
					FMC.WordMatrix[i].DrawS(x, y);
				else
					FMC.DrawS(w_end, x, y);
			}
		}
		private static void Draw_Ranking()
		{
			Draw_Back();
			FMC.DrawC(menuWords[(int)mode], 400, 36);
			for (int i = 0; i < 10; i++)
				FMC.DrawS(rankWords[i], 120, 64 + i * 31, i == cursor ? -1 : DG.ARGB((byte)120));
			FMC.DrawS(detailWord, 120, 380);
			FMC.DrawS(w_labels, 138, 416, DG.ARGB((byte)120));
		}
		private static void Draw_Slot()
		{
			Draw_Back();
			FMC.DrawC(saving ? w_save : w_replay, 400, 40);
			for (int i = 0; i < 10; i++)
				FMC.DrawS(slotWords[i], 20, 90 + i * 48, i == cursor ? -1 : DG.ARGB((byte)120));
		}
		#endregion
	}
}
