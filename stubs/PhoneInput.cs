// Stand-in for the phone's touch screen and Back key, which these machines lack.
// The left mouse button is the finger: its press, move and release are handed to MonoGame's
// touch panel as a mouse touch, whose own recogniser makes the Flick and the Tap.
// Escape is the Back key: it presses Back on a virtual SDL game controller, read by GamePad.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace ShootEvo
{
    public class PhoneInput : DrawableGameComponent
    {
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport("libSDL2-2.0.so.0")]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        object TouchState;          // the window's TouchPanelState (internal in MonoGame 3.8.3)
        MethodInfo AddEvent;        // TouchPanelState.AddEvent(id, state, position, isMouse)
        IntPtr BackPad;             // the virtual game controller
        bool FingerDown;

        public PhoneInput(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            TouchPanel.EnableMouseGestures = true;
            TouchState = typeof(GameWindow).GetField("TouchPanelState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.Window);
            AddEvent = TouchState.GetType().GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
            BackPad = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0)); // 1: game controller
            base.Initialize();
        }

        // Draw, not Update: Game1 skips base.Update while it waits, but always ends in base.Draw.
        public override void Draw(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            if (down || FingerDown)
            {
                TouchLocationState state = !FingerDown ? TouchLocationState.Pressed : down ? TouchLocationState.Moved : TouchLocationState.Released;
                AddEvent.Invoke(TouchState, new object[] { 1, state, new Vector2(mouse.X, mouse.Y), true });
            }
            FingerDown = down;

            SDL_JoystickSetVirtualButton(BackPad, 4, (byte)(Keyboard.GetState().IsKeyDown(Keys.Escape) ? 1 : 0)); // 4: Back
        }
    }
}
