/*
 * Owns the four screens and the order in which they take over. LoadContent loads the shared
 * simulation and effect content, then each screen, hooks every screen's ScreenFinished to one
 * handler and queues the intro. The handler only records the next screen, and Update makes the
 * switch at the start of a frame, calling Reset on the new screen before its first Update. Draw
 * paints the current screen, then the effects on top in their own sprite batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellatia.Effects;
using Wellatia.Screens;

namespace Wellatia
{
    /// <summary>
    /// Runs the screens in turn: intro, name entry, match, win screen, then name entry again, and
    /// draws the live effects over the current screen.
    /// </summary>
    public class Game : Microsoft.Xna.Framework.Game
    {
        public static int Width = 1280;
        public static int Height = 720;

        private SpriteBatch spriteBatch;
        private zentaRioScreen introScreen = new zentaRioScreen();
        private NameInputScreen nameInputScreen = new NameInputScreen();
        private GameScreen gameScreen = new GameScreen();
        private WinScreen winScreen = new WinScreen();

        public Screen CurrentScreen;
        private Screen nextScreen;

        public Game()
        {
            // The manager registers itself with the game, so no field keeps it.
            new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = Width,
                PreferredBackBufferHeight = Height
            };
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            EventInput.Initialize(Window);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Simulation.LoadContent(GraphicsDevice, Content);
            EffectBase.LoadContent(GraphicsDevice, Content);
            foreach (var screen in new Screen[] { introScreen, nameInputScreen, gameScreen, winScreen })
            {
                screen.LoadContent(Content);
                screen.ScreenFinished += screen_ScreenFinished;
            }
            // The intro is queued rather than assigned, so the first Update switches to it and
            // resets it; CurrentScreen stays null until then.
            nextScreen = introScreen;
        }

        /// <summary>
        /// A screen may report its end many times and from within input events; only the first
        /// report of the current screen counts, and the switch waits for the next Update.
        /// </summary>
        void screen_ScreenFinished(object sender, EventArgs e)
        {
            // If the name screen reports twice in one frame, the second report finds nextScreen
            // already set and is dropped.
            if (sender != CurrentScreen || nextScreen != null)
            {
                return;
            }
            if (sender == introScreen || sender == winScreen)
            {
                nextScreen = nameInputScreen;
            }
            else if (sender == nameInputScreen)
            {
                nextScreen = gameScreen;
            }
            else
            {
                // Copied while the match screen is still current, before the win screen is reset
                // and shown.
                winScreen.WinningTeam = gameScreen.WinningTeam;
                nextScreen = winScreen;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (nextScreen != null)
            {
                CurrentScreen = nextScreen;
                nextScreen = null;
                CurrentScreen.Reset();
            }
            CurrentScreen.Update(gameTime);
            // Effects added during the screen's Update are aged by this frame straight away.
            EffectManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            CurrentScreen.Draw(gameTime);
            spriteBatch.Begin();
            EffectManager.Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
