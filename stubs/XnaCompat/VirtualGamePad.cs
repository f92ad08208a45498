// Stand-in for the Xbox 360 controller (a device): an SDL virtual game controller, attached in the
// SDL library that MonoGame loads, whose buttons follow the keyboard each frame. Arrows = D-pad,
// A/B/X/Y = buttons A/B/X/Y, Space = Start, Backspace = Back. A real pad keeps working beside it.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class VirtualGamePad
    {
        const string Sdl = "libSDL2-2.0.so.0";
        const int GameControllerType = 1;

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();

        // SDL's game controller button numbers.
        static readonly Keys[] keys = { Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Back, Keys.Space, Keys.Up, Keys.Down, Keys.Left, Keys.Right };
        static readonly int[] buttons = { 0, 1, 2, 3, 4, 6, 11, 12, 13, 14 };

        int deviceIndex = -1;
        IntPtr joystick;

        public bool IsAttached { get { return joystick != IntPtr.Zero; } }

        public void Attach()
        {
            if (IsAttached) return;
            deviceIndex = SDL_JoystickAttachVirtual(GameControllerType, 6, 15, 0);
            if (deviceIndex >= 0) joystick = SDL_JoystickOpen(deviceIndex);
        }

        // The pad is unplugged; MonoGame sees it gone from the next frame.
        public void Detach()
        {
            if (!IsAttached) return;
            SDL_JoystickDetachVirtual(deviceIndex);
            joystick = IntPtr.Zero;
        }

        // The buttons take the keyboard's state at once, so a key and its button are new in the
        // same frame.
        public void Follow(KeyboardState keyboard)
        {
            if (!IsAttached) return;
            for (int i = 0; i < keys.Length; i++)
                SDL_JoystickSetVirtualButton(joystick, buttons[i], keyboard.IsKeyDown(keys[i]) ? (byte)1 : (byte)0);
            SDL_JoystickUpdate();
        }
    }
}
