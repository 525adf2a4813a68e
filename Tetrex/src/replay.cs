/*
 * Records player inputs into a byte buffer and plays them back, along with a header that describes
 * the finished game. While Recording, callers set the seven input properties and call Write. Write
 * stores a run of gap bytes (0–127) and then one input byte with its top bit set. ReplayStart
 * rewinds the buffer and restores the saved RndB, and then Read turns the stream back into the
 * flags. SaveToFile and LoadByFile store the header, the seed and the used bytes, while
 * ReplayHeader.LoadFile reads and checks only the header.
 */
namespace Tetrex
{
	internal static class Replay
	{
		public static bool Recording = false, Playing = false;
		/// <summary>
		/// Index 0 (Right) maps to bit 64 of an input byte, and index 6 (Drop) maps to bit 1.
		/// </summary>
		private static bool[] operate;
		/// <summary>
		/// Every setter ignores the value unless Recording, so during playback only Read changes
		/// the flags. The getters work in either mode.
		/// </summary>
		public static bool Right
		{
			get => operate[0];
			set
			{
				if (!Recording) return;
				operate[0] = value;
			}
		}
		public static bool Left
		{
			get => operate[1];
			set
			{
				if (!Recording) return;
				operate[1] = value;
			}
		}
		public static bool Down
		{
			get => operate[2];
			set
			{
				if (!Recording) return;
				operate[2] = value;
			}
		}
		public static bool RTurn
		{
			get => operate[3];
			set
			{
				if (!Recording) return;
				operate[3] = value;
			}
		}
		public static bool LTurn
		{
			get => operate[4];
			set
			{
				if (!Recording) return;
				operate[4] = value;
			}
		}
		public static bool Hold
		{
			get => operate[5];
			set
			{
				if (!Recording) return;
				operate[5] = value;
			}
		}
		public static bool Drop
		{
			get => operate[6];
			set
			{
				if (!Recording) return;
				operate[6] = value;
			}
		}
		/// <summary>
		/// While recording, this is the Game.time of the last written input. During playback, it is
		/// the frame on which the next byte is read.
		/// </summary>
		private static int lastTime = 0;
		/// <summary>
		/// After recording, this equals the number of bytes used, and SaveToFile writes it as the
		/// length.
		/// </summary>
		public static int index = 0;
		private static int rndBase = 0;
		private static byte[] data;
		private static int dataLength;
		private static readonly byte[] pows = new byte[7]
		{
			64,32,16,8,4,2,1
		};
		private static ReplayHeader header;

		/// <summary>
		/// Must run before the other members, because the properties, RecordStart, Write and Read
		/// all use operate and data.
		/// </summary>
		public static void Initialize()
		{
			operate = new bool[7];
			data = new byte[0x1FFFF];
			dataLength = 0x1FFFF;
		}

		public static void RecordStart()
		{
			Recording = true;
			Playing = false;
			dataLength = 0x1FFFF;
			for (int i = 0; i < 7; i++)
				operate[i] = false;
			// With the buffer zeroed, reads past the recorded bytes return 0, the same value
			// DataRead gives past dataLength.
			for (int i = 0; i < 0x1FFFF; i++)
				data[i] = 0;
			index = 0;
			lastTime = 0;
			// Keeps the current FMC.RndB so that ReplayStart can restore it and SaveToFile can
			// store it.
			rndBase = FMC.RndB;
		}

		public static void ReplayStart()
		{
			Recording = false;
			Playing = true;
			for (int i = 0; i < 7; i++)
				operate[i] = false;
			// Playback treats data[0] as the first frame gap, so reading starts at index 1. Write
			// leaves that byte out when the first input comes on frame 1, so data[0] is then input.
			index = data[0] < 0x80 ? 1 : 0;
			lastTime = data[0] < 0x80 ? data[0] : 1;
			FMC.RndB = rndBase;
		}

