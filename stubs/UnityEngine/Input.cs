// Stands in for the Unity engine, written for this game: legacy Input, KeyCode, the IMGUI Event, and
// the per-frame input update that feeds the legacy Input, the Input System devices and onEvent from
// one set of held keys and pad controls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    /// <summary>Legacy input, read from the keys held in the current frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static readonly List<InputDevice> pads = new List<InputDevice>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);

        internal static void Reset()
        {
            held.Clear(); previous.Clear(); pads.Clear();
            InputSystem.InputSystem.Reset();
        }

        internal static void PlugIn(string pad)
        {
            InputDevice device;
            switch (pad?.ToLowerInvariant())
            {
                case "xbox": device = new Gamepad("XInputControllerWindows", "Xbox Controller", new InputDeviceDescription { interfaceName = "XInput", manufacturer = "Microsoft", product = "Xbox Controller", capabilities = "{\"userIndex\":0,\"type\":1,\"subType\":1,\"flags\":4}" }); break;
                case "dualsense": device = new InputSystem.DualShock.DualSenseGamepadHID(); break;
                case "joystick": device = new Joystick(); break;
                default: throw new ArgumentException("unknown pad " + pad + " (xbox, dualsense or joystick)");
            }
            InputSystem.InputSystem.Add(device);
            pads.Add(device);
        }

        /// <summary>
        /// Moves this frame's held keys and pad controls into every device (edges against the
        /// previous frame), then sends a state event for each device whose state changed.
        /// </summary>
        internal static void Update(string[] names)
        {
            var keys = new HashSet<KeyCode>();
            var controls = new HashSet<InputControl>();
            foreach (var name in names)
            {
                if (name.StartsWith("pad.", StringComparison.Ordinal))
                {
                    if (pads.Count == 0) throw new ArgumentException("no pad is plugged in for " + name);
                    var control = pads[pads.Count - 1].TryGetChildControl<ButtonControl>(name.Substring(4).Replace('.', '/'));
                    if (control == null) throw new ArgumentException("the pad has no button " + name);
                    controls.Add(control);
                }
                else if (Enum.TryParse(name, true, out KeyCode key) && Enum.IsDefined(typeof(KeyCode), key)) keys.Add(key);
                else throw new ArgumentException("unknown key " + name);
            }
            previous = held;
            held = keys;
            var changed = new List<InputDevice>();
            foreach (var device in InputSystem.InputSystem.all)
            {
                bool any = false, change = false;
                foreach (var c in device.allControls)
                    if (c is ButtonControl b && !(b is AnyKeyControl))
                    {
                        bool down = b.key != KeyCode.None ? keys.Contains(b.key) : controls.Contains(b);
                        change |= b.Set(down);
                        any |= down;
                    }
                if (device is Keyboard kb) change |= kb.anyKey.Set(any);
                if (any && device is Gamepad pad) Gamepad.current = pad;
                if (change) changed.Add(device);
            }
            foreach (var device in changed) InputSystem.InputSystem.Send(device);
        }

        /// <summary>KeyDown for keys that went down this frame, KeyUp for keys that came up.</summary>
        internal static IEnumerable<Event> GuiEvents()
        {
            bool alt = held.Contains(KeyCode.LeftAlt) || held.Contains(KeyCode.RightAlt);
            var events = new List<Event>();
            // A held key yields one KeyDown, on the frame it goes down, and mouse buttons yield no
            // event at all. Unity's IMGUI repeats KeyDown while a key stays held, as the OS key
            // repeat sends it, and reports mouse buttons as MouseDown and MouseUp.
            foreach (var k in held)
                if (!previous.Contains(k) && k < KeyCode.Mouse0) events.Add(new Event { type = EventType.KeyDown, keyCode = k, alt = alt });
            foreach (var k in previous)
                if (!held.Contains(k) && k < KeyCode.Mouse0) events.Add(new Event { type = EventType.KeyUp, keyCode = k, alt = alt });
            return events;
        }
    }

    public enum EventType
    {
        KeyDown = 4, KeyUp = 5, Repaint = 7, Used = 12
    }

    /// <summary>The IMGUI event being processed; set during OnGUI only.</summary>
    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public bool alt { get; set; }
        public void Use() => type = EventType.Used;
    }
}
