using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace ShootEvo.Tests
{
    public class Game1Tests
    {
        // What the game draws now: its Draw into a 480x800 target, whatever size the window has.
        static Color Drawn(Game1 game, int x, int y)
        {
            Color[] pixels = new Color[480 * 800];
            using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 480, 800))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                typeof(Game1).GetMethod("Draw", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { new GameTime() });
                game.GraphicsDevice.SetRenderTarget(null);
                target.GetData(pixels);
            }
            return pixels[y * 480 + x];
        }

        [Fact]
        public void StartsAndDrawsTheField()
        {
            using (Game1 game = new Game1())
            {
                game.RunOneFrame();
                Assert.Equal(Color.DarkGreen, Drawn(game, 5, 400));
                Assert.Equal(Color.White, Drawn(game, 240, 60));
            }
        }
    }
}
