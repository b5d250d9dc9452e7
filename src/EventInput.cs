using System;
using Microsoft.Xna.Framework;

namespace Wellatia
{
    /// <summary>
    /// Passes the game window's typed characters (Tab, Enter and Backspace included) and key
    /// presses on to the screens.
    /// </summary>
    public static class EventInput
    {
        public static event EventHandler<CharacterEventArgs> CharEntered;
        public static event EventHandler<KeyEventArgs> KeyDown;

        public static void Initialize(GameWindow window)
        {
            window.TextInput += (sender, e) =>
            {
                if (CharEntered != null) CharEntered(sender, new CharacterEventArgs(e.Character));
            };
            window.KeyDown += (sender, e) =>
            {
                if (KeyDown != null) KeyDown(sender, new KeyEventArgs(e.Key));
            };
        }
    }
}
