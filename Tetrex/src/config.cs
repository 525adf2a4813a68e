/*
 * Holds the game's settings as static fields with built-in defaults, puts those defaults back, and
 * keeps the settings in a fixed-order binary file. Load reads the file through FMC.LoadFile and
 * passes ResetAll as the second callback. Save writes the same fields in the same order, so the
 * two lambdas must change together.
 */
using Key = Myu.DXManager.Key;

namespace Tetrex
{
	public static class Config
	{
		/// <summary>
		/// These initial values are repeated in ResetPadConfig, and the ones below are repeated in
		/// ResetKeyConfig and ResetAll, so a changed default must be changed in both places.
		/// </summary>
		public static byte
			P_Decide = 0, P_Cancel = 1,
			P_Pause = 4, P_Drop = 3, P_Hold = 2;
		public static int Stick_Free = 10;
		public static Key
			K_Decide = Key.Z, K_Cancel = Key.X, K_Pause = Key.SPACE,
			K_Drop = Key.LSHIFT, K_Hold = Key.LCONTROL;
		public static bool KeyEnabled = true, DXSyncro = true, Windowed = true;
		public static byte BGMVolume = 80, SEVolume = 80;
		public static bool DecideRight = true;
		public static byte KeyPressTime = 15;
		public static void ResetAll()
		{
			ResetPadConfig();
			ResetKeyConfig();
			Stick_Free = 10;
			KeyEnabled = DXSyncro = Windowed = true;
			SEVolume = BGMVolume = 80;
			DecideRight = true;
			KeyPressTime = 15;
		}
		public static void ResetPadConfig()
		{
			P_Decide = 0; P_Cancel = 1;
			P_Hold = 2; P_Drop = 3; P_Pause = 4;
		}
		public static void ResetKeyConfig()
		{
			K_Decide = Key.Z; K_Cancel = Key.X; K_Pause = Key.SPACE;
			K_Drop = Key.LSHIFT; K_Hold = Key.LCONTROL;
		}
		public static void Load()
		{
			// The record is 21 bytes: five pad bytes, five key bytes, a 4-byte Stick_Free, four
			// bools and three bytes. The pad order Decide, Cancel, Pause, Drop, Hold is not the
			// ResetPadConfig order, but it matches Save.
			FMC.LoadFile(
				"./data/config.myu",
				rStr =>
				{
					P_Decide = rStr.ReadByte();
					P_Cancel = rStr.ReadByte();
					P_Pause = rStr.ReadByte();
					P_Drop = rStr.ReadByte();
					P_Hold = rStr.ReadByte();
					// Each key is stored in one byte, so only Key values from 0 to 255 survive a
					// save and load.
					K_Decide = (Key)rStr.ReadByte();
					K_Cancel = (Key)rStr.ReadByte();
					K_Pause = (Key)rStr.ReadByte();
					K_Drop = (Key)rStr.ReadByte();
					K_Hold = (Key)rStr.ReadByte();

					Stick_Free = rStr.ReadInt32();

					KeyEnabled = rStr.ReadBoolean();
					DXSyncro = rStr.ReadBoolean();
					Windowed = rStr.ReadBoolean();
					DecideRight = rStr.ReadBoolean();
					BGMVolume = rStr.ReadByte();
					SEVolume = rStr.ReadByte();
					KeyPressTime = rStr.ReadByte();
				},
				ResetAll);
		}
		public static void Save()
		{
			FMC.SaveFile(
				"./data/config.myu",
				wStr =>
				{
					wStr.Write(P_Decide);
					wStr.Write(P_Cancel);
					wStr.Write(P_Pause);
					wStr.Write(P_Drop);
					wStr.Write(P_Hold);
					wStr.Write((byte)K_Decide);
					wStr.Write((byte)K_Cancel);
					wStr.Write((byte)K_Pause);
					wStr.Write((byte)K_Drop);
					wStr.Write((byte)K_Hold);

					wStr.Write(Stick_Free);

					wStr.Write(KeyEnabled);
					wStr.Write(DXSyncro);
					wStr.Write(Windowed);
					wStr.Write(DecideRight);
					wStr.Write(BGMVolume);
					wStr.Write(SEVolume);
					wStr.Write(KeyPressTime);
				});
		}
	}
}
