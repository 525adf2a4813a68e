/*
 * Drives configForm through its internal controls and buttons, checking what OK, Cancel, the reset
 * buttons and ReadPad leave in the form and in data/config.myu. Before each test, the constructor
 * makes an empty temporary folder with a data subfolder the current directory and clears
 * PAD_STATE. Every test therefore starts with no config file and no pad unless it plugs one in.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using configForm = Config.configForm;
using Key = Myu.DXManager.Key;

namespace Tetrex.Tests
{
	public class ConfigTests
	{
		static configForm Open()
		{
			var form = new configForm();
			form.Show();
			return form;
		}
		/// <summary>
		/// Single throws unless exactly one button carries the text.
		/// </summary>
		static void Click(configForm form, string text) =>
			form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

		public ConfigTests()
		{
			var folder = Path.Combine(Path.GetTempPath(), "config-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "data"));
			Environment.CurrentDirectory = folder;
			Environment.SetEnvironmentVariable("PAD_STATE", null);
		}

		[Fact]
		public void OkSavesWhatTheToolShowsAndCancelSavesNothing()
		{
			var form = Open();
			Assert.Equal(Key.LSHIFT, form.keys[3].SelectedItem);
			Assert.Equal(80, form.bgmVolume.Value);
			form.keys[3].SelectedItem = Key.A;
			form.bgmVolume.Value = 50;
			form.windowed.Checked = false;
			Click(form, "OK");
			Assert.True(form.IsDisposed);
			var saved = File.ReadAllBytes("data/config.myu");

			form = Open();
			Assert.Equal(Key.A, form.keys[3].SelectedItem);
			Assert.Equal(50, form.bgmVolume.Value);
			Assert.False(form.windowed.Checked);
			form.seVolume.Value = 10;
			Click(form, "Cancel");
			// Cancel leaves the file's bytes unchanged. Resetting and reloading then shows the
			// file still holds the OK values, Key.A and 80, not the 10 typed before Cancel.
			Assert.Equal(saved, File.ReadAllBytes("data/config.myu"));
			Config.ResetAll();
			Config.Load();
			Assert.Equal(Key.A, Config.K_Drop);
			Assert.Equal(80, Config.SEVolume);
		}

		[Fact]
		public void ResetButtonsBringBackTheirOwnDefaults()
		{
			var form = Open();
			form.keys[0].SelectedItem = Key.Q;
			form.buttons[0].Value = 9;
			form.seVolume.Value = 5;
			Click(form, "Reset pad");
			Assert.Equal(0, form.buttons[0].Value);
			Assert.Equal(Key.Q, form.keys[0].SelectedItem);
			Click(form, "Reset keys");
			Assert.Equal(Key.Z, form.keys[0].SelectedItem);
			Assert.Equal(5, form.seVolume.Value);
			// Each reset restores only its own group: SE volume 5 outlives Reset pad and Reset
			// keys and returns to 80 only with Reset all.
			Click(form, "Reset all");
			Assert.Equal(80, form.seVolume.Value);
			form.Close();
		}

		[Fact]
		public void HeldPadButtonGoesIntoTheSelectedPadField()
		{
			var pad = Harness.PlugPad();
			var form = Open();
			form.ReadPad();
			Assert.Equal("Pad attached", form.padState.Text);
			// Selecting the field gives it the focus that ReadPad looks for.
			form.buttons[4].Select();
			// The pad file reads as raw X 0, raw Y 32767, and held buttons 7 and 9.
			File.WriteAllText(pad, "0 32767 7 9");
			form.ReadPad();
			Assert.Equal(7, form.buttons[4].Value);
			Assert.Equal(0, form.buttons[0].Value);
			Assert.Equal("Stick -32767, 0 (pushed)", form.stick.Text);
			// Deleting the file makes the next read report the pad as gone.
			File.Delete(pad);
			form.ReadPad();
			Assert.Equal("No pad", form.padState.Text);
			form.Close();
		}
	}
}
