// Stand-in for Xamarin.Android: Android.Views (Window, key codes and key events with a US keyboard's characters).
using System;
using System.Collections.Generic;

namespace Android.Views
{
    /// <summary>
    /// Only the Fullscreen flag is defined in this stub.
    /// </summary>
    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
    }

    public class Window
    {
        // The text phone has no status bar to hide.
        public virtual void AddFlags(WindowManagerFlags flags)
        {
        }
    }

    // Android's numeric key codes.
    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        Star = 17,
        Pound = 18,
        A = 29, B = 30, C = 31, D = 32, E = 33, F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41,
        N = 42, O = 43, P = 44, Q = 45, R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54,
        Comma = 55,
        Period = 56,
        ShiftLeft = 59,
        Tab = 61,
        Space = 62,
        Enter = 66,
        Del = 67,
        Grave = 68,
        Minus = 69,
        Equals = 70,
        LeftBracket = 71,
        RightBracket = 72,
        Backslash = 73,
        Semicolon = 74,
        Apostrophe = 75,
        Slash = 76,
        At = 77,
        Plus = 81,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
        ShiftOn = 0x1,
        ShiftLeftOn = 0x40,
    }

    public class KeyEvent
    {
        /// <summary>
        /// Only the action, key and meta state are kept here. Android's KeyEvent also keeps
        /// downTime, eventTime and repeat, as DownTime, EventTime and RepeatCount; this stub drops
        /// them.
        /// </summary>
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState)
        {
            Action = action;
            KeyCode = code;
            MetaState = metaState;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        public MetaKeyStates MetaState { get; }

        // The character the key types with the event's modifiers; Enter types '\n'; 0 for keys that type nothing.
        public virtual int UnicodeChar => GetUnicodeChar(MetaState);

        /// <summary>
        /// Reads the fixed US table of KeyCharacterMap and looks only at ShiftOn, unlike Android,
        /// which asks the character map of the event's device. So a shifted lookup of a key with no
        /// shifted entry here, such as Space, gives 0.
        /// </summary>
        public virtual int GetUnicodeChar(MetaKeyStates metaState)
        {
            bool shift = (metaState & MetaKeyStates.ShiftOn) != 0;
            foreach (var k in KeyCharacterMap.Keys)
            {
                if (k.code == KeyCode && k.shift == shift)
                {
                    return k.c;
                }
            }
            return 0;
        }
    }

    public class KeyCharacterMap
    {
        public const int VirtualKeyboard = -1;

        // (character, key, with shift) of a US keyboard, unshifted keys first.
        internal static readonly List<(char c, Keycode code, bool shift)> Keys = Build();

        KeyCharacterMap()
        {
        }

        static List<(char c, Keycode code, bool shift)> Build()
        {
            List<(char c, Keycode code, bool shift)> keys = new List<(char, Keycode, bool)>();
            for (int i = 0; i < 26; i++)
            {
                keys.Add(((char)('a' + i), Keycode.A + i, false));
            }
            for (int i = 0; i < 10; i++)
            {
                keys.Add(((char)('0' + i), Keycode.Num0 + i, false));
            }
            string plain = " \t\n,.`-=[]\\;'/@+*#";
            Keycode[] plainKeys = { Keycode.Space, Keycode.Tab, Keycode.Enter, Keycode.Comma, Keycode.Period, Keycode.Grave, Keycode.Minus, Keycode.Equals,
                Keycode.LeftBracket, Keycode.RightBracket, Keycode.Backslash, Keycode.Semicolon, Keycode.Apostrophe, Keycode.Slash, Keycode.At, Keycode.Plus,
                Keycode.Star, Keycode.Pound };
            for (int i = 0; i < plain.Length; i++)
            {
                keys.Add((plain[i], plainKeys[i], false));
            }
            for (int i = 0; i < 26; i++)
            {
                keys.Add(((char)('A' + i), Keycode.A + i, true));
            }
            string shifted = ")!@#$%^&*(<>~_+{}|:\"?";
            Keycode[] shiftedKeys = { Keycode.Num0, Keycode.Num1, Keycode.Num2, Keycode.Num3, Keycode.Num4, Keycode.Num5, Keycode.Num6, Keycode.Num7,
                Keycode.Num8, Keycode.Num9, Keycode.Comma, Keycode.Period, Keycode.Grave, Keycode.Minus, Keycode.Equals, Keycode.LeftBracket,
                Keycode.RightBracket, Keycode.Backslash, Keycode.Semicolon, Keycode.Apostrophe, Keycode.Slash };
            for (int i = 0; i < shifted.Length; i++)
            {
                keys.Add((shifted[i], shiftedKeys[i], true));
            }
            return keys;
        }

        /// <summary>
        /// deviceId is ignored: every id gives the same US map, unlike Android, which loads the
        /// character map of that input device.
        /// </summary>
        public static KeyCharacterMap Load(int deviceId)
        {
            return new KeyCharacterMap();
        }

        // The key events that type the characters (Shift pressed around shifted ones); null when a character has no key.
        public KeyEvent[] GetEvents(char[] chars)
        {
            List<KeyEvent> events = new List<KeyEvent>();
            foreach (char c in chars)
            {
                int i = Keys.FindIndex(k => k.c == c);
                if (i < 0)
                {
                    return null;
                }
                MetaKeyStates meta = Keys[i].shift ? MetaKeyStates.ShiftOn | MetaKeyStates.ShiftLeftOn : MetaKeyStates.None;
                if (Keys[i].shift)
                {
                    events.Add(new KeyEvent(0, 0, KeyEventActions.Down, Keycode.ShiftLeft, 0, meta));
                }
                events.Add(new KeyEvent(0, 0, KeyEventActions.Down, Keys[i].code, 0, meta));
                events.Add(new KeyEvent(0, 0, KeyEventActions.Up, Keys[i].code, 0, meta));
                if (Keys[i].shift)
                {
                    events.Add(new KeyEvent(0, 0, KeyEventActions.Up, Keycode.ShiftLeft, 0, MetaKeyStates.None));
                }
            }
            return events.ToArray();
        }
    }
}
