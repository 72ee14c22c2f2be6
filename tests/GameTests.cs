/*
 * Drives the real game one frame at a time through RunOneFrame, feeding keys straight to the
 * controller and reading back the drawn screen. play returns the shared game to the splash screen,
 * starts a normal or demo game and waits until the cave is in play, so each test starts on a fresh
 * cave whatever ran before.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DrDash.Tests
{
    // The real game under Xvfb, one for all the tests: MonoGame's sound does not start twice in a process.
    [Collection("game")]
    public class GameTests
    {
        private static DashGame game = new DashGame();
        private static DashModel model => game.model;

        private static void run(int frames)
        {
            for (int i = 0; i < frames; i++)
                game.RunOneFrame();
        }

        /// <summary>
        /// The controller sees the key down against a released previous state, so it counts as a
        /// press; the frame's own update then reads the real, released keyboard.
        /// </summary>
        private static void press(Keys key)
        {
            game.controller.update(new KeyboardState(key), new GamePadState());
            run(1);
        }

        private static Color[] screen()
        {
            // Sized for a 960 by 624 back buffer.
            Color[] pixels = new Color[960 * 624];
            game.GraphicsDevice.GetBackBufferData(pixels);
            return pixels;
        }

        private static void play(Keys key)
        {
            // One frame first, so the game is initialized and its maps loaded before a game
            // starts.
            run(1);
            // Ending any game left by an earlier test puts it on the splash screen, where S and D
            // both start one.
            model.endGame();
            press(key);
            while (model.gameMode != model.playMode)
                run(1);
        }

        [Fact]
        public void startDrawsTheSplashScreen()
        {
            run(1);
            model.endGame();
            run(1);
            Assert.Contains(screen(), p => p != Color.Black);
            Assert.Equal(model.splashMode, model.gameMode);
        }

        [Fact]
        public void playMovesAndDigs()
        {
            play(Keys.S);
            Point start = model.dash.position;
            int dirts = model.dirts.Count;
            press(Keys.Right);
            run(8);
            Assert.Equal(start + new Point(1, 0), model.dash.position);
            Assert.Equal(dirts - 1, model.dirts.Count);
        }

        [Fact]
        public void caveLifeMovesRocksAndFireflies()
        {
            play(Keys.S);
            Point[] rocks = model.rocks.Select(o => o.position).ToArray();
            Point firefly = model.fireflies[0].position;
            // Sixteen frames cover two ticks.
            run(16);
            Assert.NotEqual(rocks, model.rocks.Select(o => o.position));
            Assert.NotEqual(firefly, model.fireflies[0].position);

            // An explosion that leaves diamonds is drawn with its own sprite.
            model.dexplosions.Add(new DObject(model.dash.position + new Point(1, 0), model.dexplosions));
            run(1);
            Assert.Contains(new Color(180, 250, 250), screen());
        }

        [Fact]
        public void demoCollectsADiamond()
        {
            play(Keys.D);
            // Gives the demo up to 600 frames to reach its first diamond.
            for (int i = 0; i < 600 && model.dashDiamonds == 0; i++)
                run(1);
            Assert.Equal(1, model.dashDiamonds);
            Assert.NotEmpty(model.pathFinder.pathelements);
        }

        [Fact]
        public void escapeQuitsAndF1TogglesDebug()
        {
            play(Keys.S);
            bool exited = false;
            game.Exiting += (sender, e) => exited = true;
            press(Keys.F1);
            Assert.True(game.controller.debug);
            press(Keys.Escape);
            Assert.Equal(model.splashMode, model.gameMode);
            Assert.False(exited);
            // Escape now arrives on the splash screen, so the controller asks the game to exit,
            // and Run carries that out.
            game.controller.update(new KeyboardState(Keys.Escape), new GamePadState());
            game.Run();
            Assert.True(exited);
        }
    }
}
