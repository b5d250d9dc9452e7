using Microsoft.Xna.Framework.Input;

namespace Wellatia
{
    /// <summary>
    /// One of the four players; Source is the counter of the food carried, so a dropped item can
    /// fly back to it.
    /// </summary>
    public class Player : GameObject
    {
        public int Team;
        public Keys RotateLeftKey;
        public Keys RotateRightKey;
        public string Name;
        public Source Source;
    }
}
