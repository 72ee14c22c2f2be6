/*
 * Entry point: runs the game, disposing it when it ends.
 */
namespace DrDash
{
    static class Program
    {
        static void Main()
        {
            using (DashGame game = new DashGame())
                game.Run();
        }
    }
}
