using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Myu;
using Myu.DXManager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tetrex.Tests
{
	/// <summary>
	/// Runs the game as MP.Main and Core.Run join it, one frame at a time and without the window,
	/// in a new folder that holds a copy of data/.
	/// </summary>
	internal static class Harness
	{
		public static void Boot()
		{
			var folder = Path.Combine(Path.GetTempPath(), "tetrex-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "data"));
			foreach (var file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), "*.myu"))
				File.Copy(file, Path.Combine(folder, "data", Path.GetFileName(file)));
			Environment.CurrentDirectory = folder;
			Environment.SetEnvironmentVariable("PAD_STATE", null);
			Core.EndFlag = false;
			Config.Load();
			SaveData.Initialize();
			SaveData.Load();
			typeof(MP).GetField("cnt", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
			MP("Initialize").Invoke(null, null);
			Core.Calc = (Action)Delegate.CreateDelegate(typeof(Action), MP("Load_Calc"));
			Core.Draw = (Action)Delegate.CreateDelegate(typeof(Action), MP("Load_Draw"));
			Until("Calc_Title", 200);
		}
		static MethodInfo MP(string name) => typeof(MP).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);

		/// <summary>
		/// Attaches the stand-in's pad, at rest, through a file in the current folder.
		/// </summary>
		public static string PlugPad()
		{
			var pad = Path.GetFullPath("pad.txt");
			File.WriteAllText(pad, "32767 32767");
			Environment.SetEnvironmentVariable("PAD_STATE", pad);
			return pad;
		}

		public static string Running => Core.Calc.Method.Name;
		public static T Field<T>(Type type, string name) =>
			(T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Core.Step();
		}
		public static void Until(string running, int most)
		{
			for (int i = 0; i < most && Running != running; i++)
				Core.Step();
			Assert.Equal(running, Running);
		}
		public static void Press(params Keys[] keys)
		{
			foreach (var key in keys)
			{
				DI.SetKey(key, true);
				Frames(1);
				DI.SetKey(key, false);
				Frames(1);
			}
		}
		/// <summary>
		/// From the title: the menu, then one of its items.
		/// </summary>
		public static void Choose(int item)
		{
			Press(Keys.Return);
			for (int i = 0; i < 7 && Field<int>(typeof(Title), "menu") != item; i++)
				Press(Keys.Down);
			Assert.Equal("Calc_Menu", Running);
			Press(Keys.Return);
		}
		/// <summary>
		/// Starts a game of the given mode from the title, at the lowest start level.
		/// </summary>
		public static void StartGame(Game.GameMode mode)
		{
			Choose((int)mode);
			if (mode == Game.GameMode.Standard || mode == Game.GameMode.Endless)
				Press(Keys.Return);
			Assert.Equal("Calc_Ready", Running);
			Press(Keys.Z);
		}
		/// <summary>
		/// Plays on with moves, turns and hard drops until the game ends and the title takes over.
		/// </summary>
		public static void PlayToEnd()
		{
			var moves = new[] { Keys.Left, Keys.Z, Keys.Right, Keys.X, Keys.Left, Keys.Left };
			for (int i = 0; i < 400 && Running == "Calc"; i++)
			{
				Frames(16);
				Press(moves[i % moves.Length], Keys.ShiftKey);
			}
			for (int i = 0; i < 800 && Core.Calc.Method.DeclaringType != typeof(Title); i++)
				Frames(1);
		}
	}
}
