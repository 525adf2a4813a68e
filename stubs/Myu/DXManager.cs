// Stand-in for the maker's DirectX wrappers (namespace Myu.DXManager), which are not here: DG draws
// with GDI+ on Core's frame, the sound classes are silent (there is no sound device) but keep their
// state, and DI reads the window's keyboard and the pad through the SharpDX.DirectInput stand-in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using SharpDX.DirectInput;

namespace Myu.DXManager
{
	public class DGImage : IDisposable
	{
		internal readonly Bitmap Bitmap;
		readonly Dictionary<Rectangle, Bitmap> parts = new Dictionary<Rectangle, Bitmap>();

		public DGImage( Stream stream )
		{
			using ( var image = Image.FromStream( stream ) )
				Bitmap = new Bitmap( image );
		}
		/// <summary>
		/// A region on its own: GDI+ recolours the whole source of a draw, so a coloured draw takes
		/// only its region.
		/// </summary>
		internal Bitmap Part( Rectangle region )
		{
			Bitmap part;
			if ( !parts.TryGetValue( region, out part ) )
				parts[region] = part = Bitmap.Clone( region, Bitmap.PixelFormat );
			return part;
		}
		public void Dispose()
		{
			Bitmap.Dispose();
			foreach ( var part in parts.Values )
				part.Dispose();
		}
	}

	public static class DG
	{
		internal static Graphics Graphics;

		public static void Clear( int color ) => Graphics.Clear( Color.FromArgb( color ) );
		public static int ARGB( byte a ) => ARGB( a, 0xffffff );
		public static int ARGB( byte a, int rgb ) => a << 24 | rgb & 0xffffff;

		public static void DrawS( DGImage image, int x, int y ) =>
			DrawS( image, 0, 0, image.Bitmap.Width, image.Bitmap.Height, x, y );
		public static void DrawS( DGImage image, int sx, int sy, int sw, int sh, int x, int y, int color = -1 ) =>
			Draw( image, sx, sy, sw, sh, x, y, sw, sh, 0, color );
		public static void DrawS( int color, int x, int y, int w, int h )
		{
			using ( var brush = new SolidBrush( Color.FromArgb( color ) ) )
				Graphics.FillRectangle( brush, x, y, w, h );
		}

		// Draw2D centres the region on (x, y).
		public static void Draw2D( DGImage image, int sx, int sy, int sw, int sh, float x, float y, int color ) =>
			Draw2D( image, sx, sy, sw, sh, x, y, 1f, 0f, color );
		public static void Draw2D( DGImage image, int sx, int sy, int sw, int sh, float x, float y, float rotation, int color ) =>
			Draw2D( image, sx, sy, sw, sh, x, y, 1f, rotation, color );
		public static void Draw2D( DGImage image, int sx, int sy, int sw, int sh, float x, float y, float scale, float rotation, int color ) =>
			Draw( image, sx, sy, sw, sh, x, y, sw * scale, sh * scale, rotation, color, true );
		public static void Draw2D( DGImage image, int sx, int sy, int sw, int sh, float x, float y, int w, int h, int color ) =>
			Draw( image, sx, sy, sw, sh, x, y, w, h, 0, color, true );

		/// <summary>
		/// Draws the region w x h with its top-left corner, or its centre, at (x, y), turned by
		/// rotation radians. The colour multiplies the image, channel by channel; -1 leaves it as it is.
		/// </summary>
		static void Draw( DGImage image, int sx, int sy, int sw, int sh, float x, float y, float w, float h, float rotation, int color, bool centred = false )
		{
			float cos = ( float )Math.Cos( rotation ), sin = ( float )Math.Sin( rotation );
			float left = centred ? -w / 2 : 0, top = centred ? -h / 2 : 0;
			Func<float, float, PointF> corner = ( dx, dy ) => new PointF( x + dx * cos - dy * sin, y + dx * sin + dy * cos );
			var points = new[] { corner( left, top ), corner( left + w, top ), corner( left, top + h ) };
			if ( color == -1 )
			{
				Graphics.DrawImage( image.Bitmap, points, new RectangleF( sx, sy, sw, sh ), GraphicsUnit.Pixel );
				return;
			}
			using ( var attributes = new ImageAttributes() )
			{
				var c = Color.FromArgb( color );
				attributes.SetColorMatrix( new ColorMatrix
				{
					Matrix00 = c.R / 255f, Matrix11 = c.G / 255f, Matrix22 = c.B / 255f, Matrix33 = c.A / 255f,
				} );
				Graphics.DrawImage( image.Part( new Rectangle( sx, sy, sw, sh ) ), points, new RectangleF( 0, 0, sw, sh ), GraphicsUnit.Pixel, attributes );
			}
		}
	}

