// Stand-in for XNA Game Studio 3.1, written for this project: keyboard and mouse from the
// application's WinForms messages; no game pad is connected.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The keys the project asks about, with their Windows virtual-key codes.
    /// </summary>
    public enum Keys
    {
        Left = 0x25,
        Up = 0x26,
        Right = 0x27,
        Down = 0x28,
        Escape = 0x1B,
        A = 0x41,
        C = 0x43,
        D = 0x44,
        K = 0x4B,
        S = 0x53,
        V = 0x56,
        W = 0x57,
        RightAlt = 0xA5
    }

    public enum ButtonState
    {
        Released,
        Pressed
    }

    /// <summary>
    /// No pad is connected here, so no button is ever down.
    /// </summary>
    public enum Buttons
    {
    }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> mPressedKeys;

        internal KeyboardState(HashSet<Keys> pressedKeys)
        {
            mPressedKeys = pressedKeys;
        }

        public bool IsKeyDown(Keys key)
        {
            return mPressedKeys != null && mPressedKeys.Contains(key);
        }
    }

    /// <summary>
    /// Follows the key messages of every window of the application through a message filter.
    /// </summary>
    public static class Keyboard
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;
        private const int VK_MENU = 0x12;

        private static readonly HashSet<Keys> sPressedKeys = new HashSet<Keys>();
        private static KeyFilter sFilter;

        public static KeyboardState GetState()
        {
            lock (sPressedKeys)
                return new KeyboardState(new HashSet<Keys>(sPressedKeys));
        }

        /// <summary>
        /// A new game starts with no key down.
        /// </summary>
        internal static void Listen()
        {
            lock (sPressedKeys)
                sPressedKeys.Clear();
            if (sFilter != null)
                return;
            sFilter = new KeyFilter();
            Application.AddMessageFilter(sFilter);
        }

        private class KeyFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYDOWN && m.Msg != WM_SYSKEYUP)
                    return false;

                Keys key = (Keys)(m.WParam.ToInt64() & 0xFF);
                // Windows reports either Alt key as VK_MENU; the right one carries the extended
                // flag (bit 24).
                if ((int)key == VK_MENU)
                    key = (m.LParam.ToInt64() & 0x1000000) != 0 ? Keys.RightAlt : (Keys)0xA4;

                lock (sPressedKeys)
                {
                    if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
                        sPressedKeys.Add(key);
                    else
                        sPressedKeys.Remove(key);
                }
                return false;
            }
        }
    }

    public struct MouseState
    {
        private readonly int mX;
        private readonly int mY;
        private readonly MouseButtons mButtons;

        internal MouseState(int x, int y, MouseButtons buttons)
        {
            mX = x;
            mY = y;
            mButtons = buttons;
        }

        public int X
        {
            get { return mX; }
        }

        public int Y
        {
            get { return mY; }
        }

        public ButtonState LeftButton
        {
            get { return Of(MouseButtons.Left); }
        }

        public ButtonState RightButton
        {
            get { return Of(MouseButtons.Right); }
        }

        public ButtonState MiddleButton
        {
            get { return Of(MouseButtons.Middle); }
        }

        private ButtonState Of(MouseButtons button)
        {
            return (mButtons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public static class Mouse
    {
        private static IntPtr sWindowHandle;

        /// <summary>
        /// The control whose client area the position is measured in.
        /// </summary>
        public static IntPtr WindowHandle
        {
            get { return sWindowHandle; }
            set { sWindowHandle = value; }
        }

        public static MouseState GetState()
        {
            Point position = Control.MousePosition;
            Control control = Control.FromHandle(sWindowHandle);
            if (control != null)
                position = control.PointToClient(position);
            return new MouseState(position.X, position.Y, Control.MouseButtons);
        }
    }

    public struct GamePadCapabilities
    {
        public bool IsConnected
        {
            get { return false; }
        }
    }

    public struct GamePadState
    {
        public bool IsButtonDown(Buttons button)
        {
            return false;
        }
    }

    public static class GamePad
    {
        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            return new GamePadCapabilities();
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return new GamePadState();
        }
    }
}
