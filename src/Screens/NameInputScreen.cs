/*
 * Collects four player names from typed characters, then shows a start button over a live preview
 * simulation. Reset clears the names in the static Simulation.Players and subscribes to character
 * input. The handler edits the name chosen by inputState, and Tab moves through states 0 to 3 (one
 * per player) and 4 (start). Update picks the highlighted box and keeps a preview Simulation only
 * while in state 4. Draw zooms the background in before showing the keyboard, boxes and names.
 * Enter in state 4 stops the preview, detaches the handler and finishes the screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Wellatia.Screens
{
    public class NameInputScreen : Screen
    {
        // General stuff
        private SpriteBatch spriteBatch;
        private SpriteFont SmallFont;
        Vector2 FontPos;

        // Images
        private Texture2D KeyboardTexture;
        private Texture2D NameInputTexture;
        private Texture2D StartGameInputTexture;
        private Texture2D backgroundTexture;

        // Elements bounds
        private Rectangle keyRect;
        /// <summary>
        /// Update sets this and currentNameInput from inputState, so Update must run once before
        /// the first Draw.
        /// </summary>
        private Texture2D currentInputTexture;
        private Rectangle currentNameInput;
        private Rectangle p1NameInput;
        private Rectangle p2NameInput;
        private Rectangle p3NameInput;
        private Rectangle p4NameInput;
        private Rectangle startGameInput;

        // State of UI
        private int inputState;

        // Fun stuff
        private float animationTime;

        // Simulation
        private Simulation simulation;
                
        public override void Reset()
        {
            base.Reset();
            inputState = 0;
            Simulation.Players[0].Name = "";
            Simulation.Players[1].Name = "";
            Simulation.Players[2].Name = "";
            Simulation.Players[3].Name = "";
            // The handler detaches itself only on Enter in state 4.
            EventInput.CharEntered += EventInput_CharEntered;
            // Restarting the clock replays the background zoom and hides the keyboard for the
            // first 0.68 s.
            animationTime = 0;
        }

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            spriteBatch = new SpriteBatch(device);
            SmallFont = content.Load<SpriteFont>("Small");
            FontPos = new Vector2(device.Viewport.Width / 2, device.Viewport.Height / 2);

            KeyboardTexture = content.Load<Texture2D>("Keyboard");
            NameInputTexture = content.Load<Texture2D>("NameInput");
            StartGameInputTexture = content.Load<Texture2D>("StartGameInput");
            backgroundTexture = content.Load<Texture2D>("GameBackground");

            p1NameInput.Width = p2NameInput.Width =
                p3NameInput.Width = p4NameInput.Width =
                    NameInputTexture.Bounds.Width;
            p1NameInput.Height = p2NameInput.Height =
                p3NameInput.Height = p4NameInput.Height =
                    NameInputTexture.Bounds.Height;

            p1NameInput.Y = p2NameInput.Y =
                p3NameInput.Y = p4NameInput.Y = 500;
            // X positions count from the keyboard's left edge: the boxes start 0, 320, 590 and 760
            // px to the right of it.
            p1NameInput.X = Game.Width / 2 - KeyboardTexture.Bounds.Width / 2;
            p2NameInput.X = Game.Width / 2 - KeyboardTexture.Bounds.Width / 2 + 320;
            p3NameInput.X = Game.Width / 2 - KeyboardTexture.Bounds.Width / 2 + 590;
            p4NameInput.X = Game.Width / 2 - KeyboardTexture.Bounds.Width / 2 + 760;

            // The keyboard is centred horizontally, 150 px from the top; the preview simulation is
            // placed below its bottom edge.
            keyRect = new Rectangle(Game.Width / 2 - KeyboardTexture.Bounds.Width / 2,
                150,
                KeyboardTexture.Bounds.Width,
                KeyboardTexture.Bounds.Height);

            // The start button sits in the bottom-right corner with a 20 px margin on both edges.
            startGameInput = new Rectangle(Game.Width - StartGameInputTexture.Bounds.Width - 20,
                Game.Height - StartGameInputTexture.Bounds.Height - 20,
                StartGameInputTexture.Bounds.Width,
                StartGameInputTexture.Bounds.Height);
        }

        void EventInput_CharEntered(object sender, CharacterEventArgs e)
        {

            // Only characters strictly between '!' and '~' are appended, so space, '!', '~' and
            // control keys never enter a name. In state 4 this branch and backspace are skipped,
            // so plain typing there does nothing.
            if (inputState < 4 && (e.Character > '!' && e.Character < '~'))
            {
                Simulation.Players[inputState].Name += e.Character;
            }
            else if (e.Character == '\t')
            {
                // An empty name cannot be left with Tab; the error effect shows for half a second
                // instead. In state 4 this test is skipped.
                if (inputState < 4 && String.IsNullOrEmpty(Simulation.Players[inputState].Name))
                {
                    EffectManager.Add<Effects.ShortErrorMessage>(TimeSpan.FromSeconds(0.5));
                }
                else
                {
                    // Modulo 5 cycles 0, 1, 2, 3, 4 and back to 0, e.g. (4 + 1) % 5 = 0, so names
                    // can be edited again.
                    inputState = (inputState + 1) % 5;
                }
            }
            else if (inputState == 4 && e.Character == '\r')
            {
                if (simulation != null)
                {
                    simulation.Stop();
                }
                // Detaching here keeps later key presses from editing names once the screen has
                // finished.
                EventInput.CharEntered -= EventInput_CharEntered;
                FireScreenFinishedEvent();
            }
            else if (inputState < 4 && (e.Character == 8 && !String.IsNullOrEmpty(Simulation.Players[inputState].Name)))
            {
                // Character code 8 is backspace. The empty-name test above keeps Substring from
                // getting a length of -1.
                Simulation.Players[inputState].Name = Simulation.Players[inputState].Name.Substring(0, Simulation.Players[inputState].Name.Length - 1);
            }

            // Names are capped at 10 characters after every edit: typing an 11th character into
            // "ABCDEFGHIJ" appends it, and this cut removes it again.
            if (inputState < 4 && Simulation.Players[inputState].Name.Length > 10)
            {
                Simulation.Players[inputState].Name = Simulation.Players[inputState].Name.Substring(0, 10);
            }

        }

        public override void Update(GameTime gameTime)
        {
            animationTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            base.Update(gameTime);
            // Leaving state 4 drops the preview, so coming back builds a fresh one.
            if (inputState != 4 && simulation != null)
            {
                simulation = null;
            }
            switch (inputState)
            {
                case 0:
                    currentNameInput = p1NameInput;
                    currentInputTexture = NameInputTexture;
                    break;
                case 1:
                    currentNameInput = p2NameInput;
                    currentInputTexture = NameInputTexture;
                    break;
                case 2:
                    currentNameInput = p3NameInput;
                    currentInputTexture = NameInputTexture;
                    break;
                case 3:
                    currentNameInput = p4NameInput;
                    currentInputTexture = NameInputTexture;
                    break;
                case 4:
                    currentNameInput = startGameInput;
                    currentInputTexture = StartGameInputTexture;

                    // The preview is created on the first Update in state 4, then kept and
                    // advanced every frame.
                    if(simulation == null)
                    {
                        // The area is 100 px in from each side and starts 70 px below the
                        // keyboard. Its bottom lies 40 px plus the button height above the screen
                        // bottom, which leaves a 20 px gap above the start button.
                        simulation = new Simulation(false,
                            new Rectangle(100, keyRect.Bottom + 70, Game.Width - 200,
                                (Game.Height - keyRect.Bottom - 110 - StartGameInputTexture.Bounds.Height)));
                    }
                    simulation.Update(gameTime);
                    break;
            }
        }

        private float smoothstep(float edge0, float edge1, float x)
        {
            // A clamped ramp followed by the cubic 3x² - 2x³, which eases in and out. With edges
            // 0.3 and 0.336, x = 0.318 gives a ramp of 0.5 and a result of 0.5 * 0.5 * 2 = 0.5.
            x = step(edge0, edge1, x);
            return x * x * (3 - 2 * x);
        }

        private float step(float edge0, float edge1, float x)
        {
            // Maps edge0 to 0 and edge1 to 1 linearly, then clamps, so times before edge0 give 0
            // and times after edge1 give 1.
            x = (x - edge0) / (edge1 - edge0);
            x = Math.Min(1f, x);
            x = Math.Max(0, x);
            return x;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            spriteBatch.Begin();

            var fadeInFactor = smoothstep(0.3f, 0.3f + 0.036f, animationTime);
            // Before 0.336 s the scale grows from 0.5 to 0.5 + 0.5 * 1.2 = 1.1; after that it
            // starts at 1.2 and eases down to 1.0 by 0.68 s.
            var backgroundScale = animationTime < (0.3f + 0.036f) ? 0.5f + 0.5f * smoothstep(0.3f, 0.3f + 0.036f, animationTime) * 1.2f : (1.2f - 0.2f * smoothstep(0.3f + 0.036f, 0.68f, animationTime));

            // draw background
            spriteBatch.Draw(backgroundTexture,
                new Vector2(Game.Width / 2, Game.Height / 2),
                null,
                new Color(fadeInFactor, fadeInFactor, fadeInFactor, fadeInFactor),
                0,
                new Vector2(backgroundTexture.Bounds.Width / 2, backgroundTexture.Bounds.Height / 2),
                backgroundScale,
                SpriteEffects.None,
                0);

            // The keyboard, boxes and names appear only once the zoom ends at 0.68 s.
            if (animationTime >= 0.68f)
            {
                // draw keyboard
                spriteBatch.Draw(KeyboardTexture,
                    keyRect,
                    Color.White);

                spriteBatch.Draw(currentInputTexture,
                    currentNameInput,
                    Color.White);

                if (inputState < 4)
                {
                    var nameToRender = Simulation.Players[inputState].Name;
                    // When the fractional part of the total time is above 0.5, a cursor bar is
                    // added, so it blinks once per second.
                    if (gameTime.TotalGameTime.TotalSeconds - Math.Floor(gameTime.TotalGameTime.TotalSeconds) > 0.5)
                    {
                        nameToRender += "|";
                    }
                    spriteBatch.DrawString(SmallFont,
                        nameToRender,
                        new Vector2(currentNameInput.X + 10, currentNameInput.Y + 58),
                        Color.Black,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                }

                // Each name not being edited is drawn at the top edge of its box, first in black 1
                // px right and down as a shadow, then in white. In state 4 all four names are
                // drawn this way.
                if (inputState != 0)
                {
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[0].Name,
                        new Vector2(p1NameInput.X+10, p1NameInput.Y) + Vector2.One,
                        Color.Black,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                    // The default Begin does not sort by the 0.5 layer depth, so draw order puts
                    // the white text over its shadow.
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[0].Name,
                        new Vector2(p1NameInput.X + 10, p1NameInput.Y),
                        Color.White,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                }

                if (inputState != 1)
                {
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[1].Name,
                        new Vector2(p2NameInput.X + 10, p2NameInput.Y) + Vector2.One,
                        Color.Black,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[1].Name,
                        new Vector2(p2NameInput.X + 10, p2NameInput.Y),
                        Color.White,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                }


                if (inputState != 2)
                {
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[2].Name,
                        new Vector2(p3NameInput.X + 10, p3NameInput.Y) + Vector2.One,
                        Color.Black,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[2].Name,
                        new Vector2(p3NameInput.X + 10, p3NameInput.Y),
                        Color.White,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                }

                if (inputState != 3)
                {
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[3].Name,
                        new Vector2(p4NameInput.X + 10, p4NameInput.Y) + Vector2.One,
                        Color.Black,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                    spriteBatch.DrawString(SmallFont,
                        Simulation.Players[3].Name,
                        new Vector2(p4NameInput.X + 10, p4NameInput.Y),
                        Color.White,
                        0,
                        Vector2.Zero,
                        1f,
                        SpriteEffects.None,
                        0.5f);
                }

                if (inputState == 4)
                {
                    // This relies on Update having created the preview in state 4.
                    simulation.Draw(spriteBatch);
                }
            }
            spriteBatch.End();
        }
    }
}