	/// <summary>
	/// Master volumes, 0-100.
	/// </summary>
	public static class DS
	{
		public static int SEVol = 100, BGMVol = 100;
	}

	public class DSSound : IDisposable
	{
		public bool Standing;
		public int Volume = 100;

		public DSSound( Stream stream )
		{
		}
		public void Stand() => Standing = true;
		/// <summary>
		/// Plays the sound only when it was stood, and clears that.
		/// </summary>
		public void Play() => Standing = false;
		public void Dispose() => Standing = false;
	}

	public class DSBGM : IDisposable
	{
		public bool Playing { get; private set; }
		public int Volume { get; set; } = 100;

		public DSBGM( string bgmPath, string bgmdPath )
		{
		}
		public void LoadBGM( int number )
		{
			Playing = false;
			Volume = 100;
		}
		public void Play() => Playing = true;
		public void RePlay() => Playing = true;
		public void Stop() => Playing = false;
		public void Dispose() => Playing = false;
	}

	/// <summary>
	/// DirectInput scan codes, which Config saves as bytes.
	/// </summary>
	public enum Key
	{
		Escape = 0x01, D1 = 0x02, D2, D3, D4, D5, D6, D7, D8, D9, D0, Back = 0x0E, Tab,
		Q = 0x10, W, E, R, T, Y, U, I, O, P, Return = 0x1C, LCONTROL,
		A = 0x1E, S, D, F, G, H, J, K, L, LSHIFT = 0x2A,
		Z = 0x2C, X, C, V, B, N, M, LeftAlt = 0x38, SPACE, RightAlt = 0xB8,
		UpArrow = 0xC8, LeftArrow = 0xCB, RightArrow = 0xCD, DownArrow = 0xD0,
	}

	public static class DI
	{
		public static bool EnableEndKey = true;
		static readonly bool[] keys = new bool[256];
		static readonly DirectInput input = new DirectInput();
		static Joystick pad;
		static JoystickState padState = new JoystickState();

		public static bool Key( Key key ) => keys[( int )key];

		/// <summary>
		/// Takes a key from the window; Mono names Shift, Control and Alt without their side.
		/// </summary>
		internal static void SetKey( Keys code, bool down )
		{
			Key key;
			switch ( code )
			{
			case Keys.ShiftKey: case Keys.LShiftKey: key = DXManager.Key.LSHIFT; break;
			case Keys.ControlKey: case Keys.LControlKey: key = DXManager.Key.LCONTROL; break;
			case Keys.Menu: case Keys.LMenu: key = DXManager.Key.LeftAlt; break;
			case Keys.RMenu: key = DXManager.Key.RightAlt; break;
			case Keys.Return: key = DXManager.Key.Return; break;
			case Keys.Space: key = DXManager.Key.SPACE; break;
			case Keys.Up: key = DXManager.Key.UpArrow; break;
			case Keys.Left: key = DXManager.Key.LeftArrow; break;
			case Keys.Right: key = DXManager.Key.RightArrow; break;
			case Keys.Down: key = DXManager.Key.DownArrow; break;
			default:
				if ( !Enum.TryParse( code.ToString(), out key ) || !Enum.IsDefined( typeof( Key ), key ) )
					return;
				break;
			}
			keys[( int )key] = down;
		}

		public static bool PadExist => pad != null;
		/// <summary>
		/// The raw axes less 32767, so the stick at rest reads 0.
		/// </summary>
		public static int PadX => padState.X - 32767;
		public static int PadY => padState.Y - 32767;
		public static bool PadButton( int number ) => padState.Buttons[number];

		public static bool PadReload()
		{
			if ( pad != null )
				return true;
			foreach ( var device in input.GetDevices( DeviceType.Gamepad, DeviceEnumerationFlags.AttachedOnly ) )
			{
				pad = new Joystick( input, device.InstanceGuid );
				pad.Acquire();
				GetState();
			}
			return pad != null;
		}

		/// <summary>
		/// Reads the pad; a failed read, as after unplugging, leaves no pad until PadReload finds it.
		/// </summary>
		internal static void GetState()
		{
			if ( pad == null )
				return;
			try
			{
				padState = pad.GetCurrentState();
			}
			catch ( SharpDXException )
			{
				pad.Dispose();
				pad = null;
				padState = new JoystickState();
			}
		}
	}
}
