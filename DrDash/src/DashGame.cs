/*
 * Wires model, controller and view together and drives them from MonoGame's loop: each Update
 * reads input, then advances the model and reports how many milliseconds that took; each Draw
 * hands the view the frame time and the debug flag.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using DashMapLib;

namespace DrDash
{
    class DashGame : Game
    {
        public DashModel model;
        public DashController controller;
        public DashView view;

        public DashGame()
        {
            model = new DashModel();
            controller = new DashController(model, this);
            view = new DashView(controller, model, this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            view.create();
            // The cave list comes from the content pipeline here, before any game can start.
            model.maps = Content.Load<MapData[]>("Maps/Maps");
        }

        protected override void Update(GameTime gameTime)
        {
            controller.update(Keyboard.GetState(), GamePad.GetState(PlayerIndex.One));
            Stopwatch watch = Stopwatch.StartNew();
            model.update();
            view.setUpdateTime(watch.ElapsedMilliseconds);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            view.setFps(gameTime);
            view.update(controller.debug);
            base.Draw(gameTime);
        }
    }
}
