/*
 * Runs a Game1 frame by frame, as Program starts it with PhoneInput, and checks what it draws and
 * what it saves. Gestures go straight into the window's internal gesture queue, so a flick or tap
 * reaches the game on its next frames without any mouse input. Drawn renders one Draw into an
 * offscreen 480x800 target and reads back one pixel, and Saved reads the totals file from isolated
 * storage. xUnit builds a new instance for each test, so the constructor deletes that file before
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace ShootEvo.Tests
{
    // One class: the tests share the process's data.txt and run one after another.
    public class Game1Tests
    {
        /// <summary>
        /// These are the same SDL calls PhoneInput makes, so BackExits can press Back on a virtual
        /// controller of its own.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        /// <summary>
        /// These flags reach the non-public instance members of Game1 and of MonoGame's touch
        /// state.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public Game1Tests()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            // Without this, totals from an earlier test would carry over, and a first goal would
            // read "2 1 1" instead of "1 1 1".
            if (store.FileExists("data.txt")) store.DeleteFile("data.txt");
        }

        // A Game1 as Program starts it, after its first frame.
        static Game1 Start()
        {
            Game1 game = new Game1();
            game.Components.Add(new PhoneInput(game));
            // The first frame runs Initialize, so GraphicsDevice and PhoneInput's touch state
            // exist before a test touches them.
            game.RunOneFrame();
            return game;
        }

        // A gesture as the phone's touch panel hands it on.
        static void Gesture(Game1 game, GestureType type, float dx = 0, float dy = 0)
        {
            object touchState = typeof(GameWindow).GetField("TouchPanelState", Private).GetValue(game.Window);
            Queue<GestureSample> gestures = (Queue<GestureSample>)touchState.GetType().GetField("GestureList", Private).GetValue(touchState);
            // TouchPanel.ReadGesture dequeues from this queue, so the sample arrives as if the
            // recogniser had made it: at (240, 760), with (dx, dy) as its Delta.
            gestures.Enqueue(new GestureSample(type, TimeSpan.Zero, new Vector2(240, 760), Vector2.Zero, new Vector2(dx, dy), Vector2.Zero));
        }

        // A flick, and the three frames that take a (0, -15000) flick into the goal field.
        static void Shoot(Game1 game, float dx, float dy)
        {
            Gesture(game, GestureType.Flick, dx, dy);
            // Every flick in these tests is judged after these same three frames.
            for (int i = 0; i < 3; i++) game.RunOneFrame();
        }

        static void Tap(Game1 game)
        {
            Gesture(game, GestureType.Tap);
            game.RunOneFrame();
        }

        // What data.txt holds: total shoots, total goals, high score.
        static string Saved()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (StreamReader reader = new StreamReader(store.OpenFile("data.txt", FileMode.Open)))
                return reader.ReadToEnd().Replace(Environment.NewLine, " ").Trim();
        }

        // What the game draws now: its Draw into a 480x800 target, whatever size the window has.
        static Color Drawn(Game1 game, int x, int y)
        {
            Color[] pixels = new Color[480 * 800];
            using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, 480, 800))
            {
                game.GraphicsDevice.SetRenderTarget(target);
                // Draw is protected, so it is invoked by reflection with the target bound;
                // unbinding it afterwards lets GetData read the finished pixels.
                typeof(Game1).GetMethod("Draw", Private).Invoke(game, new object[] { new GameTime() });
                game.GraphicsDevice.SetRenderTarget(null);
                target.GetData(pixels);
            }
            // Rows are 480 wide, so (240, 60) is index 60*480+240 = 29040.
            return pixels[y * 480 + x];
        }

        [Fact]
        public void StartsAndDrawsTheField()
        {
            using (Game1 game = Start())
            {
                Assert.Equal(Color.DarkGreen, Drawn(game, 5, 400));
                Assert.Equal(Color.White, Drawn(game, 240, 60));
            }
        }

        [Fact]
        public void AStraightFlickIsAGoal()
        {
            using (Game1 game = Start())
            {
                // (0, -15000) points straight up from the gesture's start at (240, 760).
                Shoot(game, 0, -15000);
                Assert.Equal(Color.Yellow, Drawn(game, 240, 60));
                Assert.Equal("1 1 1", Saved());
            }
        }

        [Theory]
        [InlineData(-4000, -15000)]     // into the goal frame
        [InlineData(0, 15000)]          // out of the screen
        public void AFlickIntoTheFrameOrOutOfTheScreenIsNoGoal(float dx, float dy)
        {
            using (Game1 game = Start())
            {
                ((bool[])typeof(Game1).GetField("GoalSuccess", Private).GetValue(game))[1] = true;  // slot 1 as a goal 200 shots ago left it
                // -4000 sideways ends in the goal frame, and +15000 goes down off the screen;
                // either way the shot counts with no goal.
                Shoot(game, dx, dy);
                Assert.Equal(Color.Red, Drawn(game, 240, 60));
                Assert.Equal("1 0 0", Saved());
                // The tap ends the wait, so the second flick is taken and its goal brings the
                // totals to "2 1 1".
                Tap(game);
                Shoot(game, 0, -15000);
                Assert.Equal("2 1 1", Saved());
            }
        }

        [Fact]
        public void TheMonsterInThePathBlocksTheBall()
        {
            using (Game1 game = Start())
            {
                typeof(Game1).GetField("MonsterLocation", Private).SetValue(game, new Vector2(190, 430));
                // The location is read again after the shot, so the pixel check follows wherever
                // the monster is by then.
                Shoot(game, 0, -5000);
                Vector2 monster = (Vector2)typeof(Game1).GetField("MonsterLocation", Private).GetValue(game);
                Assert.Equal(Color.DarkRed, Drawn(game, (int)monster.X + 50, (int)monster.Y + 90));
                Assert.Equal("1 0 0", Saved());
            }
        }

        [Fact]
        public void TotalsAndHighScoreSurviveARestart()
        {
            using (IsolatedStorageFileStream stream = IsolatedStorageFile.GetUserStoreForApplication().CreateFile("data.txt"))
            using (StreamWriter writer = new StreamWriter(stream))
                writer.Write("5\n2\n3\n");
            using (Game1 game = Start())
            {
                Shoot(game, 0, -15000);
                Assert.Equal("6 3 3", Saved());
            }
        }

        [Fact]
        public void ATapEndsTheWaitEarly()
        {
            using (Game1 game = Start())
            {
                Shoot(game, 0, -15000);
                Assert.Equal(Color.Yellow, Drawn(game, 240, 60));
                Tap(game);
                // The tap turns (240, 60) back from yellow to white within one frame.
                Assert.Equal(Color.White, Drawn(game, 240, 60));
            }
        }

        [Fact]
        public void BackExits()
        {
            using (Game1 game = new Game1())
            {
                bool exiting = false;
                game.Exiting += (sender, args) => exiting = true;
                IntPtr pad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));   // a game controller
                // No PhoneInput is added here, so this press is the only Back the game sees, and
                // one frame must raise Exiting.
                SDL_JoystickSetVirtualButton(pad, 4, 1);                                // Back pressed
                game.RunOneFrame();
                Assert.True(exiting);
            }
        }
    }
}
