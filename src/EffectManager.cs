/*
 * Holds every live effect in one shared list that Add appends to, Update ages and prunes, and Draw
 * walks in insertion order. Give Add a positive duration: Update drops an effect once its Age
 * reaches Duration, so a zero duration removes it in the first Update, before it is ever drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellatia.Effects;

namespace Wellatia
{
    /// <summary>
    /// Keeps the live effects; the Game ages and draws them each frame over the current screen.
    /// </summary>
    public static class EffectManager
    {
        public static List<EffectBase> Effects = new List<EffectBase>();

        public static T Add<T>(TimeSpan duration) where T : EffectBase, new()
        {
            var effect = new T { Duration = duration };
            Effects.Add(effect);
            return effect;
        }

        public static void Update(GameTime gameTime)
        {
            foreach (var effect in Effects)
            {
                effect.Age += gameTime.ElapsedGameTime;
            }
            Effects.RemoveAll(effect => effect.Age >= effect.Duration);
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            foreach (var effect in Effects)
            {
                effect.Draw(spriteBatch);
            }
        }
    }
}
