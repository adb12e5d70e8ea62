// Stands in for the Unity engine's Input System package, written for this game: devices with named
// controls (paths, parents, edges per frame), the state-event callback, and the pad output commands
// that the stand-in devices accept and keep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        internal static readonly List<InputDevice> all = new List<InputDevice>();
        static int nextId;
        /// <summary>In the order added: keyboard, mouse, then the pads plugged in.</summary>
        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(all.ToArray());
        public static event Action<InputEventPtr, InputDevice> onEvent;
        public static InputSettings settings { get; set; } = new InputSettings();

        internal static void Reset()
        {
            all.Clear(); nextId = 0; onEvent = null; settings = new InputSettings();
            Gamepad.current = null;
            Add(Keyboard.current = new Keyboard());
            Add(Mouse.current = new Mouse());
        }

        internal static void Add(InputDevice device)
        {
            string name = device.name;
            for (int i = 1; all.Exists(d => d.name == name); i++) name = device.name + i;
            device.name = name;
            device.deviceId = ++nextId;
            device.added = true;
            all.Add(device);
            if (device is Gamepad pad) Gamepad.current = pad;
        }

        /// <summary>Sends a state event carrying the device's pressed buttons to every onEvent listener.</summary>
        internal static void Send(InputDevice device)
        {
            if (onEvent == null) return;
            var pressed = new HashSet<ButtonControl>();
            foreach (var c in device.allControls) if (c is ButtonControl b && b.isPressed) pressed.Add(b);
            var evt = new InputEventPtr(device, pressed);
            foreach (Action<InputEventPtr, InputDevice> listener in onEvent.GetInvocationList())
            {
                try { listener(evt, device); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class InputSettings
    {
        public enum BackgroundBehavior { IgnoreFocus = 2 }
        public BackgroundBehavior backgroundBehavior { get; set; }
    }

    public struct InputDeviceDescription
    {
        public string interfaceName { get; set; }
        public string manufacturer { get; set; }
        public string product { get; set; }
        public string capabilities { get; set; }
    }

    public class InputControl
    {
        internal readonly List<InputControl> children = new List<InputControl>();
        internal string alias;
        public string name { get; internal set; }
        public string displayName { get; internal set; }
        public InputControl parent { get; internal set; }
        public InputDevice device { get; internal set; }
        /// <summary>"/Device/child/...": a control's path is its device's path, "/", then the relative path.</summary>
        public string path => parent == null ? "/" + name : parent.path + "/" + name;
        public bool noisy { get; internal set; }
        public bool synthetic { get; internal set; }
        public override string ToString() => GetType().Name + ":" + path;
    }

    public class InputDevice : InputControl
    {
        readonly List<InputControl> controls = new List<InputControl>();
        InputControl[] controlArray;
        public int deviceId { get; internal set; }
        public string layout { get; }
        public InputDeviceDescription description { get; }
        public bool added { get; internal set; }
        public bool enabled { get; internal set; } = true;
        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(controlArray ?? (controlArray = controls.ToArray()));

        internal InputDevice(string layout, string displayName, InputDeviceDescription description)
        {
            this.layout = layout; this.displayName = displayName; this.description = description;
            var id = new System.Text.StringBuilder();
            foreach (char ch in layout) if (char.IsLetterOrDigit(ch)) id.Append(ch);
            name = id.ToString();
            device = this;
        }

        internal T Add<T>(T control, string name, InputControl under = null, string alias = null, bool synthetic = false) where T : InputControl
        {
            control.name = name; control.alias = alias; control.synthetic = synthetic;
            // The display name is just the control name here. Unity takes display names from the
            // device layout, so they often differ from the name; for example, the gamepad's
            // leftStick shows as "Left Stick".
            control.displayName = name; control.device = this; control.parent = under ?? this;
            control.parent.children.Add(control);
            controls.Add(control);
            controlArray = null;
            return control;
        }

        /// <summary>A 2D control with up/down/left/right buttons under it (synthetic for sticks).</summary>
        internal T Add2D<T>(T control, string name, bool synthetic) where T : Vector2Control
        {
            Add(control, name);
            control.upButton = Add(new ButtonControl(), "up", control, null, synthetic);
            control.downButton = Add(new ButtonControl(), "down", control, null, synthetic);
            control.leftButton = Add(new ButtonControl(), "left", control, null, synthetic);
            control.rightButton = Add(new ButtonControl(), "right", control, null, synthetic);
            return control;
        }

        /// <summary>Resolves a device-relative path such as "buttonSouth", "leftStick" or "dpad/up"; null when absent.</summary>
        public TControl TryGetChildControl<TControl>(string path) where TControl : InputControl
        {
            if (string.IsNullOrEmpty(path)) return null;
            InputControl at = this;
            foreach (var part in path.Split('/'))
            {
                // Each path part is matched only as a plain name or alias, ignoring case. The
                // wildcards and {usage} parts that Unity's control paths accept find nothing here.
                at = at.children.Find(c => string.Equals(c.name, part, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(c.alias, part, StringComparison.OrdinalIgnoreCase));
                if (at == null) return null;
            }
            return at as TControl;
        }

        /// <summary>Passes the command's bytes to the device; a negative result means not supported.</summary>
        public long ExecuteCommand<TCommand>(ref TCommand command) where TCommand : struct, IInputDeviceCommandInfo
        {
            if (RuntimeHelpers.IsReferenceOrContainsReferences<TCommand>()) return -1;
            var bytes = new byte[Unsafe.SizeOf<TCommand>()];
            Unsafe.WriteUnaligned(ref bytes[0], command);
            return Execute(command.typeStatic, bytes);
        }
        /// <summary>
        /// On any device that does not override this, every command fails with -1. In Unity the
        /// command goes to the platform backend, and the result depends on the device.
        /// </summary>
        internal virtual long Execute(FourCC type, byte[] bytes) => -1;
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }
        readonly Dictionary<KeyCode, KeyControl> keys = new Dictionary<KeyCode, KeyControl>();
        public AnyKeyControl anyKey { get; }

        internal Keyboard() : base("Keyboard", "Keyboard", default(InputDeviceDescription))
        {
            anyKey = Add(new AnyKeyControl(), "anyKey", null, null, true);
            foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                if (k != KeyCode.None && k < KeyCode.Mouse0) keys[k] = Add(new KeyControl { key = k }, KeyName(k));
        }

        static string KeyName(KeyCode k)
        {
            if (k == KeyCode.Return) return "enter";
            if (k == KeyCode.Numlock) return "numLock";
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return ((int)(k - KeyCode.Alpha0)).ToString();
            string s = k.ToString().Replace("Keypad", "Numpad").Replace("Control", "Ctrl");
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }
        KeyControl K(KeyCode k) => keys[k];

        public KeyControl aKey => K(KeyCode.A); public KeyControl sKey => K(KeyCode.S); public KeyControl dKey => K(KeyCode.D);
        public KeyControl pKey => K(KeyCode.P); public KeyControl rKey => K(KeyCode.R);
        public KeyControl leftArrowKey => K(KeyCode.LeftArrow); public KeyControl rightArrowKey => K(KeyCode.RightArrow);
        public KeyControl upArrowKey => K(KeyCode.UpArrow); public KeyControl downArrowKey => K(KeyCode.DownArrow);
        public KeyControl enterKey => K(KeyCode.Return); public KeyControl numpadEnterKey => K(KeyCode.KeypadEnter);
        public KeyControl escapeKey => K(KeyCode.Escape);
        public KeyControl f1Key => K(KeyCode.F1); public KeyControl f2Key => K(KeyCode.F2); public KeyControl f4Key => K(KeyCode.F4);
        public KeyControl f5Key => K(KeyCode.F5); public KeyControl f6Key => K(KeyCode.F6);
        public KeyControl leftAltKey => K(KeyCode.LeftAlt); public KeyControl rightAltKey => K(KeyCode.RightAlt);
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        /// <summary>Always zero: the stand-in has no wheel.</summary>
        public Vector2Control scroll { get; }
        internal Mouse() : base("Mouse", "Mouse", default(InputDeviceDescription))
        {
            leftButton = Add(new ButtonControl { key = KeyCode.Mouse0 }, "leftButton");
            rightButton = Add(new ButtonControl { key = KeyCode.Mouse1 }, "rightButton");
            scroll = Add(new Vector2Control(), "scroll");
        }
    }

    /// <summary>A dual-stick pad. The motor speeds last set are kept for read-back (MotorLow/MotorHigh).</summary>
    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; internal set; }
        public DpadControl dpad { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        /// <summary>
        /// Triggers here are only on or off. In Unity they are analog, reading anywhere from 0 to
        /// 1.
        /// </summary>
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl startButton { get; }
        public ButtonControl selectButton { get; }
        public ButtonControl rightStickButton { get; }
        public StickControl leftStick { get; }
        /// <summary>Stand-in read-back: the motor speeds last sent (not Unity API).</summary>
        public float MotorLow { get; private set; }
        public float MotorHigh { get; private set; }

        internal Gamepad(string layout, string displayName, InputDeviceDescription description) : base(layout, displayName, description)
        {
            dpad = Add2D(new DpadControl(), "dpad", false);
            buttonSouth = Add(new ButtonControl(), "buttonSouth");
            buttonEast = Add(new ButtonControl(), "buttonEast");
            buttonWest = Add(new ButtonControl(), "buttonWest");
            buttonNorth = Add(new ButtonControl(), "buttonNorth");
            leftShoulder = Add(new ButtonControl(), "leftShoulder");
            rightShoulder = Add(new ButtonControl(), "rightShoulder");
            leftTrigger = Add(new ButtonControl(), "leftTrigger");
            rightTrigger = Add(new ButtonControl(), "rightTrigger");
            startButton = Add(new ButtonControl(), "start", null, "startButton");
            selectButton = Add(new ButtonControl(), "select", null, "selectButton");
            Add(new ButtonControl(), "leftStickPress", null, "leftStickButton");
            rightStickButton = Add(new ButtonControl(), "rightStickPress", null, "rightStickButton");
            leftStick = Add2D(new StickControl(), "leftStick", true);
            Add2D(new StickControl(), "rightStick", true);
        }

        /// <summary>
        /// This only stores the two speeds. Unity's Gamepad sends them to the device as a rumble
        /// command, but here nothing reaches Execute, so a DualSense's Commands list does not
        /// record them.
        /// </summary>
        public virtual void SetMotorSpeeds(float lowFrequency, float highFrequency) { MotorLow = lowFrequency; MotorHigh = highFrequency; }
        public void ResetHaptics() => SetMotorSpeeds(0f, 0f);
    }

    /// <summary>A generic HID joystick: trigger, button2..button8, a stick and a hat.</summary>
    public class Joystick : InputDevice
    {
        internal Joystick() : base("HID::Generic USB Joystick", "Generic USB Joystick", new InputDeviceDescription
        {
            interfaceName = "HID", manufacturer = "Generic", product = "USB Joystick",
            capabilities = "{\"vendorId\":121,\"productId\":6,\"usage\":4,\"usagePage\":1,\"inputReportSize\":8,\"outputReportSize\":0,\"featureReportSize\":0}"
        })
        {
            Add(new ButtonControl(), "trigger");
            for (int i = 2; i <= 8; i++) Add(new ButtonControl(), "button" + i);
            Add2D(new StickControl(), "stick", true);
            Add2D(new DpadControl(), "hat", false);
        }
    }

    /// <summary>
    /// A Pen here has no controls; Unity's Pen has tip, position and pressure controls.
    /// </summary>
    public class Pen : InputDevice { internal Pen() : base("Pen", "Pen", default(InputDeviceDescription)) { } }
    /// <summary>
    /// A Touchscreen here has no controls; Unity's has primaryTouch and touches.
    /// </summary>
    public class Touchscreen : InputDevice { internal Touchscreen() : base("Touchscreen", "Touchscreen", default(InputDeviceDescription)) { } }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>Pressed state for this frame and the one before, giving the edges.</summary>
    public class ButtonControl : InputControl
    {
        internal KeyCode key;
        bool down, was;
        public bool isPressed => down;
        public bool wasPressedThisFrame => down && !was;
        public bool wasReleasedThisFrame => !down && was;
        public float ReadValueFromEvent(InputEventPtr inputEvent) => inputEvent.pressed != null && inputEvent.pressed.Contains(this) ? 1f : 0f;
        internal bool Set(bool value) { was = down; down = value; return was != down; }
    }

    public class KeyControl : ButtonControl { }
    public class AnyKeyControl : ButtonControl { }

    /// <summary>A 2D value; for sticks and d-pads it follows the up/down/left/right buttons, at most length 1.</summary>
    public class Vector2Control : InputControl
    {
        internal ButtonControl upButton, downButton, leftButton, rightButton;
        public Vector2 ReadValue()
        {
            if (upButton == null) return new Vector2(0f, 0f);
            float x = (rightButton.isPressed ? 1f : 0f) - (leftButton.isPressed ? 1f : 0f);
            float y = (upButton.isPressed ? 1f : 0f) - (downButton.isPressed ? 1f : 0f);
            float scale = x != 0f && y != 0f ? 0.70710677f : 1f;
            return new Vector2(x * scale, y * scale);
        }
    }

    /// <summary>
    /// A stick here is driven only by its four direction buttons, so each axis reads 0, ±1 or
    /// ±0.7071. Unity reads the stick's analog axes and derives the direction buttons from them.
    /// </summary>
    public class StickControl : Vector2Control { }
    public class DpadControl : Vector2Control { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>One input event; the stand-in sends state events carrying the device's pressed buttons.</summary>
    public struct InputEventPtr
    {
        internal readonly InputDevice source;
        internal readonly HashSet<ButtonControl> pressed;
        internal InputEventPtr(InputDevice source, HashSet<ButtonControl> pressed) { this.source = source; this.pressed = pressed; }
        public bool IsA<TOtherEvent>() where TOtherEvent : struct => source != null && typeof(TOtherEvent) == typeof(StateEvent);
    }

    public struct StateEvent { }

    public interface IInputDeviceCommandInfo
    {
        FourCC typeStatic { get; }
    }

    /// <summary>The 8-byte command header: type code, then the size including the header.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct InputDeviceCommand
    {
        public const int BaseCommandSize = 8;
        [FieldOffset(0)] public FourCC type;
        [FieldOffset(4)] public int sizeInBytes;
        public InputDeviceCommand(FourCC type, int sizeInBytes = BaseCommandSize) { this.type = type; this.sizeInBytes = sizeInBytes; }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct FourCC
    {
        readonly int code;
        public FourCC(char a, char b = ' ', char c = ' ', char d = ' ') { code = (a << 24) | (b << 16) | (c << 8) | d; }
        public override string ToString() => new string(new[] { (char)(code >> 24), (char)((code >> 16) & 255), (char)((code >> 8) & 255), (char)(code & 255) });
    }

    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array; }
        public int Count => array == null ? 0 : array.Length;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>
    /// A USB DualSense. Motor and light-bar calls and output commands are accepted and kept for
    /// read-back (LightBarColor, Commands); its HID capabilities give a 48-byte output report.
    /// </summary>
    public class DualSenseGamepadHID : Gamepad
    {
        /// <summary>Stand-in read-back: the light-bar colour and the command bytes last sent (not Unity API).</summary>
        public Color? LightBarColor { get; private set; }
        public readonly List<byte[]> Commands = new List<byte[]>();

        public DualSenseGamepadHID() : base("DualSenseGamepadHID", "DualSense Wireless Controller", new InputDeviceDescription
        {
            interfaceName = "HID", manufacturer = "Sony Interactive Entertainment", product = "DualSense Wireless Controller",
            capabilities = "{\"vendorId\":1356,\"productId\":3302,\"usage\":5,\"usagePage\":1,\"inputReportSize\":64,\"outputReportSize\":48,\"featureReportSize\":64}"
        }) { }

        /// <summary>
        /// This stores the values and always returns true without sending any output report, so
        /// Commands stays unchanged. In Unity the method sends a HID output report through
        /// ExecuteCommand and reports whether that succeeded.
        /// </summary>
        public bool SetMotorSpeedsAndLightBarColor(float? lowFrequency, float? highFrequency, Color? color)
        {
            if (lowFrequency.HasValue || highFrequency.HasValue) SetMotorSpeeds(lowFrequency ?? MotorLow, highFrequency ?? MotorHigh);
            if (color.HasValue) LightBarColor = color;
            return true;
        }
        /// <summary>
        /// Any command type is accepted here and its bytes are kept. The result is the byte count,
        /// so every command appears to succeed; for example, a bare 8-byte InputDeviceCommand
        /// returns 8.
        /// </summary>
        internal override long Execute(FourCC type, byte[] bytes) { Commands.Add(bytes); return bytes.Length; }
    }
}
