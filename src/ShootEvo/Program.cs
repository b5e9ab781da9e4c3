namespace ShootEvo
{
    static class Program
    {
        //---------------------------------------
        // Start
        //---------------------------------------
        static void Main()
        {
            // The using disposes the game once Run returns, on every way out.
            using (Game1 game = new Game1())
            {
                game.Components.Add(new PhoneInput(game));  // the phone's touch screen and Back key
                game.Run();
            }
        }
    }
}
