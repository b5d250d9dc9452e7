/*
 * Carries one pressed key from EventInput to the screens listening for it.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Wellatia
{
    public class KeyEventArgs : EventArgs
    {
        public Keys Key;

        public KeyEventArgs(Keys key)
        {
            Key = key;
        }
    }
}
