/*
 * Carries one typed character from EventInput to the screens listening for it.
 */
using System;

namespace Wellatia
{
    public class CharacterEventArgs : EventArgs
    {
        public char Character;

        public CharacterEventArgs(char character)
        {
            Character = character;
        }
    }
}
