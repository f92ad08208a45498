// Stand-in for the Xbox 360 controller (a device): an SDL virtual game controller, attached in the
// SDL library that MonoGame loads, whose buttons follow the keyboard each frame. Arrows = D-pad,
// A/B/X/Y = buttons A/B/X/Y, Space = Start, Backspace = Back. A real pad keeps working beside it.
// Its motors keep the last speeds the game set, as LeftMotor and RightMotor.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class VirtualGamePad
    {
        const string Sdl = "libSDL2-2.0.so.0";
        const int GameControllerType = 1;

        // SDL_VirtualJoystickDesc, version 1.
        [StructLayout(LayoutKind.Sequential)]
        struct VirtualJoystickDesc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendorId, productId, padding;
            public uint buttonMask, axisMask;
            public IntPtr name, userdata, update, setPlayerIndex, rumble, rumbleTriggers, setLED, sendEffect;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int RumbleCallback(IntPtr userdata, ushort low, ushort high);

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int deviceIndex);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern void SDL_JoystickUpdate();

        // SDL's game controller button numbers.
        static readonly Keys[] keys = { Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Back, Keys.Space, Keys.Up, Keys.Down, Keys.Left, Keys.Right };
        static readonly int[] buttons = { 0, 1, 2, 3, 4, 6, 11, 12, 13, 14 };

        int deviceIndex = -1;
        IntPtr joystick;
        readonly RumbleCallback rumble;

        public bool IsAttached { get { return joystick != IntPtr.Zero; } }

        // Motor speeds from 0 to 1: left is the low-frequency motor, right the high-frequency one.
        public float LeftMotor { get; private set; }
        public float RightMotor { get; private set; }

        public VirtualGamePad()
        {
            rumble = (userdata, low, high) =>
            {
                LeftMotor = low / 65535f;
                RightMotor = high / 65535f;
                return 0;
            };
        }

        public void Attach()
        {
            if (IsAttached) return;
            var desc = new VirtualJoystickDesc
            {
                version = 1, type = GameControllerType, naxes = 6, nbuttons = 15,
                rumble = Marshal.GetFunctionPointerForDelegate(rumble),
            };
            deviceIndex = SDL_JoystickAttachVirtualEx(ref desc);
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
