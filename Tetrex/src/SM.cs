/*
 * Holders for per-frame input, graphics, sound effects and music. UI.GetState reads the pad and
 * keyboard into counters through ButtonCheck each frame, or SetReplayOperation fills them from
 * Replay. GR and SE keep the images and sounds read from split data files, and BGM wraps one music
 * player whose track is switched through Number. GR.Load and SE.Load run in MP's loading tasks, so
 * their arrays stay null until then.
 */
using System.Linq;
using Myu;
using Myu.DXManager;
using Myu.FileManger;
using System.Windows.Forms;

namespace Tetrex
{
	internal static class UI
	{
		/// <summary>
		/// Each control is a ButtonCheck counter: positive values count frames held, negative
		/// values count frames released, and 0 means untouched since Initialize.
		/// </summary>
		public static int Right, Left, Up, Down, Decide, Cancel, RTurn, LTurn, Pause, Drop, Hold;

		public static void Initialize()
		{
			Right = Left = Up = Down = Decide = Cancel = Pause = Drop = Hold = RTurn = 0;
		}
		public static void GetState()
		{
			// With a pad attached, KeyEnabled true reads pad and keyboard together and false reads
			// the pad alone; with no pad only the keyboard is read.
			if ( DI.PadExist )
			{
				if ( Config.KeyEnabled ) Both();
				else Pad();
			}
			else
				Keyboard();

			// Either Alt key pauses the game whatever the input source.
			if ( DI.Key( Key.LeftAlt ) )
				Game.Pause = true;
			if ( DI.Key( Key.RightAlt ) )
				Game.Pause = true;
		}
		public static void PadReload()
		{
			DI.PadReload();
		}
		static void Both()
		{
			// A stick axis counts as pressed only past Config.Stick_Free in either direction, so
			// smaller deflections are ignored.
			ButtonCheck( ref Left, DI.PadX < -Config.Stick_Free || DI.Key( Key.LeftArrow ) );
			ButtonCheck( ref Right, DI.PadX > Config.Stick_Free || DI.Key( Key.RightArrow ) );
			ButtonCheck( ref Up, DI.PadY < -Config.Stick_Free || DI.Key( Key.UpArrow ) );
			ButtonCheck( ref Down, DI.PadY > Config.Stick_Free || DI.Key( Key.DownArrow ) );
			ButtonCheck( ref Decide, DI.PadButton( Config.P_Decide ) || DI.Key( Config.K_Decide ) || DI.Key( Key.Return ) );
			ButtonCheck( ref Cancel, DI.PadButton( Config.P_Cancel ) || DI.Key( Config.K_Cancel ) );
			// The Decide key turns one way and the Cancel counter is copied to the other turn. The
			// Return key confirms menus but never turns.
			if ( Config.DecideRight )
			{
				ButtonCheck( ref RTurn, DI.PadButton( Config.P_Decide ) || DI.Key( Config.K_Decide ) );
				LTurn = Cancel;
			}
			else
			{
				ButtonCheck( ref LTurn, DI.PadButton( Config.P_Decide ) || DI.Key( Config.K_Decide ) );
				RTurn = Cancel;
			}
			// A configured pad value of 16 means the stick pushed up instead of a button.
			ButtonCheck( ref Pause, DI.Key( Config.K_Pause ) || ( 16 == Config.P_Pause ? DI.PadY < -Config.Stick_Free : DI.PadButton( Config.P_Pause ) ) );
			ButtonCheck( ref Drop, DI.Key( Config.K_Drop ) || ( 16 == Config.P_Drop ? DI.PadY < -Config.Stick_Free : DI.PadButton( Config.P_Drop ) ) );
			ButtonCheck( ref Hold, DI.Key( Config.K_Hold ) || ( 16 == Config.P_Hold ? DI.PadY < -Config.Stick_Free : DI.PadButton( Config.P_Hold ) ) );
		}
		static void Keyboard()
		{
			ButtonCheck( ref Left, DI.Key( Key.LeftArrow ) );
			ButtonCheck( ref Right, DI.Key( Key.RightArrow ) );
			ButtonCheck( ref Up, DI.Key( Key.UpArrow ) );
			ButtonCheck( ref Down, DI.Key( Key.DownArrow ) );
			ButtonCheck( ref Decide, DI.Key( Config.K_Decide ) || DI.Key( Key.Return ) );
			ButtonCheck( ref Cancel, DI.Key( Config.K_Cancel ) );
			if ( Config.DecideRight )
			{
				ButtonCheck( ref RTurn, DI.Key( Config.K_Decide ) );
				LTurn = Cancel;
			}
			else
			{
				ButtonCheck( ref LTurn, DI.Key( Config.K_Decide ) );
				RTurn = Cancel;
			}
			ButtonCheck( ref Pause, DI.Key( Config.K_Pause ) );
			ButtonCheck( ref Drop, DI.Key( Config.K_Drop ) );
			ButtonCheck( ref Hold, DI.Key( Config.K_Hold ) );
		}
		static void Pad()
		{
			ButtonCheck( ref Left, DI.PadX < -Config.Stick_Free );
			ButtonCheck( ref Right, DI.PadX > Config.Stick_Free );
			ButtonCheck( ref Up, DI.PadY < -Config.Stick_Free );
			ButtonCheck( ref Down, DI.PadY > Config.Stick_Free );
			ButtonCheck( ref Decide, DI.PadButton( Config.P_Decide ) );
			ButtonCheck( ref Cancel, DI.PadButton( Config.P_Cancel ) );
			if ( Config.DecideRight )
			{
				// With the pad alone, the turn counters copy Decide and Cancel directly.
				RTurn = Decide;
				LTurn = Cancel;
			}
			else
			{
				LTurn = Decide;
				RTurn = Cancel;
			}
			ButtonCheck( ref Pause, 16 == Config.P_Pause ? DI.PadY < -Config.Stick_Free : DI.PadButton( Config.P_Pause ) );
			ButtonCheck( ref Drop, 16 == Config.P_Drop ? DI.PadY < -Config.Stick_Free : DI.PadButton( Config.P_Drop ) );
			ButtonCheck( ref Hold, 16 == Config.P_Hold ? DI.PadY < -Config.Stick_Free : DI.PadButton( Config.P_Hold ) );
		}
		public static void SetReplayOperation()
		{
			// Replay holds only pressed flags, so a pressed control reads 1 every frame, like a
			// first press, and held counts never grow. Up, Decide, Cancel and Pause keep their
			// previous values.
			Right = Replay.Right ? 1 : 0;
			Left = Replay.Left ? 1 : 0;
			Down = Replay.Down ? 1 : 0;
			RTurn = Replay.RTurn ? 1 : 0;
			LTurn = Replay.LTurn ? 1 : 0;
			Drop = Replay.Drop ? 1 : 0;
			Hold = Replay.Hold ? 1 : 0;
		}
		static void ButtonCheck( ref int target, bool pushed )
		{
			// Holding for three frames gives 1, 2, 3, and releasing then gives -1, -2, so 1 marks
			// the press frame and -1 the release frame.
			if ( pushed )
			{
				if ( 0 >= target )
					target = 1;
				else
					++target;
			}
			else
			{
				if ( 0 <= target )
					target = -1;
				else
					--target;
			}
		}
	}
	public static class GR
	{
		public static DGImage[] Data;
		public static DGImage Back, Word, Block, Title;

