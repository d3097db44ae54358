/*
 * Polls the keyboard and four gamepads and keeps the previous poll next to the current one.
 * Queries can therefore report both whether something is held and whether it went down since the
 * last poll. Update must run once per frame before any query. A second call in the same frame
 * makes the old and new states equal, so the GotPressed methods return false.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace XNBase.Base
{
    public class XNInput
    {
        protected KeyboardState mOldKeyboardState;
        protected KeyboardState mKeyboardState;

        /// <summary>
        /// Indexed by player number 0 to 3; any other number makes the accessors throw an
        /// IndexOutOfRangeException.
        /// </summary>
        protected GamePadState[] mOldGamepadStates = new GamePadState[4];
        protected GamePadState[] mGamepadStates = new GamePadState[4];

        public XNInput()
        {
        }

        public void Update()
        {
            // The current state is shifted to old before polling, which is what the edge queries
            // compare against.
            mOldKeyboardState = mKeyboardState;
            mKeyboardState = Keyboard.GetState();

            for (int i = 0; i < 4; i++)
            {
                PlayerIndex playerIndex = PlayerIndex.One;
                switch (i)
                {
                    case 0: playerIndex = PlayerIndex.One; break;
                    case 1: playerIndex = PlayerIndex.Two; break;
                    case 2: playerIndex = PlayerIndex.Three; break;
                    case 3: playerIndex = PlayerIndex.Four; break;
                }

                mOldGamepadStates[i] = mGamepadStates[i];
                // A pad that is not connected reports no button down.
                if (GamePad.GetCapabilities(playerIndex).IsConnected)
                    mGamepadStates[i] = GamePad.GetState(playerIndex);
                else
                    mGamepadStates[i] = new GamePadState();
            }
        }

        public GamePadState GetGamepadState(int playerNum)
        {
            return mGamepadStates[playerNum];
        }

        public bool IsButtonPressed(int playerNum, Buttons button)
        {
            return mGamepadStates[playerNum].IsButtonDown(button);
        }

        /// <summary>
        /// True only on the poll where the button changed from up to down; holding it yields false
        /// on later frames.
        /// </summary>
        public bool ButtonGotPressed(int playerNum, Buttons button)
        {
            return (mGamepadStates[playerNum].IsButtonDown(button) && !(mOldGamepadStates[playerNum].IsButtonDown(button)));
        }

        public bool IsKeyPressed(Keys key)
        {
            return mKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// True only on the poll where the key went down.
        /// </summary>
        public bool KeyGotPressed(Keys key)
        {
            return (mKeyboardState.IsKeyDown(key) && !(mOldKeyboardState.IsKeyDown(key)));
        }
    }
}
