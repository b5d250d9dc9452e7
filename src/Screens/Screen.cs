using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Wellatia.Screens
{
    /// <summary>
    /// One screen of the game; the Game shows one at a time and moves on when it reports that it
    /// has finished.
    /// </summary>
    public abstract class Screen
    {
        protected GraphicsDevice device;

        public event EventHandler ScreenFinished;

        public virtual void LoadContent(ContentManager content)
        {
            device = ((IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
        }

        public virtual void Reset()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected void FireScreenFinishedEvent()
        {
            if (ScreenFinished != null)
            {
                ScreenFinished(this, EventArgs.Empty);
            }
        }
    }
}
