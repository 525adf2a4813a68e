/*
 * Holds one finished game's score, time, counters and date, and turns them into a binary record
 * and display strings. SaveFile and LoadFile share one field order, so they must change together.
 * The time is kept as hours, minutes, seconds and hundredths, but it can also be set from a frame
 * count through TimeFrame.
 */
using System;
using System.IO;

namespace Tetrex
{
	internal struct Result
	{
		private static readonly string[] stageName = new string[] { "-", "Not Hold", "Luminous", "Remember", "Half Field", "Line Shift", "Just Now", "Moment", "Clear" };
		private int _score;
		public int Score
		{
			get => _score;
			// Capped at 9999999, which fits the seven-character score width used in ToString and
			// Detail.
			set => _score = Math.Min(9999999, value);
		}
		public int Lines, InitialLevel, Level;
		public byte
			Hours, Minutes, Seconds, MilliSecs;
		public int
			HoldCount, CrossCount, ChainCount,
			AllClearCount, MaxChain, MaxVanish;
		public int TimeFrame
		{
			// One hour is 216000 frames, which is 60 per second. MilliSecs holds hundredths, so 59
			// leftover frames set it to 98, which reads back as 58: a round trip can lose one
			// frame.
			get => Hours * 216000 + Minutes * 216000 / 60 + Seconds * 216000 / 3600 + MilliSecs * 3 / 5;
			set
			{
				Hours = (byte)(value / 216000);
				Minutes = (byte)(value / 3600 % 60);
				Seconds = (byte)(value / 60 % 60);
				MilliSecs = (byte)(value % 60 * 5 / 3);
			}
		}
		public byte Year, Month, Day;
		public DateTime Date
		{
			// Year keeps two digits and is read back as 20xx. A Month or Day of 0, as in a default
			// struct, makes the DateTime constructor throw ArgumentOutOfRangeException.
			get => new DateTime(2000 + Year, Month, Day);
			set
			{
				Year = (byte)(value.Year % 100);
				Month = (byte)value.Month;
				Day = (byte)value.Day;
			}
		}
		public byte BGMNumber;
		public string Name;

		public void Reset()
		{
			Score = Lines = InitialLevel = Level = 0;
			Hours = Minutes = Seconds = MilliSecs = 0;
			HoldCount = CrossCount = ChainCount = AllClearCount = MaxChain = MaxVanish = 0;
			BGMNumber = 1;
			Date = DateTime.Now;
			Name = "--------";
		}

		public void SaveFile(BinaryWriter writer)
		{
			writer.Write(Score);
			writer.Write(Lines);
			// Level is written before InitialLevel, which is not the declaration order, and
			// LoadFile reads them in this same order.
			writer.Write(Level);
			writer.Write(InitialLevel);
			writer.Write(Hours);
			writer.Write(Minutes);
			writer.Write(Seconds);
			writer.Write(MilliSecs);
			writer.Write(HoldCount);
			writer.Write(CrossCount);
			writer.Write(ChainCount);
			writer.Write(AllClearCount);
			writer.Write(MaxChain);
			writer.Write(MaxVanish);
			writer.Write(Year);
			writer.Write(Month);
			writer.Write(Day);
			writer.Write(BGMNumber);
			writer.Write(Name);
		}

		public void LoadFile(BinaryReader reader)
		{
			Score = reader.ReadInt32();
			Lines = reader.ReadInt32();
			Level = reader.ReadInt32();
			InitialLevel = reader.ReadInt32();
			Hours = reader.ReadByte();
			Minutes = reader.ReadByte();
			Seconds = reader.ReadByte();
			MilliSecs = reader.ReadByte();
			HoldCount = reader.ReadInt32();
			CrossCount = reader.ReadInt32();
			ChainCount = reader.ReadInt32();
			AllClearCount = reader.ReadInt32();
			MaxChain = reader.ReadInt32();
			MaxVanish = reader.ReadInt32();
			Year = reader.ReadByte();
			Month = reader.ReadByte();
			Day = reader.ReadByte();
			BGMNumber = reader.ReadByte();
			Name = reader.ReadString();
		}

		public string ToString(int gameMode)
		{
			// Mode 0 shows a stage name chosen by Level / 10, so Level 70 gives stageName[7],
			// "Moment". Other modes show Lv. with the level, or Clear at 100.
			return
				(gameMode == 0) ?
					$"{Score,7}  {stageName[Level / 10]} " :
					(Level != 100) ?
						$"{Score,7}  Lv.{Level:D2} " :
						$"{Score,7}  Clear ";
		}

		public string Detail
		{
			get
			{
				return
					$"{Lines,4}     {HoldCount,4}     " +
					((Hours > 0) ? $"{Hours,2}:{Minutes:D2}:{Seconds:D2}" : $"{Minutes,2}:{Seconds:D2}\"{MilliSecs:D2}") +
					$"\n\n\n{CrossCount,4}     {AllClearCount,4}     {Year:D2}/{Month:D2}/{Day:D2}\n\n\n{ChainCount,4}     {MaxVanish,4}";
			}
		}
	}
}
