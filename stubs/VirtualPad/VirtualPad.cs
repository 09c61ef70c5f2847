//Stand-in for the Xbox 360 controller, which these machines don't have: a virtual game
//controller in the SDL that MonoGame loaded, which MonoGame then reads as PlayerIndex.One.
//VirtualPad serves callers in the game's process (the tests); StartupHook, named in
//DOTNET_STARTUP_HOOKS, plugs it in and presses the buttons that standard input names.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

public static class VirtualPad
{
    const string SDL = "libSDL2-2.0.so.0";
    const uint SDL_INIT_JOYSTICK = 0x200;
    const int SDL_JOYSTICK_TYPE_GAMECONTROLLER = 1;

    [DllImport(SDL)] static extern uint SDL_WasInit(uint flags);
    [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
    [DllImport(SDL)] static extern int SDL_JoystickDetachVirtual(int device_index);
    [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int device_index);
    [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

    //SDL's game controller button numbers, by MonoGame's names
    public static readonly Dictionary<string, int> Buttons = new Dictionary<string, int>
    {
        { "A", 0 }, { "B", 1 }, { "X", 2 }, { "Y", 3 }, { "Back", 4 }, { "Start", 6 }, { "LeftShoulder", 9 },
        { "DPadUp", 11 }, { "DPadDown", 12 }, { "DPadLeft", 13 }, { "DPadRight", 14 }
    };

    static int Index = -1;
    static IntPtr Joystick;

    //Waits until the game has started SDL's joysticks, then plugs the pad in
    public static void Plug()
    {
        while (SDL_WasInit(SDL_INIT_JOYSTICK) == 0)
            Thread.Sleep(50);
        Index = SDL_JoystickAttachVirtual(SDL_JOYSTICK_TYPE_GAMECONTROLLER, 6, 15, 0);
        Joystick = SDL_JoystickOpen(Index);
    }

    public static void Unplug()
    {
        SDL_JoystickDetachVirtual(Index);
        Joystick = IntPtr.Zero;
    }

    public static void Hold(string button, bool down)
    {
        SDL_JoystickSetVirtualButton(Joystick, Buttons[button], (byte)(down ? 1 : 0));
    }

    //Holds the button down for a few frames, then lets it go and waits as long again
    public static void Press(string button)
    {
        Hold(button, true);
        Thread.Sleep(100);
        Hold(button, false);
        Thread.Sleep(100);
    }
}

public class StartupHook
{
    public static void Initialize()
    {
        Thread thread = new Thread(Read);
        thread.IsBackground = true;
        thread.Start();
    }

    static void Read()
    {
        VirtualPad.Plug();
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 1 && VirtualPad.Buttons.ContainsKey(words[0]))
                VirtualPad.Press(words[0]);
            else if (words.Length == 2 && words[0] == "wait" && int.TryParse(words[1], out int milliseconds))
                Thread.Sleep(milliseconds);
            else if (words.Length == 1 && words[0] == "unplug")
                VirtualPad.Unplug();
            else if (words.Length == 1 && words[0] == "plug")
                VirtualPad.Plug();
            else
                Console.Error.WriteLine("VirtualPad takes: " + string.Join(", ", VirtualPad.Buttons.Keys) + ", wait N, unplug, plug");
        }
    }
}
