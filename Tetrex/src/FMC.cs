/*
 * Shared helpers for the game: a seeded pseudo-random generator whose state lives in static
 * fields, disposal of resource arrays, binary load and save wrappers that recover through
 * callbacks or a retry dialog, and a bitmap text renderer. Strings are first turned into short
 * code arrays by ToShortArray and then drawn glyph by glyph from GR.Word, with DrawC using
 * DrawLength to center them.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Myu.FileManger;

namespace Tetrex
{
	internal static class FMC
	{
		#region Rnd

		const int RndA = 537;
		const int RndT = 301;

		public static int RndB;
		static int RndNI;
		static float RndN;

		public static void SetRndBase()
		{
			// Masking with int.MaxValue clears the sign bit, so a wrapped tick count still gives a
			// seed in 0..99999.
			RndB = ( Environment.TickCount & int.MaxValue ) % 100000;
		}
		public static float Rnd( float nRange )
		{
			// Linear congruential step modulo 100000, so RndB stays in 0..99999 once seeded. From
			// RndB 0 the next state is 537, and Rnd(1) returns (537-50000)/50000, about -0.989, so
			// results run from -nRange to just under nRange.
			RndB = ( RndB * RndT + RndA ) % 100000;
			RndN = ( RndB - 50000 ) / 50000f;
			return RndN * nRange;
		}
		public static int Rnd2( int nRange )
		{
			RndB = ( RndB * RndT + RndA ) % 100000;
			// Scales the state to 0..nRange-1 for a positive nRange. For example, RndB 537 with
			// nRange 7 gives 3759/100000 = 0. The product stays within int only while nRange is at
			// most 21475.
			RndNI = RndB * nRange / 100000;
			return RndNI;
		}

		#endregion

		#region DisposeAll

		public static void DisposeAll( this System.IDisposable[] target )
		{
			// A null array is ignored and null entries are skipped, so partly filled arrays can be
			// passed.
			if ( target == null ) return;
			for ( var i = 0; i < target.Length; i++ )
			{
				if ( target[i] != null )
					target[i].Dispose();
			}
		}
		#endregion

		#region File

		public static void LoadFile( string path, Action<BinaryReader> action, Action reset )
		{
			// A missing file, or any exception while opening or reading, calls reset instead, so
			// reset can run after action has read part of the data. The reader is closed in every
			// case.
			if ( !File.Exists( path ) )
			{
				reset.Invoke();
				return;
			}

			BinaryReader stream = null;

			try
			{
				stream = new BinaryReader( File.OpenRead( path ) );
				action.Invoke( stream );
			}
			catch
			{
				reset.Invoke();
			}
			finally { if ( stream != null ) stream.Close(); }
		}
		public static void SaveFile( string path, Action<BinaryWriter> action )
		{
			BinaryWriter stream = null;

			// A failed create or write closes the writer and asks the user. Retry recreates the
			// file from scratch and reruns action, while Cancel leaves the loop and abandons the
			// write.
			while ( true )
			{
				try
				{
					stream = new BinaryWriter( File.Create( path ) );
					action.Invoke( stream );
				}
				catch
				{
					if ( stream != null ) stream.Close();
					if ( MessageBox.Show( "ファイル\"" + path + "\"に正常に書き込むことができませんでした。\n" + "ディスクがいっぱいでないか、ファイルが読み取り専用でないか確認して下さい。", MP.GameTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning ) == DialogResult.Retry ) continue;
				}
				break;
			}
			if ( stream != null ) stream.Close();
		}
		/// <summary>
		/// Returns true when the collection opens and action completes. Any failure shows the
		/// exception, sets Myu.Core.EndFlag and returns false. The collection is disposed once
		/// action returns or throws, so its items must be used inside action.
		/// </summary>
		public static bool LoadSplitData( string path, Action<SplitItemCollection> action )
		{
			SplitItemCollection collection = null;

			try
			{
				collection = new SplitItemCollection( path );
				action.Invoke( collection );
				return true;
			}
			catch ( Exception e )
			{
				MessageBox.Show( "ファイル\"" + path + "\"が存在しないか壊れているため、ゲームを開始できません。\n" + e.ToString(), MP.GameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error );
				Myu.Core.EndFlag = true;
				return false;
			}
			finally { if ( collection != null ) collection.Dispose(); }
		}
		#endregion

		public static int Sum( int n )
		{
			// Triangular number 1+2+...+n, for example Sum(4) = 4*5/2 = 10.
			return n * ( n + 1 ) / 2;
		}

		#region Font

		public static short[] WordMatrix = new short[]
		{ 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90,
		  97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122,
		  48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 33, 63, 64, 35, 36, 37, 38, 43, 45, 47, 61, 124, 92, 59, 58, 44, 46, 95, 40, 41, 91, 93, 60, 62, 39, 34, 96, 94, 126, 123, 125, 42, 32 };

		public static short[] ToShortArray( this string target )
		{
			// Codes up to '~' keep their char value. Higher characters become 127 plus their index
			// in the fixed string, so one absent from it gives 126.
			return target == null ? null : target.Select( c => c > '~' ? ( short )( "μテトレクスコドいなるみのりー大法則崎".IndexOf( c ) + 127 ) : ( short )c ).ToArray();
		}
		public static string ToString2( this short[] target )
		{
			// Codes from 127 up are cast straight back to char, so they do not return the
			// characters ToShortArray took them from.
			return target == null ? null : new string( target.Select( s => ( char )s ).ToArray() );
		}
		public static void DrawS( this short letter, int lX, int lY, int color = -1 )
		{
			if ( letter < 33 ) return;
			// Codes 127 to 145 use fixed cells: 127 reuses the 0,0 cell, 128 to 141 are two 20x25
			// columns at x 216 and 236, and 142 to 145 are 27x27 cells drawn 2 pixels higher.
			// Codes above 145 draw nothing.
			if ( letter <= 126 )
			{
				// Printable codes sit in columns of eight 17x32 cells on an 18-pixel pitch. For
				// 65, n is 33, giving column 4 and row 1, so the source is x 72, y 32.
				var n = letter - 32;
				Myu.DXManager.DG.DrawS( GR.Word, ( n / 8 ) * 18, ( n % 8 ) * 32, 17, 32, lX, lY, color );
			}
			else if ( 127 == letter )
				Myu.DXManager.DG.DrawS( GR.Word, 0, 0, 17, 32, lX, lY, color );
			else if ( letter <= 134 )
				Myu.DXManager.DG.DrawS( GR.Word, 216, ( letter - 128 ) * 25, 20, 25, lX, lY, color );
			else if ( letter <= 141 )
				Myu.DXManager.DG.DrawS( GR.Word, 236, ( letter - 135 ) * 25, 20, 25, lX, lY, color );
			else if ( letter <= 144 )
				Myu.DXManager.DG.DrawS( GR.Word, 225, ( letter - 142 ) * 27 + 175, 27, 27, lX, lY - 2, color );
			else if ( 145 == letter )
				Myu.DXManager.DG.DrawS( GR.Word, 198, 229, 27, 27, lX, lY - 2, color );
		}
		public static void DrawS( this short[] target, int lX, int lY, int color = -1 )
		{
			var l = lX;
			var t = lY;
			foreach ( var i in target )
			{
				if ( 10 == i )
				{
					t += 32;
					l = lX;
				}
				else
				{
					i.DrawS( l, t, color );
					// The listed codes advance 12 or 8 pixels, other codes below 128 advance 18,
					// 128 to 141 advance 22 and the rest 28. Codes below 33 draw nothing but still
					// advance.
					switch ( i )
					{
					case 44:
					case 46:
					case 73:
					case 102:
					case 106:
					case 116:
						l += 12;
						break;
					case 105:
					case 108:
					case 124:
						l += 8;
						break;
					default:
						if ( i < 128 ) l += 18;
						else if ( i < 142 ) l += 22;
						else l += 28;
						break;
					}
				}
			}
		}
		public static void DrawC( this short[] target, int lX, int lY, int color = -1 )
		{
			// Each DrawWidth is half the matching DrawS advance, so DrawLength is half the line
			// width and subtracting it centers the text on lX.
			DrawS( target, lX - DrawLength( target ), lY - 14, color );
		}
		public static int DrawLength( this short[] target )
		{
			var c = 0;
			foreach ( var n in target )
				c += DrawWidth( n );
			return c;
		}
		public static int DrawWidth( this short target )
		{
			switch ( target )
			{
			case 44:
			case 46:
			case 73:
			case 102:
			case 106:
			case 116:
				return 6;

			case 105:
			case 108:
			case 124:
				return 4;

			default:
				if ( target < 128 ) return 9;
				else if ( target < 142 ) return 11;
				else return 14;
			}
		}
		public static void DrawS( this int target, int figure, int lX, int lY, int color = -1 )
		{
			// The lowest digit goes in the rightmost of figure 18-pixel slots and higher digits
			// move left, past lX if there are more digits than figure. Zero draws a single 0. For
			// example, 305 with figure 5 and lX 0 puts 3, 0 and 5 at 36, 54 and 72.
			var l = lX + ( figure - 1 ) * 18;
			var n = target;
			do
			{
				( ( short )( n % 10 + 48 ) ).DrawS( l, lY, color );
				l -= 18;
				n /= 10;
			} while ( 0 != n );
		}
		public static void DrawS0( this int target, int figure, int lX, int lY, int color = -1 )
		{
			var l = lX + ( figure - 1 ) * 18;
			var n = target;
			// Exactly figure digits are drawn, zero-padded, with higher digits dropped: 7 with
			// figure 3 shows 007, and 1234 shows 234.
			for ( int i = 0; i < figure; i++ )
			{
				( ( short )( n % 10 + 48 ) ).DrawS( l, lY, color );
				l -= 18;
				n /= 10;
			}
		}
		public static void DrawSPlus( this int target, int figure, int lX, int lY, int color = -1 )
		{
			// Same layout as the int DrawS overload, then a plus sign one slot left of the highest
			// digit.
			var l = lX + ( figure - 1 ) * 18;
			var n = target;
			do
			{
				( ( short )( n % 10 + 48 ) ).DrawS( l, lY, color );
				l -= 18;
				n /= 10;
			} while ( 0 != n );
			( ( short )43 ).DrawS( l, lY, color );
		}
		#endregion

		public static bool CheckFileExist( params string[] paths )
		{
			// Stops at the first missing path with an error box and returns false. An empty list
			// returns true.
			foreach ( var i in paths )
			if ( !File.Exists( i ) )
			{
				MessageBox.Show( "ファイル\"" + i + "\"が存在しないため、ゲームを開始できません。", MP.GameTitle, MessageBoxButtons.OK, MessageBoxIcon.Error );
				return false;
			}
			return true;
		}
	}
}