		public static void Write()
		{
			if (!Recording) return;
			// The outer loop only checks whether any flag is set. The inner loop packs and clears
			// all seven, and break then ends the outer loop.
			for (int i = 0; i < 7; i++)
				if (operate[i])
				{
					int gap = Game.time - lastTime;
					// A gap of 1 (inputs on consecutive frames) writes no byte, because Read
					// assumes one frame when an input byte follows another directly. Larger gaps
					// are split into pieces of 127: a gap of 300 writes 127, 127, 46.
					if (gap >= 2)
					{
						while (gap > 127)
						{
							DataWrite(127);
							gap -= 127;
						}
						DataWrite((byte)gap);
					}
					lastTime = Game.time;
					// Starting at 1 and shifting seven times moves that 1 to bit 0x80, which marks
					// the byte as input. Right, Left and Drop give 0x80|64|32|1 = 0xE1.
					byte input = 1;
					for (int j = 0; j < 7; j++)
					{
						input <<= 1;
						if (operate[j])
						{
							input |= 1;
							operate[j] = false;
						}
					}
					DataWrite(input);
					break;
				}
		}

		public static void Read()
		{
			if (!Playing) return;
			// Read advances only when lastTime equals Game.time exactly, so it must run on every
			// frame. An input byte sets the flags and reads ahead one byte. A gap byte there moves
			// lastTime forward, while a second input byte means the next frame, so index steps
			// back to reread it then. Trace for 127, 73, input: ReplayStart sets lastTime to 127,
			// frame 127 reads 73, and frame 200 reads the input.
			if (lastTime == Game.time)
			{
				byte value = DataRead();
				if (value >= 0x80)
				{
					for (int i = 0; i < 7; i++)
						operate[i] = (value & pows[i]) != 0;
					byte next = DataRead();
					if (next < 0x80)
						lastTime += next;
					else
					{
						lastTime++;
						index--;
					}
				}
				else lastTime += value;
			}
			else
				for (int i = 0; i < 7; i++)
					operate[i] = false;
			// Runs on every playing frame, whether or not a byte was read.
			UI.SetReplayOperation();
		}

		public static void SetHeader(ref Result result, Game.GameMode gameMode, string name)
		{
			header.GameMode = gameMode;
			header.Score = result.Score;
			header.Lines = result.Lines;
			header.Level = result.Level;
			header.InitialLevel = result.InitialLevel;
			header.Hours = result.Hours;
			header.Minutes = result.Minutes;
			header.Seconds = result.Seconds;
			header.MilliSecs = result.MilliSecs;
			header.Year = result.Year;
			header.Month = result.Month;
			header.Day = result.Day;
			header.BGMNumber = result.BGMNumber;
			header.Name = name;
		}

		public static void SaveToFile(string path)
		{
			FMC.SaveFile(
				path,
				wStr =>
				{
					wStr.Write((byte)header.GameMode);
					wStr.Write(header.Score);
					wStr.Write(header.Lines);
					wStr.Write(header.Level);
					wStr.Write(header.InitialLevel);
					wStr.Write(header.Hours);
					wStr.Write(header.Minutes);
					wStr.Write(header.Seconds);
					wStr.Write(header.MilliSecs);
					wStr.Write(header.Year);
					wStr.Write(header.Month);
					wStr.Write(header.Day);
					wStr.Write(header.BGMNumber);
					wStr.Write(header.Name);
					wStr.Write(rndBase);
					// Only the first index bytes are written, after index as an Int32 length that
					// both loaders check.
					wStr.Write(index);
					wStr.Write(data, 0, index);
				});
		}

