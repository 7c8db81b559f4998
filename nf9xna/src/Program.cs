/*
 * The start: runs Game1, which the phone's XNA host created by itself.
 */
namespace nf9_xna
{
    public static class Program
    {
        public static void Main()
        {
            using (var game = new Game1())
            {
                game.Run();
            }
        }
    }
}
