/*
 * Shows the winning team and its players' names over the background, with looping music, until a
 * key is pressed. Reset subscribes to key-down events, and Update starts the music whenever no
 * instance exists. The key handler detaches itself, stops and disposes the music and finishes the
 * screen. WinningTeam is set from outside and chooses both the names and the text colour.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Wellatia.Screens
{
    class WinScreen : Screen
    {
        // General
        SpriteBatch spriteBatch;
        SpriteFont bigFont;
        Texture2D backgroundTexture;

        // Music
        SoundEffect musicSound;
        SoundEffectInstance musicInstance;

        /// <summary>
        /// Used as an index into Simulation.TeamColors and compared with each player's Team.
        /// </summary>
        public int WinningTeam;

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            spriteBatch = new SpriteBatch(device);
            backgroundTexture = content.Load<Texture2D>("GameBackground");
            bigFont = content.Load<SpriteFont>("BigFont");
            musicSound = content.Load<SoundEffect>("OutroMusic");
        }

        public override void Reset()
        {
            base.Reset();
            EventInput.KeyDown += EventInput_KeyDown;
        }

        void EventInput_KeyDown(object sender, KeyEventArgs e)
        {
            EventInput.KeyDown -= EventInput_KeyDown;
            musicInstance?.Stop();
            musicInstance?.Dispose();
            // With the field null, the next Update call creates and plays a new instance.
            musicInstance = null;
            FireScreenFinishedEvent();
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (musicInstance == null)
            {
                musicInstance = musicSound.CreateInstance();
                musicInstance.IsLooped = true;
                musicInstance.Play();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            
            var text1 = string.Format("TEAM {0} GEWINNT", WinningTeam);
            // Names the first and last players whose Team matches. First and Last throw if no
            // player matches, and a team of one shows the same name twice.
            var text2 = string.Format("Herzlichen Glueckwunsch {0} and {1}!", 
                Simulation.Players.First(p => p.Team == WinningTeam).Name, 
                Simulation.Players.Last(p => p.Team == WinningTeam).Name);


            Vector2 origin1 = bigFont.MeasureString(text1) / 2;
            Vector2 origin2 = bigFont.MeasureString(text2) / 2;
            Vector2 origin3 = new Vector2(0, origin1.Y + origin2.Y + 10) / 2;


            spriteBatch.Begin();
            spriteBatch.Draw(backgroundTexture,
                new Vector2(Game.Width / 2, Game.Height / 2),
                null,
                Color.White,
                0,
                new Vector2(backgroundTexture.Bounds.Width / 2, backgroundTexture.Bounds.Height / 2),
                1f,
                SpriteEffects.None,
                0);

            // Each line is drawn twice: a black copy 1 px right and down as a shadow, then the
            // team-coloured copy on top.
            spriteBatch.DrawString(bigFont, text1,
                new Vector2(Game.Width, Game.Height) / 2 + Vector2.One,
                Color.Black, 0, origin1 - origin3,
                1, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(bigFont, text1,
                new Vector2(Game.Width, Game.Height) / 2,
                Simulation.TeamColors[WinningTeam], 0, origin1 - origin3,
                1, SpriteEffects.None, 0.5f);

            spriteBatch.DrawString(bigFont, text2,
                new Vector2(Game.Width, Game.Height) / 2 + Vector2.One,
                Color.Black, 0, origin2 + origin3,
                1, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(bigFont, text2,
                new Vector2(Game.Width, Game.Height) / 2,
                Simulation.TeamColors[WinningTeam], 0, origin2 + origin3,
                1, SpriteEffects.None, 0.5f);

            spriteBatch.End();
        }
    }
}
