using System;

namespace ShootEvo
{
    static class Program
    {
        //---------------------------------------
        // Start
        //---------------------------------------
        static void Main()
        {
            using (Game1 game = new Game1())
                game.Run();
        }
    }
}
