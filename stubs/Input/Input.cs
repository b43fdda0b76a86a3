// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Input keyboard, mouse and game pad (written from the game's call sites).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SD = System.Drawing;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 1 << 1, DPadLeft = 1 << 2, DPadRight = 1 << 3, Start = 1 << 4, Back = 1 << 5,
        LeftStick = 1 << 6, RightStick = 1 << 7, LeftShoulder = 1 << 8, RightShoulder = 1 << 9, BigButton = 1 << 11,
        A = 1 << 12, B = 1 << 13, X = 1 << 14, Y = 1 << 15,
        LeftThumbstickLeft = 1 << 21, RightTrigger = 1 << 22, LeftTrigger = 1 << 23,
        RightThumbstickUp = 1 << 24, RightThumbstickDown = 1 << 25, RightThumbstickRight = 1 << 26, RightThumbstickLeft = 1 << 27,
        LeftThumbstickUp = 1 << 28, LeftThumbstickDown = 1 << 29, LeftThumbstickRight = 1 << 30,
    }

    // The keys held down in the game's window, tracked from its KeyDown/KeyUp events.
    public static class Keyboard
    {
        static readonly HashSet<Keys> down = new HashSet<Keys>();

        public static KeyboardState GetState() { lock (down) return new KeyboardState(new List<Keys>(down).ToArray()); }
        public static KeyboardState GetState(PlayerIndex playerIndex) { return GetState(); }

        internal static void Attach(Form form)
        {
            lock (down) down.Clear();
            form.KeyDown += (s, e) => { Keys k = Map(e.KeyCode); if (k != Keys.None) lock (down) down.Add(k); e.Handled = true; };
            form.KeyUp += (s, e) => { Keys k = Map(e.KeyCode); lock (down) { down.Remove(k); if (e.KeyCode == System.Windows.Forms.Keys.ShiftKey) down.Remove(Keys.RightShift); } };
            form.Deactivate += (s, e) => { lock (down) down.Clear(); };
        }

        // Forms reports Shift, Control and Alt without their side; XNA names the left key.
        static Keys Map(System.Windows.Forms.Keys k)
        {
            switch (k)
            {
                case System.Windows.Forms.Keys.ShiftKey: return Keys.LeftShift;
                case System.Windows.Forms.Keys.ControlKey: return Keys.LeftControl;
                case System.Windows.Forms.Keys.Menu: return Keys.LeftAlt;
                case System.Windows.Forms.Keys.Return: return Keys.Enter;
            }
            int v = (int)(k & System.Windows.Forms.Keys.KeyCode);
            return v > 0 && v < 256 ? (Keys)v : Keys.None;
        }
    }

    public struct KeyboardState
    {
        readonly Keys[] pressed;
        public KeyboardState(params Keys[] keys) { pressed = keys == null ? new Keys[0] : (Keys[])keys.Clone(); }
        public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
        public Keys[] GetPressedKeys() { return pressed == null ? new Keys[0] : (Keys[])pressed.Clone(); }
        public ButtonState this[Keys key] { get { return IsKeyDown(key) ? ButtonState.Pressed : ButtonState.Released; } }
    }

    // The pointer and buttons in the game's window, tracked from its mouse events (client coordinates).
    public static class Mouse
    {
        static Form window;
        static int x, y, wheel;
        static MouseButtons buttons;

        public static IntPtr WindowHandle { get { return window == null ? IntPtr.Zero : window.Handle; } set { } }

        public static MouseState GetState()
        {
            lock (typeof(Mouse))
                return new MouseState(x, y, wheel, Btn(MouseButtons.Left), Btn(MouseButtons.Middle), Btn(MouseButtons.Right), Btn(MouseButtons.XButton1), Btn(MouseButtons.XButton2));
        }
        static ButtonState Btn(MouseButtons b) { return (buttons & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }

        public static void SetPosition(int x, int y)
        {
            lock (typeof(Mouse)) { Mouse.x = x; Mouse.y = y; }
            if (window != null && !window.IsDisposed)
                try { Cursor.Position = window.PointToScreen(new SD.Point(x, y)); } catch (Exception) { }
        }

        internal static void Attach(Form form)
        {
            window = form;
            lock (typeof(Mouse)) buttons = MouseButtons.None;
            form.MouseMove += (s, e) => { lock (typeof(Mouse)) { x = e.X; y = e.Y; } };
            form.MouseDown += (s, e) => { lock (typeof(Mouse)) { x = e.X; y = e.Y; buttons |= e.Button; } };
            form.MouseUp += (s, e) => { lock (typeof(Mouse)) { x = e.X; y = e.Y; buttons &= ~e.Button; } };
            form.MouseWheel += (s, e) => { lock (typeof(Mouse)) wheel += e.Delta; };
            form.Deactivate += (s, e) => { lock (typeof(Mouse)) buttons = MouseButtons.None; };
        }
    }

    public struct MouseState
    {
        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2) : this()
        {
            X = x; Y = y; ScrollWheelValue = scrollWheel; LeftButton = leftButton; MiddleButton = middleButton; RightButton = rightButton; XButton1 = xButton1; XButton2 = xButton2;
        }
        public int X { get; private set; }
        public int Y { get; private set; }
        public int ScrollWheelValue { get; private set; }
        public ButtonState LeftButton { get; private set; }
        public ButtonState MiddleButton { get; private set; }
        public ButtonState RightButton { get; private set; }
        public ButtonState XButton1 { get; private set; }
        public ButtonState XButton2 { get; private set; }
    }

    // No pad is ever connected: every button is released and the sticks and triggers are at rest.
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { return false; }
    }

    public struct GamePadState
    {
        Buttons down;
        public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, GamePadButtons buttons, GamePadDPad dPad) : this()
        {
            ThumbSticks = thumbSticks; Triggers = triggers; Buttons = buttons; DPad = dPad; IsConnected = true;
            down = buttons.Pressed;
            if (dPad.Up == ButtonState.Pressed) down |= Input.Buttons.DPadUp;
            if (dPad.Down == ButtonState.Pressed) down |= Input.Buttons.DPadDown;
            if (dPad.Left == ButtonState.Pressed) down |= Input.Buttons.DPadLeft;
            if (dPad.Right == ButtonState.Pressed) down |= Input.Buttons.DPadRight;
            Vector2 l = thumbSticks.Left, r = thumbSticks.Right;
            if (l.X < -0.5f) down |= Input.Buttons.LeftThumbstickLeft;
            if (l.X > 0.5f) down |= Input.Buttons.LeftThumbstickRight;
            if (l.Y > 0.5f) down |= Input.Buttons.LeftThumbstickUp;
            if (l.Y < -0.5f) down |= Input.Buttons.LeftThumbstickDown;
            if (r.X < -0.5f) down |= Input.Buttons.RightThumbstickLeft;
            if (r.X > 0.5f) down |= Input.Buttons.RightThumbstickRight;
            if (r.Y > 0.5f) down |= Input.Buttons.RightThumbstickUp;
            if (r.Y < -0.5f) down |= Input.Buttons.RightThumbstickDown;
            if (triggers.Left > 0.5f) down |= Input.Buttons.LeftTrigger;
            if (triggers.Right > 0.5f) down |= Input.Buttons.RightTrigger;
        }
        public bool IsConnected { get; private set; }
        public int PacketNumber { get { return 0; } }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }
        public bool IsButtonDown(Buttons button) { return (down & button) == button && button != 0; }
        public bool IsButtonUp(Buttons button) { return !IsButtonDown(button); }
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick) : this() { Left = leftThumbstick; Right = rightThumbstick; }
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public GamePadTriggers(float leftTrigger, float rightTrigger) : this() { Left = leftTrigger; Right = rightTrigger; }
        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadButtons
    {
        internal readonly Buttons Pressed;
        public GamePadButtons(Buttons buttons) { Pressed = buttons; }
        ButtonState Get(Buttons b) { return (Pressed & b) != 0 ? ButtonState.Pressed : ButtonState.Released; }
        public ButtonState A { get { return Get(Input.Buttons.A); } }
        public ButtonState B { get { return Get(Input.Buttons.B); } }
        public ButtonState X { get { return Get(Input.Buttons.X); } }
        public ButtonState Y { get { return Get(Input.Buttons.Y); } }
        public ButtonState Back { get { return Get(Input.Buttons.Back); } }
        public ButtonState Start { get { return Get(Input.Buttons.Start); } }
        public ButtonState LeftShoulder { get { return Get(Input.Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Get(Input.Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Get(Input.Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Get(Input.Buttons.RightStick); } }
        public ButtonState BigButton { get { return Get(Input.Buttons.BigButton); } }
    }

    public struct GamePadDPad
    {
        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue) : this() { Up = upValue; Down = downValue; Left = leftValue; Right = rightValue; }
        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    // The game names this namespace in using directives only.
    internal static class TouchPlaceholder { }
}
