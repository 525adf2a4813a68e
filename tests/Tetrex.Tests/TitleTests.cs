/*
 * Checks the title side of the game: the top-ten ranking and name entry after a game over, the
 * ranking viewer, and replays that are saved, played back or refused. Tests seed SaveData directly
 * and play a game through the harness. They then read ranking, result and replay state, reloading
 * saved data from disk where persistence matters.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static Tetrex.Tests.Harness;

namespace Tetrex.Tests
{
	public class TitleTests
	{
		/// <summary>
		/// Seeds ranking row 1, the row these Standard games use. The first highRanks entries get
		/// descending scores, so (3, 9999999) gives 9999999, 9999998, 9999997 and then zeros, and
		/// the names run r0 to r9.
		/// </summary>
		static void SetStandardTop10(int highRanks, int highScore)
		{
			for (int i = 0; i < 10; i++)
			{
				SaveData.Top10[1, i].Score = i < highRanks ? highScore - i : 0;
				SaveData.Top10[1, i].Name = "r" + i;
			}
		}

		[Fact]
		public void HigherScoreTakesTheNameAndItsRankAfterARestart()
		{
			Boot();
			SetStandardTop10(3, 9999999);
			StartGame(Game.GameMode.Standard);
			PlayToEnd();
			Assert.Equal("Calc_Result", Running);
			// These keys enter a name on the result screen, which is later expected as AB, and
			// Space moves on to Calc_Slot.
			Press(Keys.Z, Keys.Right, Keys.Z, Keys.Right, Keys.Z, Keys.X, Keys.Space);
			Assert.Equal("Calc_Slot", Running);
			var score = Game.result.Score;
			// Saving, wiping and reloading checks the ranking as written to disk, not only as held
			// in memory.
			SaveData.Save();
			SaveData.Initialize();
			SaveData.Load();
			Assert.Equal("AB", SaveData.Top10[1, 3].Name);
			Assert.Equal(score, SaveData.Top10[1, 3].Score);
			// The new entry sits at index 3, after the three seeded high scores and ahead of the
			// zero scores, and r9 falls off the end.
			Assert.Equal(new[] { "r0", "r1", "r2", "AB", "r3", "r4", "r5", "r6", "r7", "r8" },
				Enumerable.Range(0, 10).Select(i => SaveData.Top10[1, i].Name));
		}

		[Fact]
		public void LowerScoreLeavesTheRankingAndAnEmptyNameStays()
		{
			Boot();
			// All ten ranks hold high scores, so the played game cannot enter the ranking; X skips
			// name entry and the name stays as dashes.
			SetStandardTop10(10, 9999999);
			var before = Enumerable.Range(0, 10).Select(i => SaveData.Top10[1, i].Name).ToArray();
			StartGame(Game.GameMode.Standard);
			PlayToEnd();
			Press(Keys.X, Keys.Space);
			Assert.Equal("Calc_Slot", Running);
			Assert.Equal("--------", Game.result.Name);
			Assert.Equal(before, Enumerable.Range(0, 10).Select(i => SaveData.Top10[1, i].Name));
		}

		[Fact]
		public void RankingShowsOneModeAndTheSelectedEntrysDetail()
		{
			Boot();
			SaveData.Top10[2, 1].Lines = 1234;
			Choose(4);
			// Left switches the viewer to Endless, ranking row 2, and Down selects entry 1, whose
			// detail words must match the seeded entry.
			Press(Keys.Left, Keys.Down);
			Assert.Equal(Game.GameMode.Endless, Field<Game.GameMode>(typeof(Title), "mode"));
			Assert.Equal(SaveData.Top10[2, 1].Detail.ToShortArray(), Field<short[]>(typeof(Title), "detailWord"));
			Press(Keys.X);
			Assert.Equal("Calc_Menu", Running);
		}

		[Fact]
		public void SavedReplayPlaysBackToTheSameScore()
		{
			Boot();
			StartGame(Game.GameMode.Standard);
			PlayToEnd();
			var result = Game.result;
			// From the result screen this sequence saves the game to replay1.myu and returns to
			// the menu, and the header must hold the same mode and score.
			Press(Keys.Space, Keys.Down, Keys.Return);
			Assert.Equal("Calc_Menu", Running);
			var header = ReplayHeader.LoadFile("./data/replay1.myu");
			Assert.Equal(Game.GameMode.Standard, header.GameMode);
			Assert.Equal(result.Score, header.Score);

			Press(Keys.X);
			Choose(5);
			Press(Keys.Down, Keys.Return);
			Assert.Equal("Calc_Replay", Running);
			// Playback may run up to 20000 frames, and its score, lines and frame count must equal
			// those of the live game.
			Until("Calc_Slot", 20000);
			Assert.Equal(result.Score, Game.result.Score);
			Assert.Equal(result.Lines, Game.result.Lines);
			Assert.Equal(result.TimeFrame, Game.result.TimeFrame);
		}

		[Fact]
		public void AnInputOnTheFirstFramePlaysBackOnIt()
		{
			Boot();
			Replay.RecordStart();
			// An input recorded at time 1, the first frame, must come back from Read right after
			// ReplayStart.
			Game.time = 1;
			Replay.Right = true;
			Replay.Write();
			Replay.ReplayStart();
			Replay.Read();
			Assert.True(Replay.Right);
		}

		[Fact]
		public void EmptyAndCutShortSlotsAreRefused()
		{
			Boot();
			Replay.RecordStart();
			var result = new Result();
			result.Reset();
			// An empty recording is saved with a header and then cut one byte short; choosing
			// slots must not start playback, so the screen stays on Calc_Slot.
			Replay.SetHeader(ref result, Game.GameMode.Endless, "cut");
			Replay.SaveToFile("./data/replay1.myu");
			var bytes = File.ReadAllBytes("./data/replay1.myu");
			File.WriteAllBytes("./data/replay1.myu", bytes.Take(bytes.Length - 1).ToArray());
			Choose(5);
			Press(Keys.Return, Keys.Down, Keys.Return);
			Assert.Equal("Calc_Slot", Running);
		}
	}
}
