/*
 * Picks each spark's direction and reach once, in the constructor; Draw moves the sparks out along
 * them with Progress, shifting from yellow to red and fading out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Wellatia.Effects
{
    /// <summary>
    /// A burst of sparks flying out from SourcePosition and fading over the effect's life.
    /// </summary>
    public class FireworksEffect : EffectBase
    {
        const int sparkCount = 16;
        static Random random = new Random();

        public Vector2 SourcePosition;
        private Vector2[] sparkVelocities = new Vector2[sparkCount];

        public FireworksEffect()
        {
            for (int i = 0; i < sparkCount; ++i)
            {
                var angle = MathHelper.TwoPi * (float)random.NextDouble();
                // The length, 30 to 80, is the total travel in pixels at Progress 1, not a speed
                // per second.
                sparkVelocities[i] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (30 + 50 * (float)random.NextDouble());
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            var fade = 1f - Progress;
            foreach (var velocity in sparkVelocities)
            {
                // At Progress 0.25, a spark with reach 40 sits 10 pixels out at 75% opacity, drawn
                // as a 3-pixel square centered on that point.
                spriteBatch.Draw(blankTexture, SourcePosition + velocity * Progress, null,
                    Color.Lerp(Color.Red, Color.Yellow, fade) * fade, 0f, new Vector2(0.5f, 0.5f), 3f,
                    SpriteEffects.None, 0f);
            }
        }
    }
}
