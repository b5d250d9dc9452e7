using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Wellatia.Effects
{
    /// <summary>
    /// Tells the player, for as long as the effect lives, that the name may not stay empty.
    /// </summary>
    public class ShortErrorMessage : EffectBase
    {
        const string text = "Bitte einen Namen eingeben!";

        public override void Draw(SpriteBatch spriteBatch)
        {
            var position = new Vector2(Game.Width / 2f, 460) - font.MeasureString(text) / 2;
            spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black);
            spriteBatch.DrawString(font, text, position, Color.Red);
        }
    }
}
