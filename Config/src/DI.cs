/*
 * Wraps DirectInput to find one attached gamepad or joystick and cache its state for the rest of
 * the program. Initialize must run first, since it stores the window the device binds to and
 * creates the DirectInput object that PadReload enumerates with. Polling GetState refreshes the
 * shared static state read by PadX, PadY, PadButton and PushedButton.
 */
using SharpDX.DirectInput;
using System.Collections.Generic;
using System.Windows.Forms;
using System;

namespace Config {
	public static class DI {
		private static DirectInput dInput;
		private static Joystick pad;
		private static bool _padExist = false;

		private static JoystickState DPadState;
		private static bool[] DButtonState;
		private static Form window;
		internal static void Initialize(Form window) {
			DI.window = window;
			try {
				dInput = new DirectInput();
				PadReload();
			} catch (Exception e) {
				MessageBox.Show("DirectInputがうまく初期化できませんでした。\nエラー内容：\n" + e.ToString(), "μGCL", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// If polling throws, the pad is marked absent and readers keep seeing the last cached
		/// state until PadReload finds a device again.
		/// </summary>
		internal static void GetState() {
			if (!_padExist) {
				return;
			}
			try {
				DPadState = pad.GetCurrentState();
				DButtonState = DPadState.Buttons;
			} catch (SharpDXException) {
				_padExist = false;
			}
		}
		/// <summary>
		/// Shifts the raw axis so that a raw 32767 reads as 0; for example, a raw 0 gives -32767.
		/// </summary>
		public static int PadX => DPadState.X-32767;
		public static int PadY => DPadState.Y-32767;
		public static bool PadButton(int Number) {
			return DButtonState[Number];
		}

		public static IEnumerable<byte> PushedButton {
			get {
				// Only the first 16 buttons are checked, and the index of each held one is
				// yielded.
				for (byte i = 0; i < 16; ++i) {
					if (DButtonState[i]) yield return i;
				}
			}
		}

		internal static void Dispose() {
			if (pad == null) { return; }
			pad.Unacquire();
			pad.Dispose();
		}

		public static bool PadExist => _padExist;

		public static bool PadReload() {
			if (_padExist) return true;
			var guid = Guid.Empty;

			// The last attached gamepad enumerated wins, and joysticks are tried only when no
			// gamepad was found.
			foreach (var deviceInstance in dInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AttachedOnly)) {
				guid = deviceInstance.InstanceGuid;
			}
			if (guid == Guid.Empty) {
				foreach (var deviceInstance in dInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AttachedOnly)) {
					guid = deviceInstance.InstanceGuid;
				}
			}

			_padExist = guid != Guid.Empty;

			if (_padExist) {
				// Releases any previous device before the new one is opened.
				Dispose();
				pad = new Joystick(dInput, guid);
				pad.Properties.AxisMode = DeviceAxisMode.Absolute;
				pad.Properties.BufferSize = 128;
				pad.SetCooperativeLevel(window.Handle, CooperativeLevel.NonExclusive | CooperativeLevel.Background);
				pad.Acquire();
				DPadState = pad.GetCurrentState();
				DButtonState = DPadState.Buttons;
			}

			return _padExist;
		}
	}
}
