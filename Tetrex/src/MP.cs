/*
 * Program entry and boot sequence. Main checks the five data files, loads Config and SaveData, and
 * hands an 800x600 window and its callbacks to Core.Run, saving both again after Run returns.
 * Load_Calc and Load_Draw share the frame counter cnt: the first 70 frames animate the logo, and
 * at frame 70 graphics, sounds and game state load in parallel. At 160 the logo resources are
 * released and Title.Start is called.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Myu;
using Myu.DXManager;
using Myu.FileManger;
using Tetrex.Properties;

namespace Tetrex
{
    internal static class MP
    {
		public const string GameTitle = "TETREX";

		static DSSound logoSound;
		static DGImage logoImage;

		const float cX = 320, cY = 240;

		[STAThread]
		static void Main()
		{
			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault( false );

			// Any missing file shows an error and ends the program before the window is created.
			if ( !FMC.CheckFileExist( @"./data/graphics.myu", @"./data/se.myu", @"./data/logo.myu", @"./data/bgm.myu", @"./data/bgmd.myu" ) )
				return;

			Config.Load();
			SaveData.Initialize();
			SaveData.Load();
			var parameter = new Myu.InitializeParameters
			{
				CursolHide		= true,
				DirectXSyncro	= Config.DXSyncro,
				Windowed		= Config.Windowed,
				GameTitle		= GameTitle,
				Width			= 800,
				Height			= 600,
				MaximamBox		= false,
				MinimamBox		= false,
				BeginingAction	= Initialize,
				FinishingAction	= Terminate,
				CalcAction		= Load_Calc,
				DrawAction		= Load_Draw,
				Icon			= Resources.icon16,
				FormActivate	= Form_Activate,
				FormDeactivate	= Form_Deactivate,
				GamepadEnabled	= true,
				MouseEnabled	= false,
			};
			Core.Run( parameter );
			SaveData.Save();
			Config.Save();
		}
		static void Initialize()
		{
			SE.Initialize();
			BGM.Initialize();
			// Item 0 of the logo file is the image and item 1 the sound, and both are used from
			// the first boot frame.
			FMC.LoadSplitData( @"./data/logo.myu", logoFile => {
				logoImage = new DGImage( logoFile[0].GetStream() );
				logoSound = new DSSound( logoFile[1].GetStream() );
			} );
		}
		static void Terminate()
		{
			GR.Dispose();
			SE.Dispose();
			BGM.Dispose();
		}
		static void Form_Activate()
		{
		}
		static void Form_Deactivate()
		{
			// Losing focus pauses the game, and regaining it does not unpause.
			Game.Pause = true;
		}

		/// <summary>
		/// cnt is the boot frame counter shared by Load_Calc, Load_Draw and the loading tasks. cnt2
		/// is the spinner angle in degrees.
		/// </summary>
		static int cnt, cnt2;

		static void Load_Calc()
		{
			if ( cnt < 70 )
			{
				if ( cnt == 1 )
				{
					logoSound.Stand();
					logoSound.Play();
				}
				++cnt;
			}
			else if ( cnt == 70 )
			{
				++cnt;

				// スレッド開始 //
				Parallel.Invoke(
				()=>
				{
					GR.Load();
					Interlocked.Increment( ref cnt );
				},
				()=>
				{
					SE.Load();
					Interlocked.Increment( ref cnt );
				},
				()=>
				{
					UI.Initialize();
					Game.Initialize();
					Replay.Initialize();
					Title.Initialize();
					Interlocked.Increment( ref cnt );
				} );
				DI.EnableEndKey = false;
			}
			else if ( 74 > cnt ) {}
			else
			{
				// From 74 the counter advances again, and after 86 more frames, at cnt 160, the
				// logo image and sound are disposed and the title starts.
				DI.EnableEndKey = true;
				++cnt;
				if ( 160 > cnt ) {}
				else
				{
					logoImage.Dispose();
					logoSound.Dispose();
					Title.Start();
				}
			}
		}
		static void Load_Draw()
		{
			DG.Clear( unchecked( ( int )0xff000000 ) );
			// Frames 0 to 9 draw one piece at x 400, shrinking from scale 2 at cnt 0 to 1.1 at cnt
			// 9 while its alpha rises by 25 per frame.
			if ( cnt < 10 )
				DG.Draw2D( logoImage, 346, 93, 22, 22, 400, 323, ( 20 - cnt ) / 10f, 0, DG.ARGB( ( byte )( cnt * 25 ) ) );
			else if ( cnt < 40 )
			{
				// c eases from 1 at cnt 10 to 1/900 at cnt 39. Every piece starts at x 400
				// (227+173 through 572-172) and slides out to its own x.
				var c = ( 40 - cnt ) * ( 40 - cnt ) / 900f;
				DG.Draw2D( logoImage, 1, 93, 22, 22, 227 + 173 * c, 323, -1 );
				DG.Draw2D( logoImage, 24, 70, 22, 22, 250 + 150 * c, 323, -1 );
				DG.Draw2D( logoImage, 47, 70, 22, 22, 273 + 127 * c, 323, -1 );
				DG.Draw2D( logoImage, 70, 70, 22, 22, 296 + 104 * c, 323, -1 );
				DG.Draw2D( logoImage, 93, 1, 22, 30, 319 + 81 * c, 327, -1 );
				DG.Draw2D( logoImage, 116, 1, 22, 30, 344 + 56 * c, 327, -1 );
				DG.Draw2D( logoImage, 139, 47, 68, 68, 388 + 12 * c, 323, 22, 22, -1 );
				DG.Draw2D( logoImage, 208, 47, 68, 68, 457 - 57 * c, 323, 22, 22, -1 );
				DG.Draw2D( logoImage, 277, 47, 68, 68, 526 - 126 * c, 323, 22, 22, -1 );
				DG.Draw2D( logoImage, 346, 93, 22, 22, 572 - 172 * c, 323, -1 );
			}
			else if ( cnt < 70 )
			{
				// c eases from 1 toward 0 again, moving pieces up or down away from row 323. w
				// widens the large pieces from 22/68 of full width, their size in the previous
				// phase, to nearly 1.
				var c = ( 70 - cnt ) * ( 70 - cnt ) / 900f;
				var w = ( float )( ( 68 - 46 * ( 70 - cnt ) * ( 70 - cnt ) / 900.0 ) / 68.0 );
				DG.Draw2D( logoImage, 1, 1, 22, 22, 227, 254 + 69 * c, -1 );
				DG.Draw2D( logoImage, 1, 24, 22, 22, 227, 277 + 46 * c, -1 );
				DG.Draw2D( logoImage, 1, 47, 22, 22, 227, 300 + 23 * c, -1 );
				DG.Draw2D( logoImage, 1, 70, 22, 22, 227, 323, -1 );
				DG.Draw2D( logoImage, 1, 93, 22, 22, 227, 346 - 23 * c, -1 );
				DG.Draw2D( logoImage, 24, 70, 22, 22, 250, 323, -1 );
				DG.Draw2D( logoImage, 47, 1, 22, 22, 273, 254 + 69 * c, -1 );
				DG.Draw2D( logoImage, 47, 24, 22, 22, 273, 277 + 46 * c, -1 );
				DG.Draw2D( logoImage, 47, 47, 22, 22, 273, 300 + 23 * c, -1 );
				DG.Draw2D( logoImage, 47, 70, 22, 22, 273, 323, -1 );
				DG.Draw2D( logoImage, 70, 70, 22, 22, 296, 323, -1 );
				DG.Draw2D( logoImage, 93, 1, 22, 30, 319, 258 + 69 * c, -1 );
				DG.Draw2D( logoImage, 116, 1, 22, 30, 342, 258 + 69 * c, -1 );
				DG.Draw2D( logoImage, 139, 47, 68, 68, 388, 323, w, 0, -1 );
				DG.Draw2D( logoImage, 208, 47, 68, 68, 457, 323, w, 0, -1 );
				DG.Draw2D( logoImage, 277, 47, 68, 68, 526, 323, w, 0, -1 );
				DG.Draw2D( logoImage, 346, 93, 22, 22, 572, 346 - 23 * c, -1 );
			}
			else if ( cnt < 85 )
				DG.Draw2D( logoImage, 0, 0, 368, 116, 399, 300, -1 );
			else if ( cnt < 136 )
			{
				// A black overlay's alpha rises 5 per frame, from 0 at cnt 85 to 250 at 135,
				// fading out the finished logo. From 136 only the black clear remains.
				DG.Draw2D( logoImage, 0, 0, 368, 116, 399, 300, -1 );
				DG.DrawS( DG.ARGB( ( byte )( cnt * 5 - 425 ), 0 ), 0, 0, 800, 600 );
			}
			if ( 70 <= cnt && cnt <= 74 )
			{
				// During loading, an icon chosen by cnt-70 in 40-pixel steps turns 2 degrees per
				// frame. A caption's alpha follows the cosine of 8 times the angle, between 0 and
				// 224.
				cnt2 = ( cnt2 + 1 ) % 360;
				DG.Draw2D( logoImage, 121 + ( cnt - 70 ) * 40, 116, 38, 38, 660, 571 - 7, ( float )( cnt2 * 0.017453292519943295 * 2 ), -1 );
				DG.DrawS( logoImage, 0, 115, 120, 24, 660, 552, DG.ARGB( ( byte )( ( int )( Math.Cos( cnt2 * 0.017453292519943295 * 8 ) * 112 ) + 112 ) ) );
			}
		}
	}
}
