// Stand-in for the maker's library (namespace Myu), which drives DirectX on Windows and is not
// here: Core opens a Windows Forms window and runs the game loop at 60 frames a second.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Myu.DXManager;

namespace Myu
{
	public class InitializeParameters
	{
		public bool CursolHide, DirectXSyncro, Windowed, MaximamBox, MinimamBox, GamepadEnabled, MouseEnabled;
		public string GameTitle;
		public int Width, Height;
		public Icon Icon;
		public Action BeginingAction, FinishingAction, CalcAction, DrawAction, FormActivate, FormDeactivate;
	}

	public static class Core
	{
		public static Action Calc, Draw;
		public static bool EndFlag;
		internal static Bitmap Frame = new Bitmap( 800, 600 );

		public static void Run( InitializeParameters parameters )
		{
			var form = new Form
			{
				Text = parameters.GameTitle,
				ClientSize = new Size( parameters.Width, parameters.Height ),
				Icon = parameters.Icon,
				MaximizeBox = parameters.MaximamBox,
				MinimizeBox = parameters.MinimamBox,
				FormBorderStyle = parameters.Windowed ? FormBorderStyle.FixedSingle : FormBorderStyle.None,
				KeyPreview = true,
			};
			if ( !parameters.Windowed )
				form.Bounds = Screen.PrimaryScreen.Bounds;
			form.KeyDown += ( s, e ) => DI.SetKey( e.KeyCode, true );
			form.KeyUp += ( s, e ) => DI.SetKey( e.KeyCode, false );
			form.Activated += ( s, e ) => parameters.FormActivate?.Invoke();
			form.Deactivate += ( s, e ) => parameters.FormDeactivate?.Invoke();
			form.FormClosed += ( s, e ) => EndFlag = true;
			Frame = new Bitmap( parameters.Width, parameters.Height );
			form.Show();
			if ( parameters.CursolHide )
				Cursor.Hide();
			if ( parameters.GamepadEnabled )
				DI.PadReload();
			Calc = parameters.CalcAction;
			Draw = parameters.DrawAction;
			parameters.BeginingAction();

			var clock = Stopwatch.StartNew();
			var next = 0.0;
			using ( var screen = form.CreateGraphics() )
			{
				while ( !EndFlag )
				{
					Application.DoEvents();
					if ( EndFlag )
						break;
					Step();
					screen.DrawImage( Frame, form.ClientRectangle );
					// Waits for the next 60th of a second; a late frame starts the count again.
					next = Math.Max( next + 1000.0 / 60, clock.Elapsed.TotalMilliseconds );
					var wait = next - clock.Elapsed.TotalMilliseconds;
					if ( wait > 1 )
						Thread.Sleep( ( int )wait );
				}
			}
			parameters.FinishingAction();
			if ( !form.IsDisposed )
				form.Close();
		}

		/// <summary>
		/// One frame: reads the input, then calls Calc and Draw, which draws on Frame.
		/// </summary>
		internal static void Step()
		{
			DI.GetState();
			if ( DI.EnableEndKey && DI.Key( Key.Escape ) )
				EndFlag = true;
			Calc();
			using ( var graphics = Graphics.FromImage( Frame ) )
			{
				DG.Graphics = graphics;
				Draw();
			}
		}
	}
}