		public static void Load()
		{
			// The file's first four images get the names Back, Word, Block and Title, while Data
			// keeps them all for disposal.
			FMC.LoadSplitData( @"./data/graphics.myu", col => Data = col.Select( i => new DGImage( i.GetStream() ) ).ToArray() );
			Back = Data[0];
			Word = Data[1];
			Block = Data[2];
			Title = Data[3];
		}
		public static void Dispose()
		{
			Data.DisposeAll();
		}
	}
	public static class SE
	{
		/// <summary>
		/// Indexes into Data, following the order of sounds in the effects file.
		/// </summary>
		public const int
			Pi = 0, Ga = 1, Turn = 2, Level = 3, Line = 4, Decide = 5, Cancel = 6, Hold = 7, GameOver = 8, Fanfare = 9;

		public static DSSound[] Data;

		public static void Initialize()
		{
			DS.SEVol = Config.SEVolume;
		}
		public static void Load()
		{
			FMC.LoadSplitData( @"./data/se.myu", col => Data = col.Select( i => new DSSound( i.GetStream() ) ).ToArray() );
		}
		public static void Stand( int ID )
		{
			Data[ID].Stand();
		}
		public static void Unstand( int ID )
		{
			Data[ID].Standing = false;
		}
		public static int Volume
		{
			set
			{
				// Sets the same volume on every loaded effect.
				for ( int i = 0; i < Data.Length; i++ )
					Data[i].Volume = value;
			}
		}
		public static void PlayAll()
		{
			for ( var i = 0; i < Data.Length; ++i )
				Data[i].Play();
		}
		public static void Dispose()
		{
			Data.DisposeAll();
		}
	}
	public static class BGM
	{
		private static DSBGM data;
		private static int bgmNumber;

		public static void Initialize()
		{
			DS.BGMVol = Config.BGMVolume;
			data = new DSBGM( @"./data/bgm.myu", @"./data/bgmd.myu" );
		}
		public static int Volume
		{
			set { data.Volume = value; }
			get { return data.Volume; }
		}
		public static int Number
		{
			set
			{
				// Stops any playing track before loading the new one. The getter returns the last
				// number set, not a value read from the player.
				if ( data.Playing ) data.Stop();
				data.LoadBGM( value );
				bgmNumber = value;
			}
			get { return bgmNumber; }
		}
		public static bool Playing
		{
			get { return data.Playing; }
		}
		public static void Play()
		{
			data.Play();
		}
		public static void Replay()
		{
			data.RePlay();
		}
		public static void Stop()
		{
			data.Stop();
		}
		public static void Dispose()
		{
			// data is null if Initialize never ran, and disposal is then skipped.
			if ( data == null ) return;
			data.Dispose();
		}
	}
}
