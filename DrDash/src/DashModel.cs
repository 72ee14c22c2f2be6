/*
 * Plays the cave rules on a grid in which each cell holds at most one DObject, each also kept in
 * the list for its kind. loadMap parses a cave's text into grid and lists; update runs once a
 * frame, first uncovering the cave, then flashing the player, then in play calling tick every
 * eighth frame to move the player, drop rocks and diamonds, crawl enemies and grow amoeba, with
 * animate sliding objects between ticks. A death starts a countdown to losing a life; sounds go to
 * the registered observers, and the demo steers the player with PathFinder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using DashMapLib;

namespace DrDash
{
    class DashModel
    {
        /// <summary>
        /// Game modes, in the order a cave goes through them after the splash screen.
        /// </summary>
        public readonly int splashMode = 0, mapResolveMode = 1, dashResolveMode = 2, playMode = 3;
        public int gameMode;
        public bool demo;

        public MapData[] maps;
        public MapData currentMap;
        /// <summary>
        /// currentMapNumber counts from 1; level runs from 1 to 5 and picks which of a map's five
        /// diamond targets and timers apply.
        /// </summary>
        public int currentMapNumber, level, dashLives, dashDiamonds, reqDiamonds, mapTime, score;
        /// <summary>
        /// Cave size in cells, and in pixels at 48 pixels a cell.
        /// </summary>
        public int mapsizex, mapsizey, mapsizepx, mapsizepy;

        public DObject dash, exit;
        public List<DObject> wallos = new List<DObject>(), wallis = new List<DObject>(), dirts = new List<DObject>(),
            rocks = new List<DObject>(), amoebas = new List<DObject>(), fireflies = new List<DObject>(),
            butterflies = new List<DObject>(), diamonds = new List<DObject>(), explosions = new List<DObject>(),
            dexplosions = new List<DObject>();
        // The map characters of the lists, in the same order.
        private string kinds = "Ww.raqBd";
        /// <summary>
        /// Same order as kinds for the first eight; explosions and dexplosions have no map
        /// character.
        /// </summary>
        private List<DObject>[] lists;

        /// <summary>
        /// pathFinder holds the demo's search toward its current target, nextPathFinder the search
        /// from that target to the diamond after it.
        /// </summary>
        public PathFinder pathFinder, nextPathFinder;
        public DObject demoTargetObject, nextDemoTargetObject;

        // Set by the controller, taken by the next tick.
        public Direction dashDirection = Direction.None;
        /// <summary>
        /// Indexed by Direction, so steps[(int)d] is one cell that way and None stays put.
        /// </summary>
        public static readonly Point[] steps = { new Point(0, -1), new Point(1, 0), new Point(0, 1), new Point(-1, 0), Point.Zero };

        private const int tickFrames = 8;
        /// <summary>
        /// frame counts from each mode change; deadFrames counts down from a death to the loss of
        /// the life.
        /// </summary>
        private int frame, deadFrames;
        /// <summary>
        /// add, remove and move keep this grid and the kind lists in step.
        /// </summary>
        private DObject[,] grid;
        private bool[,] masked;
        /// <summary>
        /// Cells still hidden, in the order they are uncovered.
        /// </summary>
        private List<Point> covered;
        private List<DashObserver> observers = new List<DashObserver>();
        private Random random = new Random();

        public DashModel()
        {
            // Must keep the order of kinds, which loadMap indexes it with.
            lists = new[] { wallos, wallis, dirts, rocks, amoebas, fireflies, butterflies, diamonds, explosions, dexplosions };
            gameMode = splashMode;
            resetPaths();
        }

        public void registerObserver(DashObserver observer)
        {
            observers.Add(observer);
        }

        private void playSound(Sound sound)
        {
            foreach (DashObserver observer in observers)
                observer.playSound(sound);
        }

        public bool isMasked(Point p)
        {
            return masked[p.X, p.Y];
        }

        public void startGame(bool demo)
        {
            this.demo = demo;
            dashLives = 3;
            score = 0;
            level = 1;
            currentMapNumber = 1;
            loadMap();
        }

        public void endGame()
        {
            gameMode = splashMode;
            demo = false;
            resetPaths();
        }

        private void resetPaths()
        {
            pathFinder = new PathFinder();
            nextPathFinder = new PathFinder();
            demoTargetObject = nextDemoTargetObject = null;
        }

        private void loadMap()
        {
            currentMap = maps[currentMapNumber - 1];
            // Carriage returns are stripped so rows split the same for either line ending.
            string[] rows = currentMap.Map.Replace("\r", "").Split('\n');
            mapsizey = rows.Length;
            // The widest row sets the width; shorter rows read as spaces beyond their end, leaving
            // those cells empty.
            mapsizex = rows.Max(row => row.Length);
            mapsizepx = mapsizex * 48;
            mapsizepy = mapsizey * 48;
            grid = new DObject[mapsizex, mapsizey];
            masked = new bool[mapsizex, mapsizey];
            covered = new List<Point>();
            foreach (List<DObject> list in lists)
                list.Clear();

            for (int y = 0; y < mapsizey; y++)
                for (int x = 0; x < mapsizex; x++)
                {
                    Point p = new Point(x, y);
                    masked[x, y] = true;
                    covered.Add(p);
                    char c = x < rows[y].Length ? rows[y][x] : ' ';
                    int kind = kinds.IndexOf(c);
                    // Every object from kinds starts facing Left, which decides where fireflies
                    // and butterflies first turn.
                    if (kind >= 0)
                        add(lists[kind], p).direction = Direction.Left;
                    else if (c == 'X')
                        dash = add(null, p);
                    else if (c == 'P')
                        exit = add(null, p);
                }
            // Random sort keys shuffle the uncovering order.
            covered = covered.OrderBy(p => random.Next()).ToList();

            MapData m = currentMap;
            // level selects target and timer, e.g. level 2 uses ReqDiamonds2 and Timer2.
            reqDiamonds = new[] { m.ReqDiamonds1, m.ReqDiamonds2, m.ReqDiamonds3, m.ReqDiamonds4, m.ReqDiamonds5 }[level - 1];
            mapTime = new[] { m.Timer1, m.Timer2, m.Timer3, m.Timer4, m.Timer5 }[level - 1];
            dashDiamonds = frame = deadFrames = 0;
            dashDirection = Direction.None;
            gameMode = mapResolveMode;
            resetPaths();
        }

        private void nextMap()
        {
            // After the last cave play wraps to the first one level higher, e.g. with two caves
            // map 2 leads to map 1 at level 2; level stops at 5.
            if (currentMapNumber == maps.Length)
            {
                currentMapNumber = 1;
                level = Math.Min(level + 1, 5);
            }
            else
                currentMapNumber++;
            loadMap();
        }

        /// <summary>
        /// Runs once a frame: uncovers the cave, flashes the entrance, then plays, stepping the cave
        /// every tickFrames frames and sliding and animating the objects between steps.
        /// </summary>
        public void update()
        {
            frame++;
            if (gameMode == mapResolveMode)
            {
                // Uncovers mapsizex * mapsizey / 60 + 1 cells a frame, since the bound is
                // inclusive: a 40 by 22 cave has 880 cells, so 15 a frame and about 59 frames in
                // all.
                for (int i = 0; i <= mapsizex * mapsizey / 60 && covered.Count > 0; i++)
                {
                    masked[covered[0].X, covered[0].Y] = false;
                    covered.RemoveAt(0);
                }
                if (covered.Count == 0)
                {
                    gameMode = dashResolveMode;
                    frame = 0;
                }
            }
            else if (gameMode == dashResolveMode)
            {
                // Integer division makes the player blink between phase 0 and 1 every 8 frames,
                // four times over the 64 frames.
                dash.visphase = frame / 8 % 2;
                if (frame == 64)
                {
                    gameMode = playMode;
                    frame = 0;
                }
            }
            else if (gameMode == playMode)
            {
                // frame is 0 on entering play, so the first tick runs on the first play frame and
                // then on frames 9, 17 and so on.
                if (frame % tickFrames == 1)
                    tick();
                // tick may have left play by reaching the exit, so the new cave gets no timer or
                // animation this frame.
                if (gameMode != playMode)
                    return;
                // The timer drops once every 60 frames and stops at zero, where it kills the
                // player; a cave whose timer starts at zero never times out.
                if (frame % 60 == 0 && mapTime > 0 && --mapTime == 0)
                    die();
                // The dying player stays on screen, animated, until the countdown ends and a life
                // is lost.
                if (deadFrames > 0 && --deadFrames == 0)
                    loseLife();
                else
                    animate();
            }
        }

        private void animate()
        {
            // t runs from 0 on a tick frame to 1 seven frames later, e.g. frame 9 gives 0 and
            // frame 16 gives 7 / 7 = 1, so each object reaches its cell just before the next tick.
            float t = (frame - 1) % tickFrames / (tickFrames - 1f);
            foreach (DObject o in all())
                o.drawPosition = Vector2.Lerp(o.lastposition.ToVector2(), o.position.ToVector2(), t) * 48;
            // These loop through four phases at an eighth of a phase a frame, 32 frames a cycle.
            foreach (DObject o in amoebas.Concat(fireflies).Concat(butterflies).Concat(diamonds))
                o.visphase = (o.visphase + 0.125f) % 4;
            // The player animates only in a tick where it was asked to move.
            if (dash.direction != Direction.None)
                dash.visphase = (dash.visphase + 0.25f) % 4;
            // The exit blinks once enough diamonds are held.
            exit.visphase = dashDiamonds >= reqDiamonds ? frame / 8 % 2 : 0;
        }

        private IEnumerable<DObject> all()
        {
            return lists.SelectMany(list => list).Append(dash).Append(exit);
        }

        private void die()
        {
            // Only the first death starts the 90-frame countdown; later hits while dying change
            // nothing.
            if (deadFrames == 0)
                deadFrames = 90;
        }

        private void loseLife()
        {
            // Losing the last life returns to the splash screen; otherwise the same cave starts
            // over.
            if (--dashLives == 0)
                endGame();
            else
                loadMap();
        }

        private DObject at(Point p)
        {
            return grid[p.X, p.Y];
        }

        /// <summary>
        /// The object replaces whatever the grid cell held, so callers remove an occupant first.
        /// Player and exit are passed a null list and live in the grid only.
        /// </summary>
        private DObject add(List<DObject> list, Point p)
        {
            DObject o = new DObject(p, list);
            list?.Add(o);
            grid[p.X, p.Y] = o;
            return o;
        }

        private void remove(DObject o)
        {
            // o.list is left set, so callers can still test the removed object's kind.
            o.list?.Remove(o);
            grid[o.position.X, o.position.Y] = null;
        }

        /// <summary>
        /// The target cell is overwritten, so it must be empty or its occupant already removed.
        /// </summary>
        private void move(DObject o, Point p)
        {
            grid[o.position.X, o.position.Y] = null;
            o.position = p;
            grid[p.X, p.Y] = o;
        }

        private void tick()
        {
            // This snapshot drives both the sliding in animate and the check that skips objects
            // already moved this tick.
            foreach (DObject o in all())
                o.lastposition = o.position;

            // Copied, because finishing explosions change the lists. Each explosion lives four
            // ticks; one that leaves diamonds puts a diamond in its cell.
            foreach (DObject e in explosions.Concat(dexplosions).ToList())
                if (++e.visphase >= 4)
                {
                    remove(e);
                    if (e.list == dexplosions)
                        add(diamonds, e.position);
                }

            // The demo writes dashDirection just before moveDash takes it, replacing any key
            // input.
            if (demo)
                demoStep();
            if (deadFrames == 0)
                moveDash();
            // Reaching the exit has already loaded the next cave, which must not be stepped.
            if (gameMode != playMode)
                return;

            // Bottom up, so a column falls together; what moved this tick is not moved again.
            for (int y = mapsizey - 1; y >= 0; y--)
                for (int x = 0; x < mapsizex; x++)
                {
                    DObject o = grid[x, y];
                    // A rock the player pushed this tick is skipped here, so it cannot also fall
                    // in the same tick.
                    if (o == null || o.position != o.lastposition)
                        continue;
                    if (o.list == rocks || o.list == diamonds)
                        fall(o);
                    else if (o.list == fireflies || o.list == butterflies)
                        crawl(o);
                }
            growAmoeba();
        }

        private void moveDash()
        {
            // Taking the direction clears it, so one press makes one step; the controller sets it
            // again each frame a key is held.
            Direction d = dashDirection;
            dashDirection = Direction.None;
            dash.direction = d;
            // Remembers the last sideways facing, which stays while moving up or down or standing.
            if (d == Direction.Left || d == Direction.Right)
                dash.lastxdirection = d;
            if (d == Direction.None)
                return;

            Point p = dash.position + steps[(int)d];
            Point behind = p + steps[(int)d];
            DObject o = at(p);
            // An empty cell takes the player straight to the move at the end.
            if (o == null)
            {
            }
            else if (o.list == dirts)
            {
                remove(o);
                playSound(Sound.Dirt);
            }
            else if (o.list == diamonds)
            {
                remove(o);
                // Diamonds up to the required count score DiamondValue, later ones
                // BonusDiamondValue: with a target of 1 and values 10 and 15, two diamonds give
                // 25.
                score += dashDiamonds < reqDiamonds ? currentMap.DiamondValue : currentMap.BonusDiamondValue;
                dashDiamonds++;
                playSound(Sound.Diamond);
            }
            else if (o.list == rocks && d != Direction.Up && d != Direction.Down && !o.falling && at(behind) == null)
            {
                move(o, behind);
                playSound(Sound.Slide);
            }
            else if (o == exit && dashDiamonds >= reqDiamonds)
            {
                // The time left is added to the score; the return skips the move, as the grid now
                // belongs to the next cave.
                score += mapTime;
                playSound(Sound.Point);
                nextMap();
                return;
            }
            else
                return;
            // Walls, rocks that cannot move, enemies and a closed exit have returned already, so
            // the player only moves into a cell it has cleared.
            move(dash, p);
        }

        private void fall(DObject o)
        {
            Point below = o.position + steps[(int)Direction.Down];
            DObject b = at(below);
            // Only a falling object crushes: one resting on the player or an enemy stays put.
            // Landing on the player, a firefly or a butterfly blows up the cell below, into
            // diamonds for a butterfly.
            if (b == null)
            {
                move(o, below);
                o.falling = true;
            }
            else if (o.falling && (b == dash || b.list == fireflies || b.list == butterflies))
                explode(below, b.list == butterflies);
            else
            {
                // The boulder sound plays once, in the tick a falling rock first comes to rest.
                if (o.falling && o.list == rocks)
                    playSound(Sound.Boulder);
                o.falling = false;
                // Objects roll only off rocks, diamonds and inner walls, not dirt or outer walls,
                // trying left before right; the side cell and the one under it must both be empty.
                // A roll leaves falling unset, so the drop starts next tick.
                if (b.list == rocks || b.list == diamonds || b.list == wallis)
                    foreach (int side in new[] { -1, 1 })
                    {
                        Point p = o.position + new Point(side, 0);
                        if (at(p) == null && at(p + steps[(int)Direction.Down]) == null)
                        {
                            move(o, p);
                            return;
                        }
                    }
            }
        }

        private void crawl(DObject o)
        {
            bool firefly = o.list == fireflies;
            // Touching the player or amoeba on any side blows up the enemy's own 3 by 3 area, into
            // diamonds for a butterfly.
            for (int d = 0; d < 4; d++)
            {
                DObject n = at(o.position + steps[d]);
                if (n != null && (n == dash || n.list == amoebas))
                {
                    explode(o.position, !firefly);
                    return;
                }
            }
            // A firefly tries its left first, a butterfly its right; blocked both ways, it turns the other way.
            Direction first = (Direction)(((int)o.direction + (firefly ? 3 : 1)) % 4);
            if (at(o.position + steps[(int)first]) == null)
            {
                o.direction = first;
                move(o, o.position + steps[(int)first]);
            }
            else if (at(o.position + steps[(int)o.direction]) == null)
                move(o, o.position + steps[(int)o.direction]);
            else
                o.direction = (Direction)(((int)o.direction + (firefly ? 1 : 3)) % 4);
        }

        private void explode(Point center, bool toDiamonds)
        {
            playSound(Sound.Explode);
            // The 3 by 3 area around center: outer walls and the exit survive, everything else,
            // inner walls included, is removed and replaced by a new explosion, and catching the
            // player kills it. Enemies caught in the blast are removed without blowing up in turn.
            for (int y = center.Y - 1; y <= center.Y + 1; y++)
                for (int x = center.X - 1; x <= center.X + 1; x++)
                {
                    DObject o = grid[x, y];
                    if (o != null && (o.list == wallos || o == exit))
                        continue;
                    if (o == dash)
                        die();
                    if (o != null)
                        remove(o);
                    add(toDiamonds ? dexplosions : explosions, new Point(x, y));
                }
        }

        private void growAmoeba()
        {
            if (amoebas.Count == 0)
                return;
            // Candidate cells are the empty or dirt neighbours of every amoeba, with repeats, so a
            // cell touching several amoebas is likelier to be picked.
            List<Point> free = amoebas.SelectMany(a => steps.Take(4).Select(s => a.position + s))
                .Where(p => at(p) == null || at(p).list == dirts).ToList();
            // Amoeba with nowhere to grow turns wholly into diamonds, which is checked first;
            // amoeba of more than 200 cells turns into rocks.
            if (free.Count == 0 || amoebas.Count > 200)
                foreach (DObject a in amoebas.ToList())
                {
                    remove(a);
                    add(free.Count == 0 ? diamonds : rocks, a.position);
                }
            else if (random.Next(4) == 0)
            {
                // Otherwise it grows one cell about one tick in four, eating any dirt there.
                Point p = free[random.Next(free.Count)];
                if (at(p) != null)
                    remove(at(p));
                add(amoebas, p);
            }
        }

        public bool canDashEnter(Point p)
        {
            DObject o = at(p);
            // Rocks count as blocked here, so the demo never plans a push.
            return o == null || o.list == dirts || o.list == diamonds || (o == exit && dashDiamonds >= reqDiamonds);
        }

        /// <summary>
        /// The demo's player heads for the nearest diamond it can reach, or the exit once enough are
        /// held, and takes one step of the path each tick.
        /// </summary>
        private void demoStep()
        {
            bool open = dashDiamonds >= reqDiamonds;
            // While collecting, the target is the nearest reachable diamond; once open, it is the
            // exit if a path exists. The plan is redone every tick.
            demoTargetObject = open ? (pathFinder.find(this, dash.position, exit.position) ? exit : null) : nearest(pathFinder, dash.position, null);
            // The look-ahead searches from the current target to the nearest other diamond, only
            // while collecting.
            nextDemoTargetObject = open || demoTargetObject == null ? null : nearest(nextPathFinder, demoTargetObject.position, demoTargetObject);
            // With no look-ahead, a fresh finder keeps no old path.
            if (nextDemoTargetObject == null)
                nextPathFinder = new PathFinder();
            dashDirection = Direction.None;
            // pathsolution[0] is the player's own cell, so [1] is the next step; finding its
            // offset in steps gives the direction.
            if (demoTargetObject != null && pathFinder.pathsolution.Count > 1)
                dashDirection = (Direction)Array.IndexOf(steps, pathFinder.pathsolution[1].position - dash.position);
        }

        private DObject nearest(PathFinder finder, Point from, DObject except)
        {
            // Diamonds are tried by Manhattan distance, not path length, and the first reachable
            // one wins; on success finder keeps its path, otherwise the last failed search.
            foreach (DObject d in diamonds.Where(d => d != except).OrderBy(d => Math.Abs(d.position.X - from.X) + Math.Abs(d.position.Y - from.Y)))
                if (finder.find(this, from, d.position))
                    return d;
            return null;
        }
    }
}
