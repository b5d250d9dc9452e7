using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Wellatia.Effects
{
    /// <summary>
    /// Draws DrawCall at a point that moves from the source to the target over the effect's life.
    /// </summary>
    public class SourceTargetEffect : EffectBase
    {
        public Func<Vector2> SourcePositionGetter;
        public Func<Vector2> TargetPositionGetter;
        public Action<SpriteBatch, Vector2> DrawCall;

        public override void Draw(SpriteBatch spriteBatch)
        {
            DrawCall(spriteBatch, Vector2.Lerp(SourcePositionGetter(), TargetPositionGetter(), Progress));
        }
    }
}
