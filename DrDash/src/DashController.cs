/*
 * Turns keyboard and first game pad state into game commands once a frame: Escape or Back leaves
 * the current game or, on the splash screen, the program; S or Start and D or B start a normal or
 * demo game; F1 toggles the debug flag; and the arrows or D-pad set the model's pending direction.
 * A press is counted only when the previous call saw that key or button up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DrDash
{
    class DashController
    {
        private DashModel model;
        private Game xnagame;
        private KeyboardState keys, lastKeys;
        private GamePadState pad, lastPad;
        /// <summary>
        /// Indexed by the Direction value, so both arrays keep the enum's order.
        /// </summary>
        private Keys[] arrowKeys = { Keys.Up, Keys.Right, Keys.Down, Keys.Left };
        private Buttons[] padButtons = { Buttons.DPadUp, Buttons.DPadRight, Buttons.DPadDown, Buttons.DPadLeft };

        public bool debug;

        public DashController(DashModel model, Game xnagame)
        {
            this.model = model;
            this.xnagame = xnagame;
        }

        public void update(KeyboardState keys, GamePadState pad)
        {
            this.keys = keys;
            this.pad = pad;

            if (keys.IsKeyDown(Keys.F1) && lastKeys.IsKeyUp(Keys.F1))
                debug = !debug;

            if (pressed(Keys.Escape, Buttons.Back))
            {
                if (model.gameMode == model.splashMode)
                    xnagame.Exit();
                else
                    model.endGame();
            }
            else if (pressed(Keys.S, Buttons.Start) && (model.gameMode == model.splashMode || model.demo))
                model.startGame(false);
            else if (pressed(Keys.D, Buttons.B) && model.gameMode == model.splashMode)
                model.startGame(true);

            // The model keeps the last direction asked for until its next tick takes it.
            for (int d = 0; d < 4; d++)
                if (keys.IsKeyDown(arrowKeys[d]) || pad.IsButtonDown(padButtons[d]))
                    model.dashDirection = (Direction)d;

            // Saved after every check, so a key held across frames counts as pressed only on its
            // first frame.
            lastKeys = keys;
            lastPad = pad;
        }

        private bool pressed(Keys key, Buttons button)
        {
            return (keys.IsKeyDown(key) && lastKeys.IsKeyUp(key)) || (pad.IsButtonDown(button) && lastPad.IsButtonUp(button));
        }
    }
}
