/*
 * Plays a timed logo intro. The first Update starts the jingle, animationTime then builds up, and
 * the screen reports it is finished once that time reaches the jingle's length. Draw turns
 * animationTime into fades, scales and a sliding lens flare using clamped ramps, so the timeline
 * is fixed in seconds.
 */
using System;
using System.Linq;
using Wellatia.Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Wellatia.Screens
{
    public class zentaRioScreen : Screen
    {
        private SpriteBatch spriteBatch;
        private Texture2D zentaRioTexture;
        private Texture2D zentaRioBackgroundTexture;
        private SoundEffect JingleSound;
        private Texture2D lensFlareTexture;
        private float animationTime;

        public override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            spriteBatch = new SpriteBatch(device);
            zentaRioTexture = content.Load<Texture2D>("zentaRio");
            zentaRioBackgroundTexture = content.Load<Texture2D>("zentaRioBackground");
            lensFlareTexture = content.Load<Texture2D>("LensFlare");
            JingleSound = content.Load<SoundEffect>("Jingle");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The jingle starts on the first Update, while animationTime is still 0.
            if (animationTime == 0)
            {
                JingleSound.Play();
            }

            animationTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // When the screen finishes depends on the jingle's duration, not on the visual
            // timeline in Draw.
            if (animationTime >= JingleSound.Duration.TotalSeconds)
            {
                FireScreenFinishedEvent();
            }
        }

        private float smoothstep(float edge0, float edge1, float x)
        {
            x = step(edge0, edge1, x);
            return x*x*(3 - 2*x);
        }

        private float step(float edge0, float edge1, float x)
        {
            x = (x - edge0) / (edge1 - edge0);
            x = Math.Min(1f, x);
            x = Math.Max(0, x);
            return x;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Everything fades out between 3.3 s and 3.7 s.
            var fadeOutFactor = 1f - smoothstep(3.3f, 3.7f, animationTime);
            // The flare slides linearly from screen x 0 to the logo's width between 1.8 s and 2.6
            // s; at 2.2 s the ramp is 0.5, so x is half the logo width.
            var lensFlareX = step(1.8f, 0.8f + 1.8f, animationTime) * zentaRioTexture.Bounds.Width;
            // The background grows from 0.8 to 0.8 + 0.2 * 1.2 = 1.04 while it fades in, up to
            // 0.886 s. It then starts at 1.2 and eases to 1.0 by 1.5 s.
            var backgroundScale = animationTime < 0.8f + 0.086f ? 0.8f + 0.2f * smoothstep(0.8f, 0.8f + 0.086f, animationTime) * 1.2f : (1.2f - 0.2f * smoothstep(0.8f + 0.086f, 0.8f + 0.7f, animationTime));
            var fadeInFactor = fadeOutFactor * smoothstep(0.8f, 0.8f + 0.086f, animationTime);
            // The logo has scale 0 until 1.4 s, grows to 1.2 by 1.52 s, then settles to 1.0 by 1.8
            // s.
            var scaleForZentaRio = animationTime < 0.8f + 0.04f + 0.68f ? smoothstep(1.4f, 0.8f + 0.04f + 0.68f, animationTime) * 1.2f : 1.2f - 0.2f * smoothstep(0.8f + 0.04f + 0.68f, 1.8f, animationTime);
            // The flare brightens from 1.7 s to 1.9 s and dims from 2.5 s to 2.7 s.
            var lensFlareFactor = fadeOutFactor*(animationTime < 1.8f + 0.1f
                ? smoothstep(1.7f, 1.9f, animationTime)
                : 1f - smoothstep(2.5f, 2.7f, animationTime));

            spriteBatch.Begin();
            spriteBatch.Draw(zentaRioBackgroundTexture,
                new Vector2(Game.Width / 2, Game.Height / 2),
                null,
                new Color(fadeInFactor, fadeInFactor, fadeInFactor, fadeInFactor),
                0,
                new Vector2(zentaRioBackgroundTexture.Bounds.Width / 2, zentaRioBackgroundTexture.Bounds.Height / 2),
                backgroundScale,
                SpriteEffects.None,
                0);
            spriteBatch.Draw(zentaRioTexture,
                new Vector2(Game.Width / 2, Game.Height / 2),
                null,
                new Color(fadeOutFactor, fadeOutFactor, fadeOutFactor, fadeOutFactor),
                0,
                new Vector2(zentaRioTexture.Bounds.Width / 2, zentaRioTexture.Bounds.Height / 2),
                scaleForZentaRio,
                SpriteEffects.None,
                0);
            // The flare is centred vertically and moved 80 px down. Its brightness scales all four
            // colour channels, which fades it under SpriteBatch's default premultiplied blending.
            spriteBatch.Draw(lensFlareTexture,
                new Rectangle((int)lensFlareX, (int)(Game.Height/2f - lensFlareTexture.Bounds.Height /2f)+80, lensFlareTexture.Bounds.Width, lensFlareTexture.Bounds.Height),
                new Color(lensFlareFactor, lensFlareFactor, lensFlareFactor, lensFlareFactor));
            spriteBatch.End();
        }
    }
}
