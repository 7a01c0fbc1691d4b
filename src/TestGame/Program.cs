/*
 * Entry point: builds the test game, runs its loop, then disposes it.
 */
namespace TestGame
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