		public static bool LoadByFile(string path)
		{
			bool loaded = true;
			FMC.LoadFile(
				path,
				rStr =>
				{
					header.GameMode = (Game.GameMode)rStr.ReadByte();
					header.Score = rStr.ReadInt32();
					header.Lines = rStr.ReadInt32();
					header.Level = rStr.ReadInt32();
					header.InitialLevel = rStr.ReadInt32();
					header.Hours = rStr.ReadByte();
					header.Minutes = rStr.ReadByte();
					header.Seconds = rStr.ReadByte();
					header.MilliSecs = rStr.ReadByte();
					header.Year = rStr.ReadByte();
					header.Month = rStr.ReadByte();
					header.Day = rStr.ReadByte();
					header.BGMNumber = rStr.ReadByte();
					header.Name = rStr.ReadString();
					rndBase = rStr.ReadInt32();
					int length = rStr.ReadInt32();
					// Lengths that don't fit the buffer are rejected. dataLength then stops
					// DataRead at the recorded end.
					if (length < 0 || length > data.Length)
						throw new System.IO.InvalidDataException();
					dataLength = length;
					rStr.BaseStream.Read(data, 0, dataLength);
				},
				() => { loaded = false; });
			return loaded;
		}

		private static void DataWrite(byte value)
		{
			// Bytes past dataLength (0x1FFFF while recording) are dropped without notice.
			if (index >= dataLength) return;
			data[index++] = value;
		}

		private static byte DataRead()
		{
			if (index < dataLength)
				return data[index++];
			// Past the end, 0 counts as a zero-length gap, so Read adds nothing and decodes no
			// further input.
			return 0;
		}
	}
	internal struct ReplayHeader
	{
		public int Score, Lines, InitialLevel, Level;
		public byte Hours, Minutes, Seconds, MilliSecs;
		public byte Year, Month, Day;
		public byte BGMNumber;
		public string Name;
		public Game.GameMode GameMode;

		public override string ToString()
		{
			// Practice headers, and headers that failed the checks in LoadFile, print as a dashed
			// placeholder.
			if (GameMode == Game.GameMode.Practice)
				return "--------  -  --:--:-- --/--/--";
			else
			{
				// Under an hour, the time shows as minutes, seconds and hundredths: 3 m 5 s 7 cs
				// gives ' 3:05"07'. From one hour up, it shows as H:MM:SS.
				string timeStr =
					(Hours > 0) ?
						$"{Hours,2}:{Minutes:D2}:{Seconds:D2}" :
						$"{Minutes,2}:{Seconds:D2}\"{MilliSecs:D2}";
				return 
					$"{Score,7}   {(GameMode == Game.GameMode.Challange ? "C" : GameMode == Game.GameMode.Standard ? "S" : "E")}  {timeStr} {Year:D2}/{Month:D2}/{Day:D2}";
			}
		}

		public static ReplayHeader LoadFile(string path)
		{
			var header = new ReplayHeader();
			FMC.LoadFile(
				path,
				rStr =>
				{
					header.GameMode = (Game.GameMode)rStr.ReadByte();
					header.Score = rStr.ReadInt32();
					header.Lines = rStr.ReadInt32();
					header.Level = rStr.ReadInt32();
					header.InitialLevel = rStr.ReadInt32();
					header.Hours = rStr.ReadByte();
					header.Minutes = rStr.ReadByte();
					header.Seconds = rStr.ReadByte();
					header.MilliSecs = rStr.ReadByte();
					header.Year = rStr.ReadByte();
					header.Month = rStr.ReadByte();
					header.Day = rStr.ReadByte();
					header.BGMNumber = rStr.ReadByte();
					header.Name = rStr.ReadString();
					rStr.ReadInt32(); // the seed
					// The stored data length must equal the bytes left after it, so a truncated or
					// padded file fails. That check and the range checks turn the header into a
					// Practice placeholder instead of throwing.
					if (rStr.ReadInt32() != rStr.BaseStream.Length - rStr.BaseStream.Position ||
						header.Year > 99 || header.Month > 12 || header.Day > 31 ||
						header.InitialLevel > 99 || header.Level > 100 ||
						header.Minutes > 59 || header.Seconds > 59 || header.MilliSecs > 99)
					{
						header.GameMode = Game.GameMode.Practice;
						header.Name = "--------";
					}
				},
				() =>
				{
					header.GameMode = Game.GameMode.Practice;
					header.Name = "--------";
				});
			return header;
		}
	}
}
