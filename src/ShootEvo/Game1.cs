/*
 * Runs a portrait flick-to-shoot game: the player flicks a ball up the screen past a wandering
 * monster toward a goal, and each shot ends as a goal, a miss on the frame or off-screen, or a
 * block by the monster. Update reads gestures, moves the ball and monster, and settles the
 * outcome; each outcome then records the shot, recounts goals from the last minute, saves totals
 * to isolated storage, and starts a pause of about three seconds. Draw shows the elapsed time,
 * tints sprites by outcome, and shows the score panel only during that pause. Totals and the high
 * score survive restarts through the three-line file that SaveData writes and LoadData reads.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

using System.IO;

namespace ShootEvo
{
    public class Game1 : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Texture2D Ball;
        Texture2D Goal;
        Texture2D Monster;
        Vector2 BallLocation;
        Vector2 MonsterLocation;
        /// <summary>
        /// Pixels moved per update; (0,0) means the ball is at rest and a flick may fire it.
        /// </summary>
        Vector2 BallSpeed;
        Vector2 MonsterSpeed;
        /// <summary>
        /// HitMonster, GoalIn and HitGoal record how the current shot ended; any one of them set
        /// makes Update reset the field once the pause ends.
        /// </summary>
        bool HitMonster;
        /// <summary>
        /// Frames left in the result pause; at 30 updates per second, 90 frames is about three
        /// seconds.
        /// </summary>
        int WaitCounter;
        bool GoalIn;
        bool HitGoal;
        /// <summary>
        /// Slot in the ShootTime and GoalSuccess ring buffers for the latest shot; it advances
        /// before each write, so the first shot lands in slot 1 and slot 0 is used only after
        /// wrapping.
        /// </summary>
        int CurrentShoot;           // Current Shoot Number
        int Current60secGoals;      // Goals in 60 sec.
        int GoalHighScore60secGoals;// Goal High Score in 60 sec.
        int TotalShoot;             // Total Shoot Number
        int TotalGoal;              // Total Goal Number
        float CurrentShootPercent;  // % of success
        SpriteFont TextFont1;       // Status FONT
        SpriteFont TextFont2;       // Time FONT
        const int MaxShoot = 200;   // Save Shoot Data MAX
        DateTime[] ShootTime = new DateTime[MaxShoot]; // Shoot Time (for 60 sec.) 
        bool[] GoalSuccess = new bool[MaxShoot];       // Goal Success (for 60 sec.)
        DateTime GameStartTime;     // Time that game start
        TimeSpan PassedTime;        // Time that from start to now

        //---------------------------------------
        // Initialize
        //---------------------------------------
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // Fixed 480x800 portrait back buffer; the hard-coded bounds in Update and Draw assume
            // this size.
            graphics.SupportedOrientations = DisplayOrientation.Portrait;
            graphics.PreferredBackBufferHeight = 800;
            graphics.PreferredBackBufferWidth = 480;
            graphics.IsFullScreen = true;

            // Frame Rate
            this.TargetElapsedTime = TimeSpan.FromTicks(333333); // 30Hz
            // While the game is inactive, the framework sleeps this long between frames.
            this.InactiveSleepTime = TimeSpan.FromSeconds(1);

        }

        protected override void Initialize()
        {
            // Gestures
            TouchPanel.EnabledGestures = GestureType.Flick | GestureType.Tap;

            // Initialie Data
            InitializeData();

            // Clear Shoot Data
            for (int i = 0; i < MaxShoot; i++)
            {
                // Tick 0 lies far outside any 60-second window, so cleared slots never count in
                // Calc60secShoot.
                ShootTime[i] = new DateTime(0);
                GoalSuccess[i] = false;
            }

            // Elapsed time counts from game start, not from the first shot, and is not saved.
            GameStartTime = DateTime.Now;

            // Load Data (High Score and Last Time)
            LoadData();

            // LoadData runs before base.Initialize, so saved totals replace the zero defaults
            // before LoadContent or the first Update.
            base.Initialize();
        }

        // Initialie Data
        void InitializeData()
        {

            // Starting spot near the bottom centre; InitializeData also runs after every finished
            // shot.
            BallLocation.X = 210;
            BallLocation.Y = 740;
            BallSpeed.X = 0;
            BallSpeed.Y = 0;

            Random RandomXY = new Random();
            MonsterLocation.X = 140;
            MonsterLocation.Y = 200;
            // X speed falls in -10..10 and Y speed in -5..5 pixels per update; Next(n) returns
            // 0..n-1.
            MonsterSpeed.X = RandomXY.Next(21) - 10;
            MonsterSpeed.Y = RandomXY.Next(11) - 5;
            HitMonster = false;
            WaitCounter = 0;
            GoalIn = false;
            HitGoal = false;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            Ball = Content.Load<Texture2D>("ball");
            Goal = Content.Load<Texture2D>("goal");
            Monster = Content.Load<Texture2D>("monster");
            TextFont1 = Content.Load<SpriteFont>("SpriteFont1");
            TextFont2 = Content.Load<SpriteFont>("SpriteFont2");

        }
        protected override void UnloadContent()
        {

        }

        //---------------------------------------
        // Main Rotine
        //---------------------------------------
        protected override void Update(GameTime gameTime)
        {
            // Exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // Total Time passed
            PassedTime = DateTime.Now - GameStartTime;

            // Gestures
            bool Shot = false;
            // Stops after one accepted flick, so flicks queued after it stay for later frames.
            while (!Shot && TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();

                switch (gesture.GestureType)
                {
                    case GestureType.Flick:     // Shoot
                        // Flicks are ignored while the ball is moving, so only one shot is ever in
                        // flight.
                        if (BallSpeed.X == 0 && BallSpeed.Y == 0)
                        {
                            // The flick Delta is scaled down by 50, so a Delta of (100, -1500)
                            // gives a speed of (2, -30) pixels per update; negative Y sends the
                            // ball up.
                            BallSpeed.X = gesture.Delta.X / 50;
                            BallSpeed.Y = gesture.Delta.Y / 50;
                            ++TotalShoot;
                            ++CurrentShoot;
                            // Wraps the ring buffer after 200 shots; older slots are overwritten.
                            if (CurrentShoot >= MaxShoot) CurrentShoot = 0;
                            ShootTime[CurrentShoot] = DateTime.Now;
                            Shot = true;
                        }
                        break;
                    case GestureType.Tap: // Skip WaitCounter
                        // Setting the counter to 0 ends the pause on this frame, which also hides
                        // the score panel.
                        if (WaitCounter > 0) WaitCounter = 0;
                        break;
                }
            }

            // Wait Timer
            if (WaitCounter > 0)
            {
                WaitCounter--;
                // During the pause the rate is recomputed and the update returns early, skipping
                // movement, collision and base.Update; for example, 3 goals in 4 shots gives 75.
                CurrentShootPercent = ((float)TotalGoal / TotalShoot) * 100;
                return;
            }

            // Initialie 
            if (HitGoal || HitMonster || GoalIn) InitializeData();

            // Ball Location
            BallLocation.X += BallSpeed.X;
            BallLocation.Y += BallSpeed.Y;
            // Monster Move
            Random RandomXY = new Random();
            // Each update has a 1-in-15 chance of picking a new random monster speed.
            if (RandomXY.Next(15) == 0) // 1/15 chance for change speed
            {
                MonsterSpeed.X = RandomXY.Next(21) - 10;
                MonsterSpeed.Y = RandomXY.Next(11) - 5;
            }
            MonsterLocation.X += MonsterSpeed.X;
            MonsterLocation.Y += MonsterSpeed.Y;
            // Monster bouce off the wall
            if (MonsterLocation.X < 30 || MonsterLocation.X > 450 - Monster.Width)
                MonsterSpeed.X = -MonsterSpeed.X;
            // The position is not clamped, so the monster can overshoot a bound by one step before
            // the reversed speed brings it back.
            if (MonsterLocation.Y < 200 || MonsterLocation.Y > 400)
                MonsterSpeed.Y = -MonsterSpeed.Y;

            // Intersect ball and monster
            Rectangle ballRectangle = new Rectangle((int)BallLocation.X, (int)BallLocation.Y, Ball.Width, Ball.Height);
            int MonsterMargin = 15;
            // The monster's hit box is shrunk by 15 pixels on each side; a 100x100 monster at
            // (140,200) gives the box (155,215,70,70).
            Rectangle monsterRectangle = new Rectangle((int)MonsterLocation.X + MonsterMargin, (int)MonsterLocation.Y + MonsterMargin, Monster.Width - MonsterMargin*2, Monster.Height - MonsterMargin*2);
            if (ballRectangle.Intersects(monsterRectangle))
            {
                HitMonster = true;          // Balk by Monster
                WaitCounter = 90;
                GoalSuccess[CurrentShoot] = false;
                Calc60secShoot();
            }
            else if (BallLocation.Y < 120) // Ball is at Goal Field
            {
                // Above Y 120 the ball is scored: inside the 50 to 430-minus-ball-width span is a
                // goal, outside it counts as hitting the frame.
                if (BallLocation.X < 50 || BallLocation.X > 430 - Ball.Width)
                {
                    HitGoal = true;         //   Ball Hit Goal Frame (Nice Shoot)
                    GoalSuccess[CurrentShoot] = false;
                    Calc60secShoot();
                }
                else
                {
                    GoalIn = true;              //   Ball in the Goal (GOOOOOOAL!)
                    TotalGoal++;                //   Goal Count
                    GoalSuccess[CurrentShoot] = true;
                    Calc60secShoot();
                }
                // Either goal-field result starts the same 90-frame pause as a block.
                WaitCounter = 90;
            }

            // Ball Out of Monitor
            if (BallLocation.X < - Ball.Width || BallLocation.X > 480 || BallLocation.Y > 800)
            {
                // A ball off the left, right or bottom edge counts as a miss, like a frame hit;
                // leaving through the top is already covered by the goal-field check.
                HitGoal = true;
                GoalSuccess[CurrentShoot] = false;
                Calc60secShoot();
                WaitCounter = 90;
            }

            base.Update(gameTime);
        }


        //---------------------------------------
        // Calculate Goals in 60 sec. Total
        //---------------------------------------
        void Calc60secShoot()
        {
            // Scans all 200 slots and counts successful shots fired less than one minute before
            // now; the count is not persisted.
            TimeSpan _60sec = new TimeSpan(0, 1, 0);
            Current60secGoals = 0;
            DateTime CheckTime = DateTime.Now;
            for (int i = 0; i < MaxShoot; i++)
            {
                if (GoalSuccess[i] && CheckTime.Subtract(ShootTime[i]) < _60sec)
                    Current60secGoals++;
            }

            // Check the High Score
            if (Current60secGoals > GoalHighScore60secGoals)
                GoalHighScore60secGoals = Current60secGoals;

            // Every finished shot rewrites the save file, including when the high score has not
            // changed.
            SaveData();

        }

        //---------------------------------------
        // Save High Score, Last Time
        //---------------------------------------
        void SaveData()
        {
            System.IO.IsolatedStorage.IsolatedStorageFile isoStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces any earlier file, so the file always holds exactly the
            // three values written below.
            System.IO.IsolatedStorage.IsolatedStorageFileStream isoStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream("data.txt", FileMode.Create, isoStore);
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(isoStream))
            {
                // Write your data to be saved to text file 
                writer.WriteLine(TotalShoot.ToString());
                // Line order TotalShoot, TotalGoal, high score must match the reads in LoadData.
                writer.WriteLine(TotalGoal.ToString());
                writer.WriteLine(GoalHighScore60secGoals.ToString());
                writer.Flush();
                writer.Close();
            }
        }
        // Load High Score, Last Time
        void LoadData()
        {
            System.IO.IsolatedStorage.IsolatedStorageFile isoStore = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
            // On first run no file exists and the totals stay at zero.
            if (isoStore.FileExists("data.txt"))
            {
                System.IO.IsolatedStorage.IsolatedStorageFileStream
                    isoStream = new System.IO.IsolatedStorage.IsolatedStorageFileStream("data.txt", System.IO.FileMode.Open, isoStore);
                // Open the text file using a stream reader for read
                using (System.IO.StreamReader reader = new System.IO.StreamReader(isoStream))
                {
                    // Read data from text file 
                    TotalShoot = int.Parse(reader.ReadLine());
                    // int.Parse throws on a non-numeric line and on the null that ReadLine returns
                    // past the end of a short file.
                    TotalGoal = int.Parse(reader.ReadLine());
                    GoalHighScore60secGoals = int.Parse(reader.ReadLine());
                    reader.Close();
                }
            }
        }
        //---------------------------------------
        // Draw
        //---------------------------------------
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkGreen);

            spriteBatch.Begin();

            String PassedTimeStr;
            // 0hour:
            PassedTimeStr = PassedTime.Minutes.ToString("00") + ":" + PassedTime.Seconds.ToString("00");
            // Under an hour the time shows as mm:ss; 1 h 5 min 7 s shows as 01:05:07 and is drawn
            // 20 pixels higher.
            if (PassedTime.TotalHours < 1)
            {
                spriteBatch.DrawString(TextFont2, PassedTimeStr, new Vector2(0, 780), Color.LightGreen);
            }
            else if (PassedTime.TotalDays < 1)
            {
                // Minutes and Seconds are components in 0..59, so hours and days are shown as
                // separate fields.
                spriteBatch.DrawString(TextFont2, PassedTime.Hours.ToString("00") + ":" + PassedTimeStr, new Vector2(00, 760), Color.LightGreen);
            }
            else
            {
                spriteBatch.DrawString(TextFont2, PassedTime.Days.ToString() + 
                    "day(s) " + PassedTime.Hours.ToString("00") + ":" + PassedTimeStr, new Vector2(0, 760), Color.LightGreen);
            }


            // Status Color
            if (GoalIn)
                spriteBatch.Draw(Goal, new Vector2(40, 0), Color.Yellow);
            else if (HitGoal)
                spriteBatch.Draw(Goal, new Vector2(40, 0), Color.Red);
            else spriteBatch.Draw(Goal, new Vector2(40, 0), Color.White);

            // Status Color
            if (HitMonster) spriteBatch.Draw(Monster, MonsterLocation, Color.DarkRed);
            else spriteBatch.Draw(Monster, MonsterLocation, Color.White);

            // Status Color
            if (HitMonster) spriteBatch.Draw(Ball, BallLocation, Color.Red);
            else spriteBatch.Draw(Ball, BallLocation, Color.White);
            // Write Score
            if (WaitCounter > 5)
            {
                // Singular and plural labels are padded to keep the values lined up in one column.
                if (TotalShoot > 1)
                    spriteBatch.DrawString(TextFont1, "Total Shoots : " + TotalShoot.ToString(), new Vector2(35, 300), Color.Aqua);
                else
                    spriteBatch.DrawString(TextFont1, "Total Shoot  : " + TotalShoot.ToString(), new Vector2(35, 300), Color.Aqua);

                if (TotalGoal > 1)
                    spriteBatch.DrawString(TextFont1, "Total Goals  : " + TotalGoal.ToString(), new Vector2(35, 350), Color.Aqua);
                else
                    spriteBatch.DrawString(TextFont1, "Total Goal   : " + TotalGoal.ToString(), new Vector2(35, 350), Color.Aqua);

                spriteBatch.DrawString(TextFont1, "% of Success : " + CurrentShootPercent.ToString("0.00") + "%", new Vector2(35, 400), Color.Beige);

                spriteBatch.DrawString(TextFont1, "Goals in latest 1 minute:", new Vector2(5, 550), Color.LightCyan);
                // The singular form starts 20 pixels further right to keep the shorter line
                // roughly centred.
                if(Current60secGoals > 1)
                    spriteBatch.DrawString(TextFont1, Current60secGoals.ToString() + " Goals", new Vector2(170, 600), Color.LightCyan);
                else
                    spriteBatch.DrawString(TextFont1, Current60secGoals.ToString() + " Goal", new Vector2(190, 600), Color.LightCyan);

                if (GoalHighScore60secGoals > 1)
                    spriteBatch.DrawString(TextFont1, "High Score : " + GoalHighScore60secGoals.ToString() + " Goals", new Vector2(35, 650), Color.Beige);
                else
                    spriteBatch.DrawString(TextFont1, "High Score : " + GoalHighScore60secGoals.ToString() + " Goal", new Vector2(50, 650), Color.Beige);

            }

            spriteBatch.End();

            base.Draw(gameTime);

        }
    }
}
