/*
 * Drives the game from boot through the menu, play, pause, game over and exit, and checks the
 * state each step leaves behind. Each test boots a fresh copy in its own folder, advances frames
 * by hand and sends keys as one-frame presses. It then reads static game, save, input and config
 * state, some of it through reflection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Myu;
using Myu.DXManager;
using Xunit;
using static Tetrex.Tests.Harness;

namespace Tetrex.Tests
{
	public class GameTests
	{
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		public void EachModeStartsFromTheMenuAndPlays(int item)
		{
			// The theory data 0 to 3 are cast straight to Game.GameMode, and StartGame chooses the
			// menu item by the mode's number, so each value must name a mode listed at that menu
			// index.
			var mode = (Game.GameMode)item;
			Boot();
			StartGame(mode);
			Assert.Equal(mode, Game.Mode);
			Frames(20);
			// Shift is the hard drop key, so after a move and a turn the piece lands at once and
			// adds to the score while the game loop, Calc, is still running.
			Press(Keys.Left, Keys.Z, Keys.ShiftKey);
			Assert.Equal("Calc", Running);
			Assert.True(Game.result.Score > 0);
		}

		/// <summary>
		/// Fills the lowest down-right diagonal, 11 cells from column 1 row 15 to column 11 row 20.
		/// </summary>
		static void FillDiagonal()
		{
			var field = Field<Array>(typeof(Game), "field");
			for (int x = 1; x <= 11; x++)
			{
				// Rows step down every other column: x=1 gives y=30, odd, row 15; x=2 gives y=31,
				// even, (31+1)/2=16; x=3 gives 32/2=16; x=11 gives 40/2=20.
				int y = 29 + x, row = ((x & 1) == 0 ? y + 1 : y) / 2;
				var block = field.GetValue(x, row);
				// Color is set on the element returned by GetValue and the element is then written
				// back, so the change reaches the array even if the block type is a struct.
				block.GetType().GetField("Color").SetValue(block, (byte)2);
				field.SetValue(block, x, row);
			}
		}

		[Fact]
		public void DiagonalLineClearsScoresAndEndsAChallengeStage()
		{
			Boot();
			StartGame(Game.GameMode.Standard);
			Frames(20);
			FillDiagonal();
			Press(Keys.ShiftKey);
			// The score is read after the hard drop but before the clear plays out, so the check
			// below isolates the 50 points that the one cleared line adds.
			var dropped = Game.result.Score;
			Frames(100);
			Assert.Equal(1, Game.result.Lines);
			Assert.Equal(dropped + 50, Game.result.Score);

			// Space pauses, and Down then Return pick the pause item that quits to the menu. X
			// then goes back to the title, which is where StartGame begins.
			Press(Keys.Space, Keys.Down, Keys.Return);
			Until("Calc_Menu", 60);
			Press(Keys.X);
			StartGame(Game.GameMode.Challange);
			Frames(20);
			Game.result.Lines = 1;
			FillDiagonal();
			Press(Keys.ShiftKey);
			Frames(100);
			Assert.Equal(20, Game.result.Level);
			Assert.Equal(15, Game.result.Lines);
		}

		[Fact]
		public void PauseResumesOrReturnsToTheMenu()
		{
			Boot();
			StartGame(Game.GameMode.Endless);
			Press(Keys.Space);
			Assert.True(Game.Pause);
			Press(Keys.Return);
			Assert.False(Game.Pause);
			Press(Keys.Space, Keys.Down, Keys.Return);
			Until("Calc_Menu", 60);
			Assert.False(BGM.Playing);
		}

		[Fact]
		public void GameOverPlaysItsEndingThenTheResult()
		{
			Boot();
			StartGame(Game.GameMode.Standard);
			PlayToEnd();
			Assert.Equal("Calc_Result", Running);
		}

		[Fact]
		public void ExitEndsTheLoopAndEscapeOnlyWhenAllowed()
		{
			Boot();
			// Menu item 6 is the exit item, and choosing it raises EndFlag.
			Choose(6);
			Assert.True(Core.EndFlag);
			// The flag is cleared before each Escape press, so each check sees only that key's
			// effect, gated by DI.EnableEndKey.
			Core.EndFlag = false;
			DI.EnableEndKey = false;
			Press(Keys.Escape);
			Assert.False(Core.EndFlag);
			DI.EnableEndKey = true;
			Press(Keys.Escape);
			Assert.True(Core.EndFlag);
		}

		[Theory]
		[InlineData(10, 0, 1)]
		[InlineData(40, 30, 2)]
		[InlineData(100, 90, 3)]
		public void StartLevelStopsBelowTheLevelReachedWithItsMusic(int arrived, int level, int bgm)
		{
			Boot();
			SaveData.ArrivedLevel = (byte)arrived;
			Choose(1);
			// Twelve Right presses push past the highest start level offered, so the level stops
			// there, for example 30 when 40 was reached, and the music number follows the chosen
			// level.
			for (int i = 0; i < 12; i++)
				Press(Keys.Right);
			Press(Keys.Return);
			Assert.Equal(level, Game.result.Level);
			Assert.Equal(bgm, BGM.Number);
		}

		[Fact]
		public void PadDropsPiecesAndIsLostWhenUnplugged()
		{
			Boot();
			var pad = PlugPad();
			StartGame(Game.GameMode.Endless);
			UI.PadReload();
			Assert.True(DI.PadExist);
			Frames(20);
			// The pad file holds two axis values followed by any pressed buttons; appending
			// Config.P_Drop holds the drop button for one frame, and the rewrite releases it.
			File.WriteAllText(pad, "32767 32767 " + Config.P_Drop);
			Frames(1);
			File.WriteAllText(pad, "32767 32767");
			Frames(1);
			Assert.True(Game.result.Score > 0);
			// Deleting the file unplugs the pad, and input notices this on the next frame.
			File.Delete(pad);
			Frames(1);
			Assert.False(DI.PadExist);
		}

		[Fact]
		public void KeyEnabledReadsTheKeyboardBesideThePad()
		{
			Boot();
			var pad = PlugPad();
			UI.PadReload();
			foreach (var key in new[] { Keys.Space, Keys.ShiftKey, Keys.ControlKey })
			{
				// Each key is read with KeyEnabled on and then off while the pad is plugged: Space
				// feeds Pause, Shift feeds Drop and Control feeds Hold, reading 1 when the
				// keyboard counts and -1 when it is ignored.
				Config.KeyEnabled = true;
				DI.SetKey(key, true);
				UI.GetState();
				Assert.Equal(1, key == Keys.Space ? UI.Pause : key == Keys.ShiftKey ? UI.Drop : UI.Hold);
				Config.KeyEnabled = false;
				UI.GetState();
				Assert.Equal(-1, key == Keys.Space ? UI.Pause : key == Keys.ShiftKey ? UI.Drop : UI.Hold);
				DI.SetKey(key, false);
			}
			File.Delete(pad);
			// KeyEnabled is static and carries over to later tests, so it is turned back on.
			Config.KeyEnabled = true;
		}
	}
}
