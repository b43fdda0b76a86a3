using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Creed_Arena.Menus
{
    /// <summary>
    /// Edge detection over the four pads, the keyboard and the mouse. Each instance keeps its
    /// own previous state, so calling UpdateControls again swallows a press that is still down.
    /// </summary>
    public class SelectorControl
    {
        protected CreedArena game;
        protected CreedArena q { get { return game; } }

        GamePadState[] pads = new GamePadState[4], oldPads = new GamePadState[4];
        KeyboardState keys, oldKeys;
        MouseState mouse, oldMouse;

        public SelectorControl(CreedArena game)
        {
            this.game = game;
        }

        public void UpdateControls()
        {
            for (int i = 0; i < 4; i++)
            {
                oldPads[i] = pads[i];
                pads[i] = GamePad.GetState((PlayerIndex)i);
            }
            oldKeys = keys;
            keys = game.KeyboardState;
            oldMouse = mouse;
            mouse = Mouse.GetState();
        }

        /// <summary>
        /// The first pad on which b went down since the last update, or -1.
        /// </summary>
        public int WhoJustPressed(Buttons b)
        {
            for (int i = 0; i < 4; i++)
                if (pads[i].IsButtonDown(b) && !oldPads[i].IsButtonDown(b))
                    return i;
            return -1;
        }

        public bool JustPressed(Buttons b)
        {
            return WhoJustPressed(b) != -1;
        }

        public bool JustPressed(Keys k)
        {
            return keys.IsKeyDown(k) && !oldKeys.IsKeyDown(k);
        }

        public bool JustClicked(bool left)
        {
            if (left)
                return mouse.LeftButton == ButtonState.Pressed && oldMouse.LeftButton != ButtonState.Pressed;
            return mouse.RightButton == ButtonState.Pressed && oldMouse.RightButton != ButtonState.Pressed;
        }

        // Pad only: the callers test the arrow keys themselves.
        public bool JustPressedLeft()
        {
            return JustPressed(Buttons.DPadLeft) || JustPressed(Buttons.LeftThumbstickLeft);
        }

        public bool JustPressedRight()
        {
            return JustPressed(Buttons.DPadRight) || JustPressed(Buttons.LeftThumbstickRight);
        }

        public bool IsPressedUp()
        {
            return keys.IsKeyDown(Keys.Up) || IsHeld(Buttons.DPadUp) || IsHeld(Buttons.LeftThumbstickUp);
        }

        public bool IsPressedDown()
        {
            return keys.IsKeyDown(Keys.Down) || IsHeld(Buttons.DPadDown) || IsHeld(Buttons.LeftThumbstickDown);
        }

        bool IsHeld(Buttons b)
        {
            for (int i = 0; i < 4; i++)
                if (pads[i].IsButtonDown(b))
                    return true;
            return false;
        }
    }
}
