/*
 * Runs the game loop and disposes the game once it ends.
 */
namespace Wellatia
{
    public static class Program
    {
        static void Main()
        {
            using (var game = new Game())
            {
                game.Run();
            }
        }
    }
}
