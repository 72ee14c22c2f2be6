/*
 * Checks the rules on a bare DashModel with caves written inline, without graphics or input. Every
 * cave needs 1 diamond at level 1 and 2 at level 2, scoring 10 a diamond and 15 beyond the target,
 * with timers of 99 and 88. ticks runs whole ticks of 8 frames, setting the direction on each
 * tick's first frame, where moveDash takes it.
 */
using System.Linq;
using DashMapLib;
using Microsoft.Xna.Framework;
using Xunit;

namespace DrDash.Tests
{
    public class RuleTests
    {
        // A game on the given caves, past the uncovering and into play.
        private static DashModel play(params string[] maps)
        {
            DashModel model = new DashModel();
            model.maps = maps.Select(map => new MapData { Map = map, ReqDiamonds1 = 1, ReqDiamonds2 = 2, DiamondValue = 10, BonusDiamondValue = 15, Timer1 = 99, Timer2 = 88 }).ToArray();
            model.startGame(false);
            while (model.gameMode != model.playMode)
                model.update();
            return model;
        }

        private static void ticks(DashModel model, int n, Direction direction = Direction.None)
        {
            for (int i = 0; i < n * 8; i++)
            {
                // play leaves frame at 0, so i % 8 == 0 falls just before each tick frame.
                if (i % 8 == 0)
                    model.dashDirection = direction;
                model.update();
            }
        }

        [Fact]
        public void diamondsScoreAndOpenTheExitToTheNextCave()
        {
            DashModel model = play("WWWWWW\nWPXddW\nWWWWWW", "WWWWW\nWXdPW\nWWWWW");
            // Player at (2,1): the exit at (1,1) is closed with no diamonds, so this step is
            // blocked; two steps right collect 10 then 15, and three left return through the open
            // exit, adding the 99 left on the timer.
            ticks(model, 1, Direction.Left);
            Assert.Equal(new Point(2, 1), model.dash.position);
            ticks(model, 2, Direction.Right);
            Assert.Equal(25, model.score);
            ticks(model, 3, Direction.Left);
            Assert.Equal(2, model.currentMapNumber);
            Assert.Equal(25 + 99, model.score);
            while (model.gameMode != model.playMode)
                model.update();
            // On the second cave the player takes the diamond and then the exit; as the last cave,
            // it wraps to the first at level 2.
            ticks(model, 2, Direction.Right);
            Assert.Equal(1, model.currentMapNumber);
            Assert.Equal(2, model.level);
            Assert.Equal(2, model.reqDiamonds);
            Assert.Equal(88, model.mapTime);
        }

        [Fact]
        public void timeOutCostsALifeAndTheLastEndsTheGame()
        {
            DashModel model = play("WWWW\nWXPW\nWWWW");
            for (int lives = 2; lives >= 0; lives--)
            {
                while (model.gameMode != model.playMode)
                    model.update();
                // With one second left, the next 60-frame mark kills the player, and the 90-frame
                // countdown loads the cave again or, on the last life, ends the game.
                model.mapTime = 1;
                while (model.gameMode == model.playMode)
                    model.update();
                Assert.Equal(lives, model.dashLives);
            }
            Assert.Equal(model.splashMode, model.gameMode);
        }

        [Fact]
        public void rocksFallRollOffRocksNotDirtAndCrushThePlayer()
        {
            DashModel model = play("WWWWWWWWWW\nW r     rW\nW r      W\nW .      W\nW       XW\nWWWWWWWWPW");
            // The upper left rock rolls off the rock below to (1,1) and falls to (1,4), while the
            // one on dirt stays at (2,2); the right rock falls onto the player, and the blast also
            // takes that rock.
            ticks(model, 5);
            Assert.Contains(model.rocks, r => r.position == new Point(1, 4));
            Assert.Contains(model.rocks, r => r.position == new Point(2, 2));
            Assert.Equal(2, model.rocks.Count);
            ticks(model, 12);
            Assert.Equal(2, model.dashLives);
        }

        [Fact]
        public void butterfliesExplodeIntoDiamondsFirefliesIntoSpace()
        {
            DashModel model = play("WWWWWWWWW\nWrwwrWXPW\nW ww WWWW\nW ww W\nWBwwqW\nWWWWWW");
            int wallos = model.wallos.Count;
            ticks(model, 2);
            // By the second tick falling rocks have blown up the butterfly and the firefly; each
            // blast covers the six cells not in an outer wall.
            Assert.Equal(6, model.dexplosions.Count(e => e.position.X < 3));
            Assert.Equal(6, model.explosions.Count(e => e.position.X > 2));
            // After four ticks the explosions end and each diamond blast leaves a diamond; the
            // inner w walls are gone but the outer W ones stay.
            ticks(model, 8);
            Assert.Empty(model.fireflies.Concat(model.butterflies).Concat(model.explosions).Concat(model.dexplosions));
            Assert.Equal(6, model.diamonds.Count);
            Assert.Equal(wallos, model.wallos.Count);
        }

        [Fact]
        public void enclosedAmoebaTurnsIntoDiamonds()
        {
            DashModel model = play("WWWWWW\nWaWXPW\nWWWWWW");
            // Walled in on all sides, the amoeba has no room to grow and becomes a diamond on the
            // first tick.
            ticks(model, 1);
            Assert.Empty(model.amoebas);
            Assert.Contains(model.diamonds, d => d.position == new Point(1, 1));
        }

        [Fact]
        public void enemyNextToThePlayerKillsIt()
        {
            DashModel model = play("WWWWW\nWXqPW\nWWWWW");
            // The firefly's first tick finds the player beside it and its blast catches the
            // player; twelve ticks outlast the 90-frame countdown.
            ticks(model, 12);
            Assert.Equal(2, model.dashLives);
        }

        [Fact]
        public void pathFinderGoesAroundWallsAndFailsWhenWalledOff()
        {
            // The w column at x 3 forces the path down to row 3 and back, 7 steps in all; the
            // diamond at (7,1) is closed in by outer walls.
            DashModel model = play("WWWWWWWWW\nWX w PWdW\nW  w  WWW\nW     W\nWWWWWWW");
            PathFinder finder = new PathFinder();
            Assert.True(finder.find(model, new Point(1, 1), new Point(4, 1)));
            Assert.Equal(Enumerable.Range(0, 8), finder.pathsolution.Select(e => e.g));
            Assert.Equal(new Point(4, 1), finder.pathsolution.Last().position);
            Assert.False(finder.find(model, new Point(1, 1), new Point(7, 1)));
            Assert.Empty(finder.pathsolution);
        }
    }
}
