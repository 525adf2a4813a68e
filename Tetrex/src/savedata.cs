/*
 * Keeps the highest reached level and a ranking table of ten Result entries for each of three
 * modes, with built-in defaults and a binary save file. Initialize must run before ResetAll or
 * Load, which fill Top10 in place.
 */
namespace Tetrex
{
	internal static class SaveData
	{
		public static byte ArrivedLevel;
		public static Result[,] Top10;

		public static void Initialize()
		{
			Top10 = new Result[3, 10];
		}

		public static void ResetAll()
		{
			ArrivedLevel = 10;
			for (int i = 0; i < 10; i++)
				for (int j = 0; j < 3; j++)
				{
					// Result is a struct, so calling through the array element changes the stored
					// entry itself.
					Top10[j, i].Reset();
					// Rank i scores 10000 - 1000i, from 10000 at rank 0 down to 1000 at rank 9.
					Top10[j, i].Score = 10000 - i * 1000;
					Top10[j, i].Year = 13;
					Top10[j, i].Month = 12;
					Top10[j, i].Day = 25;
					Top10[j, i].Minutes = (byte)(10 - i);
					Top10[j, i].Lines = 50 - i * 5;
					Top10[j, i].Level = 10 - i;
				}
			for (int i = 0; i < 10; i++)
			{
				Top10[0, i].Lines = 140 - i * 10;
				// Mode 0 levels step down in pairs: ranks 0–1 get 70, ranks 2–3 get 60, and ranks
				// 8–9 get 30.
				Top10[0, i].Level = (7 - i / 2) * 10;
			}
		}

		public static void Save()
		{
			FMC.SaveFile(
				"./data/savedata.myu",
				wStr =>
				{
					wStr.Write(ArrivedLevel);
					// Rank is the outer loop and mode the inner one in both Save and Load, so the
					// three modes' entries are interleaved in the file.
					for (int i = 0; i < 10; i++)
						for (int j = 0; j < 3; j++)
							Top10[j, i].SaveFile(wStr);
				});
		}

		public static void Load()
		{
			FMC.LoadFile(
				"./data/savedata.myu",
				rStr =>
				{
					ArrivedLevel = rStr.ReadByte();
					for (int i = 0; i < 10; i++)
						for (int j = 0; j < 3; j++)
							Top10[j, i].LoadFile(rStr);
				},
				ResetAll);
		}
	}
}
