using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Wellatia.Effects
{
    /// <summary>
    /// A short-lived drawing over the current screen; EffectManager ages it and drops it once
    /// Duration has passed.
    /// </summary>
    public abstract class EffectBase
    {
        protected static Texture2D blankTexture;
        protected static SpriteFont font;

        public TimeSpan Duration;
        public TimeSpan Age;

        /// <summary>
        /// How far the effect is through its life, from 0 to 1.
        /// </summary>
        protected float Progress
        {
            get { return (float)(Age.TotalSeconds / Duration.TotalSeconds); }
        }

        public static void LoadContent(GraphicsDevice device, ContentManager content)
        {
            blankTexture = new Texture2D(device, 1, 1, false, SurfaceFormat.Color);
            blankTexture.SetData(new[] { Color.White });
            font = content.Load<SpriteFont>("Small");
        }

        public abstract void Draw(SpriteBatch spriteBatch);
    }
}
