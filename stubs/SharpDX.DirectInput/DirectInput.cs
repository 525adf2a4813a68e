// Stand-in for SharpDX.DirectInput (not served by NuGet here), with only the members that
// Config/src/DI.cs and the Myu stand-in call. Its one device is a gamepad that is attached
// while the environment variable PAD_STATE names an existing file; each GetCurrentState reads
// that file: the raw X and Y axes (0-65535, 32767 at rest), then the numbers of the buttons held.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharpDX.DirectInput {
	// DI.cs reaches it through this namespace alone.
	public class SharpDXException : Exception {
		public SharpDXException(string message) : base(message) { }
	}

	public enum DeviceType { Joystick = 20, Gamepad = 21 }
	public enum DeviceEnumerationFlags { AttachedOnly = 1 }
	public enum DeviceAxisMode { Absolute = 0 }
	[Flags]
	public enum CooperativeLevel { NonExclusive = 2, Background = 8 }

	public class DeviceInstance {
		public Guid InstanceGuid { get; set; }
	}

	public class DirectInput {
		internal static readonly Guid PadGuid = new Guid("8d2b3f5e-1c0a-4b7e-9f61-2a4c5d6e7f80");

		internal static string PadFile {
			get {
				var path = Environment.GetEnvironmentVariable("PAD_STATE");
				return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : path;
			}
		}

		public IList<DeviceInstance> GetDevices(DeviceType type, DeviceEnumerationFlags flags) {
			var list = new List<DeviceInstance>();
			if (type == DeviceType.Gamepad && PadFile != null)
				list.Add(new DeviceInstance { InstanceGuid = PadGuid });
			return list;
		}
	}

	public class JoystickProperties {
		public DeviceAxisMode AxisMode { get; set; }
		public int BufferSize { get; set; }
	}

	public class JoystickState {
		public int X { get; set; } = 32767;
		public int Y { get; set; } = 32767;
		public bool[] Buttons { get; } = new bool[128];
	}

	public class Joystick : IDisposable {
		bool acquired;

		public Joystick(DirectInput directInput, Guid deviceGuid) { }

		public JoystickProperties Properties { get; } = new JoystickProperties();

		public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level) { }

		public void Acquire() { acquired = true; }

		public void Unacquire() { acquired = false; }

		public JoystickState GetCurrentState() {
			var path = DirectInput.PadFile;
			if (!acquired || path == null) throw new SharpDXException("The device is not acquired or is unplugged.");
			var numbers = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
			var state = new JoystickState();
			if (numbers.Length > 0) state.X = numbers[0];
			if (numbers.Length > 1) state.Y = numbers[1];
			foreach (var button in numbers.Skip(2))
				if (0 <= button && button < state.Buttons.Length) state.Buttons[button] = true;
			return state;
		}

		public void Dispose() { acquired = false; }
	}
}
