/*
 * Draws the game model each frame with an XNA SpriteBatch and plays its sound effects. The
 * constructor stores the model and controller, registers itself as the model's observer and
 * requests a 960x624 back buffer. create() must run once the graphics device exists, because it
 * builds the SpriteBatch and loads every texture, font and sound that update and playSound use.
 * Each update clears the screen and shows either the scrolling splash screen or the map seen
 * through a camera that follows dash. It then overlays the path-finder state, the score panel and
 * optional debug text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace DrDash
{
    class DashView : DashObserver
    {
        private DashModel model;
        private DashController controller;
        private Game xnagame;
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont normalFont;
        private SpriteFont debugFont;

        private Texture2D walliTexture;
        private Texture2D walloTexture;
        private Texture2D dirtTexture;
        private Texture2D rockTexture;
        private Texture2D diamondTexture;
        private Texture2D fireflyTexture;
        private Texture2D butterflyTexture;
        private Texture2D amoebaTexture;
        private Texture2D dashTexture;
        private Texture2D dashStandTexture;
        private Texture2D dashRightTexture;
        private Texture2D dashLeftTexture;
        private Texture2D exitTexture;
        private Texture2D explodeTexture;
        private Texture2D explodeDiamondTexture;
        private Texture2D squareTexture;
        private Texture2D scorePanelTexture;
        private Texture2D splashbackTexture;
        private Texture2D splashTexture;

        private SoundEffect dirtSound;
        private SoundEffect slideSound;
        private SoundEffect boulderSound;
        private SoundEffect diamondSound;
        private SoundEffect pointSound;
        private SoundEffect explodeSound;

        /// <summary>
        /// Camera offset in pixels, recomputed in every non-splash update and subtracted from world
        /// positions by draw, simpleDraw and drawPathPosition.
        /// </summary>
        private float screenxo;
        private float screenyo;
        /// <summary>
        /// Scroll offsets into the splash background, wrapped each frame so they stay within one
        /// 48-pixel span.
        /// </summary>
        private int splashx;
        private int splashy;

        /// <summary>
        /// Set from outside through setFps and setUpdateTime and shown only by drawDebugInfo.
        /// </summary>
        private float fps;
        private long updateTime;

        private Color backColor = Color.Black;

        public DashView(DashController controller, DashModel model, Game xnagame)
        {
            this.controller = controller;
            this.model = model;
            this.xnagame = xnagame;
            model.registerObserver(this);

            graphics = new GraphicsDeviceManager(xnagame);

            // At 48 pixels per tile the window is 20 tiles wide and 13 tall; the top 48-pixel row
            // is covered by the score panel.
            graphics.PreferredBackBufferWidth = 960;
            graphics.PreferredBackBufferHeight = 624;
        }


        /// <summary>
        /// Needs xnagame.GraphicsDevice and Content, so it has to run before the first update or
        /// playSound, which use the objects loaded here.
        /// </summary>
        public void create()
        {
            spriteBatch = new SpriteBatch(xnagame.GraphicsDevice);
            normalFont = xnagame.Content.Load<SpriteFont>("Fonts/NormalFont");
            debugFont = xnagame.Content.Load<SpriteFont>("Fonts/DebugFont");

            dashTexture = xnagame.Content.Load<Texture2D>("Textures/dash");
            dashStandTexture = xnagame.Content.Load<Texture2D>("Textures/dash_stand");
            dashRightTexture = xnagame.Content.Load<Texture2D>("Textures/dash_right");
            dashLeftTexture = xnagame.Content.Load<Texture2D>("Textures/dash_left");
            exitTexture = xnagame.Content.Load<Texture2D>("Textures/exit");

            walliTexture = xnagame.Content.Load<Texture2D>("Textures/walli");
            walloTexture = xnagame.Content.Load<Texture2D>("Textures/wallo");
            dirtTexture = xnagame.Content.Load<Texture2D>("Textures/dirt");
            rockTexture = xnagame.Content.Load<Texture2D>("Textures/rock");
            diamondTexture = xnagame.Content.Load<Texture2D>("Textures/diamond");
            fireflyTexture = xnagame.Content.Load<Texture2D>("Textures/firefly");
            butterflyTexture = xnagame.Content.Load<Texture2D>("Textures/butterfly");
            amoebaTexture = xnagame.Content.Load<Texture2D>("Textures/amoeba");

            explodeTexture = xnagame.Content.Load<Texture2D>("Textures/explode");
            explodeDiamondTexture = xnagame.Content.Load<Texture2D>("Textures/explode_diamond");

            squareTexture = xnagame.Content.Load<Texture2D>("Textures/square");

            splashbackTexture = xnagame.Content.Load<Texture2D>("Textures/Splash_back");
            splashTexture = xnagame.Content.Load<Texture2D>("Textures/Splash");

            dirtSound = xnagame.Content.Load<SoundEffect>("Sounds/dirtSound");
            slideSound = xnagame.Content.Load<SoundEffect>("Sounds/slideSound");
            boulderSound = xnagame.Content.Load<SoundEffect>("Sounds/boulderSound");
            diamondSound = xnagame.Content.Load<SoundEffect>("Sounds/diamondSound");
            pointSound = xnagame.Content.Load<SoundEffect>("Sounds/pointSound");
            explodeSound = xnagame.Content.Load<SoundEffect>("Sounds/explodeSound");

            // The score panel is a solid 960x48 texture filled with backColor, drawn over the top
            // tile row so the text stays readable over the map.
            scorePanelTexture = new Texture2D(xnagame.GraphicsDevice, 960, 48);
            Color[] data = new Color[960 * 48];

            for (int pixel = 0; pixel < data.Length; pixel++)
                data[pixel] = backColor;
            scorePanelTexture.SetData(data);
        }


        public void setFps(GameTime gameTime)
        {
            // Frame rate is the inverse of the last frame's duration; for example, 0.0167 s gives
            // about 60.
            fps = (float)(1 / gameTime.ElapsedGameTime.TotalSeconds);
        }

        public void setUpdateTime(long updateTime)
        {
            this.updateTime = updateTime;
        }

        public override void update(bool debug)
        {
            // Every draw call below sits between this Begin and the End at the bottom of update.
            xnagame.GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            if (model.gameMode == model.splashMode)
            {
                // Moving the source rectangle by splashx and splashy each frame scrolls the
                // background diagonally behind the fixed splash image.
                spriteBatch.Draw(splashbackTexture, new Vector2(0, 0), new Rectangle(splashx, splashy, 960, 624), Color.White);
                // The image and the prompt text are each drawn twice, black then white, with the
                // white copy shifted right, to give a drop shadow.
                spriteBatch.Draw(splashTexture, new Vector2(0, 0), Color.Black);
                spriteBatch.Draw(splashTexture, new Vector2(8, 0), Color.White);

                spriteBatch.DrawString(normalFont, "Play:[Start]/'S' - Demo:[B]/'D'", new Vector2(0, 570), Color.Black);
                spriteBatch.DrawString(normalFont, "Play:[Start]/'S' - Demo:[B]/'D'", new Vector2(6, 570), Color.White);

                // splashx steps down and wraps from -1 to 47, and splashy steps up and wraps from
                // 49 to 1, so the offsets stay within 0 to 48.
                splashx--;
                if (splashx < 0)
                    splashx += 48;
                splashy++;
                if (splashy > 48)
                    splashy -= 48;
            }
            else
            {
                // Centers the camera on dash by subtracting half the screen size, then clamps it
                // to the map's edges. For example, with mapsizepx 1920 and dash at X 1700, 1220
                // exceeds 960, so screenxo becomes 960.
                float tscreenxo = model.dash.drawPosition.X - 480;
                float tscreenyo = model.dash.drawPosition.Y - 312;

                if (tscreenxo > 0 && tscreenxo < model.mapsizepx - 960)
                    screenxo = tscreenxo;
                else if (tscreenxo <= 0)
                    screenxo = 0;
                else
                    screenxo = model.mapsizepx - 960;

                if (tscreenyo > 0 && tscreenyo < model.mapsizepy - 624)
                    screenyo = tscreenyo;
                else if (tscreenyo <= 0)
                    screenyo = 0;
                else
                    screenyo = model.mapsizepy - 624;

                // Subtracting 48 from the offset pushes every map drawing down one tile, below the
                // score panel.
                screenyo -= 48;

                // Draw order sets layering: terrain first, then amoebas, rocks and diamonds, then
                // explosions, exit, dash and enemies. Masked cells are drawn last so they cover
                // everything.
                drawObjectList(model.dirts, dirtTexture);
                drawObjectList(model.wallos, walloTexture);
                drawObjectList(model.wallis, walliTexture);

                drawObjectList(model.amoebas, amoebaTexture);
                drawObjectList(model.rocks, rockTexture);
                drawObjectList(model.diamonds, diamondTexture);

                drawObjectList(model.explosions, explodeTexture);
                drawObjectList(model.dexplosions, explodeDiamondTexture);

                draw(exitTexture, model.exit);

                if (model.gameMode == model.playMode)
                {
                    // While moving up or down, dash keeps the sprite of its last horizontal
                    // direction. Only when neither case applies is the animation reset to frame 0
                    // and the plain sprite used.
                    if (model.dash.direction == Direction.Right ||
                       ((model.dash.direction == Direction.Up || model.dash.direction == Direction.Down) &&
                        model.dash.lastxdirection == Direction.Right))
                        draw(dashRightTexture, model.dash);
                    else if (model.dash.direction == Direction.Left ||
                       ((model.dash.direction == Direction.Up || model.dash.direction == Direction.Down) &&
                        model.dash.lastxdirection == Direction.Left))
                        draw(dashLeftTexture, model.dash);
                    else
                    {
                        model.dash.visphase = 0;
                        draw(dashTexture, model.dash);
                    }
                }
                else if (model.gameMode == model.dashResolveMode)
                    draw(exitTexture, model.dash);

                drawObjectList(model.fireflies, fireflyTexture);
                drawObjectList(model.butterflies, butterflyTexture);

                // Every cell the model reports as masked is covered with the outer wall texture at
                // its grid position.
                for (int y = 0; y < model.mapsizey; y++)
                    for (int x = 0; x < model.mapsizex; x++)
                        if (model.isMasked(new Point(x, y)))
                            simpleDraw(walloTexture, new Point(x, y));

            }

            // The path overlay is drawn in every mode, splash included, and is not tied to the
            // debug flag.
            drawPathMap();

            drawTextPanel();
            if (debug)
                drawDebugInfo();

            spriteBatch.End();
        }

        private void drawTextPanel()
        {
            // Nothing is drawn on the splash screen. Otherwise the panel background is drawn first
            // so the text lands on top of it.
            if (model.gameMode != model.splashMode)
            {
                spriteBatch.Draw(scorePanelTexture, new Vector2(0, 0), Color.White);

                // Between maps, the panel shows lives, map number and map name instead of the
                // counters.
                if (model.gameMode == model.mapResolveMode)
                {
                    spriteBatch.DrawString(normalFont, String.Format("  {0} men - {1} {2}",
                                                                     model.dashLives,
                                                                     model.currentMapNumber,
                                                                     model.currentMap.Name),
                                                       new Vector2(0, 0),
                                                       Color.White);
                }
                else
                {
                    // Until the required diamonds are collected, the required count shows in
                    // yellow at x 120. After that, the row of three markers replaces it.
                    if (model.dashDiamonds < model.reqDiamonds)
                    {
                        spriteBatch.DrawString(normalFont, "        <>", new Vector2(0, 0), Color.White);
                        spriteBatch.DrawString(normalFont, String.Format("{0:D2}", model.reqDiamonds), new Vector2(120, 0), Color.Yellow);
                    }
                    else
                    {
                        spriteBatch.DrawString(normalFont, "  <> <> <>", new Vector2(0, 0), Color.White);
                    }

                    // The D formats pad with zeros, so a score of 1234 shows as 001234 and a map
                    // time of 7 as 007.
                    spriteBatch.DrawString(normalFont, String.Format("{0:D2}", model.currentMap.DiamondValue), new Vector2(300, 0), Color.White);
                    spriteBatch.DrawString(normalFont, String.Format("{0:D2}", model.dashDiamonds), new Vector2(400, 0), Color.Yellow);
                    spriteBatch.DrawString(normalFont, String.Format("{0:D3}", model.mapTime), new Vector2(550, 0), Color.White);
                    spriteBatch.DrawString(normalFont, String.Format("{0:D6}", model.score), new Vector2(750, 0), Color.White);
                }
            }
        }

        private void drawDebugInfo()
        {
            // Drawn at y 96 and 120, below the 48-pixel panel.
            spriteBatch.DrawString(debugFont, String.Format("Draw:{0:#.#} FPS", fps), new Vector2(0, 96), Color.Cyan);
            spriteBatch.DrawString(debugFont, String.Format("Update:{0} ms", updateTime), new Vector2(0, 120), Color.Cyan);
        }

        /// <summary>
        /// Every square is scaled by 0.25 to make it translucent. Explored elements come first,
        /// colored by their cost g, then the next demo target and its path in pink, then the
        /// current target and its path in white, so the current solution is drawn on top.
        /// </summary>
        private void drawPathMap()
        {
            float a = 0.25f;

            // ToArray makes a copy of each list, and the loop works through that copy.
            foreach (PathElement element in model.pathFinder.pathelements.ToArray())
                drawPathElement(element, getColorRange(element.g) * a);

            if (model.nextDemoTargetObject != null)
                drawPathPosition(model.nextDemoTargetObject.position, "", Color.Pink * a);

            foreach (PathElement element in model.nextPathFinder.pathsolution.ToArray())
                drawPathElement(element, Color.Pink * a);

            if (model.demoTargetObject != null)
                drawPathPosition(model.demoTargetObject.position, "", Color.White * a);

            foreach (PathElement element in model.pathFinder.pathsolution.ToArray())
                drawPathElement(element, Color.White * a);
        }

        /// <summary>
        /// Labels the square with the element's g cost.
        /// </summary>
        private void drawPathElement(PathElement element, Color color)
        {
            drawPathPosition(element.position, String.Format("{0}", element.g), color);
        }

        private void drawPathPosition(Point position, String s, Color color)
        {
            // The 96x96 source region drawn at scale 0.5 fills exactly one 48-pixel tile. The
            // label is drawn in black at the square's top-left corner.
            Rectangle rectangle = new Rectangle(0, 0, 96, 96);

            Vector2 vector = new Vector2();

            vector.X = position.X * 48 - screenxo;
            vector.Y = position.Y * 48 - screenyo;

            spriteBatch.Draw(squareTexture, vector, rectangle, color, 0, new Vector2(), 0.5f, SpriteEffects.None, 0);
            spriteBatch.DrawString(debugFont, s, vector, Color.Black);
        }

        /// <summary>
        /// Maps a cost onto a green-to-yellow-to-red scale that saturates at 100. A cost of 25
        /// gives f = 0.25, so red 0.5 and green 1. A cost of 75 gives red 1 and green 0.5, and 100
        /// or more gives pure red.
        /// </summary>
        private Color getColorRange(float cost)
        {
            float red = 0, green = 0, blue = 0;
            float max = 100.0f;
            float f = cost / max;

            if (f > 1)
                f = 1;

            if (f < 0.5)
            {
                red = f * 2;
                green = 1;
                blue = 0;
            }
            else
            {
                red = 1;
                green = 1 - (f - 0.5f) * 2;
                blue = 0;
            }

            return new Color(red, green, blue);
        }

        /// <summary>
        /// Iterates over a copy of the list made by ToArray.
        /// </summary>
        private void drawObjectList(List<DObject> list, Texture2D texture)
        {
            foreach (DObject element in list.ToArray())
                draw(texture, element);
        }

        private void draw(Texture2D texture, DObject obj)
        {
            // The animation frames sit side by side, 48 pixels wide, in one strip. visphase is
            // truncated to pick the frame, so 2.7 selects frame 2 at x 96.
            int animationframe = (int)obj.visphase * 48;

            Rectangle rectangle = new Rectangle(animationframe, 0, 48, 48);

            Vector2 vector = obj.drawPosition;
            vector.X -= screenxo;
            vector.Y -= screenyo;
            // Skips objects lying wholly outside the 960x624 view. Partly visible ones are still
            // drawn and clipped by the screen.
            if (vector.X + 48 >= 0 && vector.X < 960
                && vector.Y + 48 >= 0 && vector.Y < 624)
                spriteBatch.Draw(texture, vector, rectangle, Color.White);
        }

        /// <summary>
        /// Converts a grid cell to pixels and draws the whole texture with no animation frame,
        /// using the same off-screen test as draw.
        /// </summary>
        private void simpleDraw(Texture2D texture, Point position)
        {
            Vector2 vector = new Vector2();

            vector.X = position.X * 48 - screenxo;
            vector.Y = position.Y * 48 - screenyo;

            if (vector.X + 48 >= 0 && vector.X < 960
                    && vector.Y + 48 >= 0 && vector.Y < 624)
                spriteBatch.Draw(texture, vector, Color.White);
        }

        /// <summary>
        /// Plays the effect loaded in create for each known Sound value. Any other value is
        /// silently ignored.
        /// </summary>
        public override void playSound(Sound sound)
        {
            switch(sound)
            {
                case Sound.Dirt:
                    dirtSound.Play();
                    break;
                case Sound.Slide:
                    slideSound.Play();
                    break;
                case Sound.Boulder:
                    boulderSound.Play();
                    break;
                case Sound.Diamond:
                    diamondSound.Play();
                    break;
                case Sound.Point:
                    pointSound.Play();
                    break;
                case Sound.Explode:
                    explodeSound.Play();
                    break;
                default:
                    break;
            }
        }
    }
}
