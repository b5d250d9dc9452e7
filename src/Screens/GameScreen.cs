/*
 * Runs one match. LoadContent loads the art and a looping music track. Reset replaces any running
 * Simulation with a new one and starts the music, and Update and Draw pass each frame on to that
 * simulation. When a team wins, the winner is stored in WinningTeam and the music is swapped for
 * the outro sound; when the simulation ends, it is stopped and the screen finishes. LoadContent
 * must run before Reset, and Reset before the first Update or Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Wellatia.Screens
{
    public class GameScreen : Screen
    {
        private Simulation simulation;
        private SpriteBatch spriteBatch;
        private Texture2D backgroundTexture;
        SoundEffect gameOutroWinSound;
        SoundEffect gameMusicSound;
        SoundEffectInstance musicInstance;

        public int WinningTeam;

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            spriteBatch = new SpriteBatch(device);
            backgroundTexture = content.Load<Texture2D>("GameBackground");
            gameMusicSound = content.Load<SoundEffect>("GameMusic");
            gameOutroWinSound = content.Load<SoundEffect>("GameOutroWin");

            // A single looped instance is kept so Reset can check its state instead of starting
            // copies on top of each other.
            musicInstance = gameMusicSound.CreateInstance();
            musicInstance.IsLooped = true;
        }

        public override void Reset()
        {
            // Detaching the win handler from the old simulation keeps it from changing WinningTeam
            // or the music later.
            if (simulation != null)
            {
                simulation.OnTeamWon -= simulation_OnTeamWon;
                simulation.Stop();
            }
            // The play area is inset 20 px on each side; at a width of 1280 it spans x 20 to 1260.
            simulation = new Simulation(true, new Rectangle(20, 20, Game.Width - 40, Game.Height - 40));
            simulation.OnTeamWon += simulation_OnTeamWon;
            simulation.OnSimulationEnded += simulation_OnSimulationEnded;

            if (musicInstance.State != SoundState.Playing)
            {
                musicInstance.Play();
            }
        }

        private void simulation_OnSimulationEnded(object sender, EventArgs e)
        {
            simulation.Stop();
            FireScreenFinishedEvent();
        }

        void simulation_OnTeamWon(object sender, TeamWonEventArgs e)
        {
            WinningTeam = e.Team;
            // Stop(true) cuts the loop at once so it is not heard over the outro.
            musicInstance.Stop(true);
            gameOutroWinSound.Play();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            simulation.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            spriteBatch.Begin();
            if (simulation.DrawBackgroundHint)
            {
                spriteBatch.Draw(backgroundTexture,
                    new Rectangle(0, 0, Game.Width, Game.Height),
                    Color.White);
            }
            simulation.Draw(spriteBatch);
            spriteBatch.End();
        }
    }
}
