/*
 * Edits the game settings in a fixed-size dialog. On Load the settings are loaded and copied into
 * the controls, and a 16 ms timer starts calling ReadPad. OK copies the controls back with Apply,
 * saves and closes; Cancel only closes. Each reset button runs Apply, then one settings reset,
 * then ShowSettings, so the form and the settings agree after every click. Index i means the same
 * action in actions, keys, buttons and the K_ and P_ lists of ShowSettings and Apply.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Key = Myu.DXManager.Key;
using Settings = Tetrex.Config;

namespace Config {
	/// <summary>
	/// Shows and edits the game's settings (Tetrex.Config), which OK saves to data/config.myu.
	/// </summary>
	public class configForm : Form {
		/// <summary>
		/// Its order is the row order. ShowSettings and Apply list the K_ and P_ settings in this
		/// same order, so reordering it means changing all three.
		/// </summary>
		static readonly string[] actions = { "Decide", "Cancel", "Pause", "Drop", "Hold" };
		internal readonly ComboBox[] keys = new ComboBox[5];
		/// <summary>
		/// Pad buttons 0-15, or 16 for the stick pushed up.
		/// </summary>
		internal readonly NumericUpDown[] buttons = new NumericUpDown[5];
		/// <summary>
		/// NumericUpDown keeps Value between 0 and Maximum, so Apply's byte casts of the volumes
		/// and key press time always fit.
		/// </summary>
		internal readonly NumericUpDown stickFree = Number(32767), bgmVolume = Number(100), seVolume = Number(100), keyPressTime = Number(255);
		internal readonly CheckBox keyEnabled = Check("Keyboard beside the pad"), dxSyncro = Check("DirectX sync"),
			windowed = Check("Windowed"), decideRight = Check("Decide turns right");
		internal readonly Label padState = new Label { AutoSize = true }, stick = new Label { AutoSize = true };
		readonly Timer timer = new Timer { Interval = 16 };

		public configForm() {
			Text = "Config";
			ClientSize = new Size(520, 400);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			Place(new Label { Text = "Key", AutoSize = true }, 90, 10);
			Place(new Label { Text = "Pad button", AutoSize = true }, 230, 10);
			for (int i = 0; i < 5; i++) {
				Place(new Label { Text = actions[i], AutoSize = true }, 10, 40 + i * 30);
				keys[i] = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
				// The items are boxed Key values. Boxed enums compare by value, so ShowSettings
				// can select a Key directly, and Apply can unbox SelectedItem back to Key.
				keys[i].Items.AddRange(Enum.GetValues(typeof(Key)).Cast<object>().ToArray());
				Place(keys[i], 90, 36 + i * 30);
				buttons[i] = Number(16);
				Place(buttons[i], 230, 36 + i * 30);
			}
			var options = new Control[] { keyEnabled, dxSyncro, windowed, decideRight };
			for (int i = 0; i < options.Length; i++) Place(options[i], 330, 36 + i * 30);
			var numbers = new[] { "Stick free", "BGM volume", "SE volume", "Key press time" };
			var fields = new[] { stickFree, bgmVolume, seVolume, keyPressTime };
			for (int i = 0; i < fields.Length; i++) {
				Place(new Label { Text = numbers[i], AutoSize = true }, 10, 204 + i * 30);
				Place(fields[i], 120, 200 + i * 30);
			}
			Place(padState, 240, 204);
			Place(stick, 240, 234);
			Place(Button("Find pad", () => DI.PadReload()), 240, 260);
			Place(Button("Reset keys", () => Reset(Settings.ResetKeyConfig)), 10, 330);
			Place(Button("Reset pad", () => Reset(Settings.ResetPadConfig)), 110, 330);
			Place(Button("Reset all", () => Reset(Settings.ResetAll)), 210, 330);
			// Apply runs before Save so the written file holds what the form shows.
			Place(Button("OK", () => { Apply(); Settings.Save(); Close(); }), 330, 365);
			// Values that a reset button already copied into the settings stay in memory but are
			// not saved.
			Place(Button("Cancel", Close), 425, 365);

			// Settings are loaded before ShowSettings so the controls show the saved values. The
			// timer starts last, after DI.Initialize, so no ReadPad runs before it.
			Load += (s, e) => {
				Settings.Load();
				ShowSettings();
				DI.Initialize(this);
				timer.Start();
			};
			FormClosed += (s, e) => {
				// The timer stops before DI.Dispose so no later tick reaches ReadPad.
				timer.Stop();
				DI.Dispose();
			};
			timer.Tick += (s, e) => ReadPad();
		}

		static NumericUpDown Number(int maximum) => new NumericUpDown { Maximum = maximum, Width = 80 };
		static CheckBox Check(string text) => new CheckBox { Text = text, AutoSize = true };
		Button Button(string text, Action click) {
			var button = new Button { Text = text, Width = 90 };
			button.Click += (s, e) => click();
			return button;
		}
		void Place(Control control, int x, int y) {
			control.Location = new Point(x, y);
			Controls.Add(control);
		}

		/// <summary>
		/// Setting Value outside a control's 0 to Maximum range throws, so the stored settings must
		/// lie within the maxima given above.
		/// </summary>
		void ShowSettings() {
			var k = new[] { Settings.K_Decide, Settings.K_Cancel, Settings.K_Pause, Settings.K_Drop, Settings.K_Hold };
			var p = new[] { Settings.P_Decide, Settings.P_Cancel, Settings.P_Pause, Settings.P_Drop, Settings.P_Hold };
			for (int i = 0; i < 5; i++) {
				keys[i].SelectedItem = k[i];
				buttons[i].Value = p[i];
			}
			stickFree.Value = Settings.Stick_Free;
			keyEnabled.Checked = Settings.KeyEnabled;
			dxSyncro.Checked = Settings.DXSyncro;
			windowed.Checked = Settings.Windowed;
			decideRight.Checked = Settings.DecideRight;
			bgmVolume.Value = Settings.BGMVolume;
			seVolume.Value = Settings.SEVolume;
			keyPressTime.Value = Settings.KeyPressTime;
		}

		void Apply() {
			Key K(int i) => (Key)keys[i].SelectedItem;
			byte P(int i) => (byte)buttons[i].Value;
			Settings.K_Decide = K(0); Settings.K_Cancel = K(1); Settings.K_Pause = K(2); Settings.K_Drop = K(3); Settings.K_Hold = K(4);
			Settings.P_Decide = P(0); Settings.P_Cancel = P(1); Settings.P_Pause = P(2); Settings.P_Drop = P(3); Settings.P_Hold = P(4);
			Settings.Stick_Free = (int)stickFree.Value;
			Settings.KeyEnabled = keyEnabled.Checked;
			Settings.DXSyncro = dxSyncro.Checked;
			Settings.Windowed = windowed.Checked;
			Settings.DecideRight = decideRight.Checked;
			Settings.BGMVolume = (byte)bgmVolume.Value;
			Settings.SEVolume = (byte)seVolume.Value;
			Settings.KeyPressTime = (byte)keyPressTime.Value;
		}

		/// <summary>
		/// Keeps what the form shows, then resets part of it to the defaults.
		/// </summary>
		void Reset(Action reset) {
			// Apply runs first so edits in groups the reset leaves alone survive. For example,
			// after changing the Decide key and pad button, Reset pad restores the button but
			// keeps the key.
			Apply();
			reset();
			ShowSettings();
		}

		/// <summary>
		/// Shows the pad, and puts the first button held into the pad field that has the focus.
		/// </summary>
		internal void ReadPad() {
			DI.GetState();
			padState.Text = DI.PadExist ? "Pad attached" : "No pad";
			if (!DI.PadExist) return;
			var free = (int)stickFree.Value;
			// An axis counts as pushed when its absolute value exceeds stickFree. With stickFree
			// at 10000, an axis at -32767 shows pushed.
			stick.Text = $"Stick {DI.PadX}, {DI.PadY}" + (Math.Abs(DI.PadX) > free || Math.Abs(DI.PadY) > free ? " (pushed)" : " (free)");
			// ContainsFocus picks the pad field being edited. When no field has the focus, or no
			// button is held, no field changes.
			var selected = buttons.FirstOrDefault(b => b.ContainsFocus);
			if (selected != null && DI.PushedButton.Any()) selected.Value = DI.PushedButton.First();
		}
	}
}
