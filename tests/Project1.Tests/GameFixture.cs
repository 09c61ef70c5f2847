using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Hotel_Danger;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Project1.Tests
{
    //The one Game1 of the test process, started as Program.Main starts it, on a thread of its own
    public class GameFixture
    {
        public Game1 Game;
        readonly ConcurrentQueue<Action> Actions = new ConcurrentQueue<Action>();
        Runner Loop;

        public GameFixture()
        {
            ManualResetEventSlim created = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                using (Game1 game = new Game1())
                {
                    // Set before created.Set(), because the constructor's caller reads Game and
                    // Loop as soon as Wait returns.
                    Game = game;
                    Loop = new Runner(game, Actions);
                    game.Components.Add(Loop);
                    created.Set();
                    game.Run();
                }
            });
            // game.Run does not return while the tests run; a foreground thread would keep the
            // test process alive after they end.
            thread.IsBackground = true;
            thread.Start();
            created.Wait();
            // Plug polls until the game has started SDL's joysticks, so this runs only once Game1
            // is running.
            VirtualPad.Plug();
        }

        //Runs an action on the game's thread, between frames, and waits for its result
        public T OnGame<T>(Func<T> action)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            Actions.Enqueue(() =>
            {
                // The exception reaches the test thread through the task instead of escaping from
                // the game's Update.
                try { result.SetResult(action()); }
                catch (Exception e) { result.SetException(e); }
            });
            // Actions run only in Update on the game thread, so an OnGame call made from inside an
            // action waits on itself. If frames stop, this fails the test after ten seconds
            // instead of hanging it.
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "the game stopped running frames");
            // A failed action rethrows here wrapped in an AggregateException.
            return result.Task.Result;
        }

        //Holds a button down until the game has drawn two frames with it, then as long up: each
        //frame's input is read after the frame before it was drawn, however slowly the game runs
        public void Press(string button)
        {
            VirtualPad.Hold(button, true);
            WaitForFrames(2);
            VirtualPad.Hold(button, false);
            WaitForFrames(2);
        }

        //Waits until the game has drawn this many more frames
        public void WaitForFrames(int frames)
        {
            // The count starts from the frames already drawn, so frames drawn earlier never count.
            int end = Loop.Frames + frames;
            while (Loop.Frames < end)
                Thread.Sleep(5);
        }

        //Reads, writes and calls Game1's own members on the calling thread: for use inside OnGame and WaitFor
        public T Read<T>(string name)
        {
            // Only private instance fields of Game1 are found. A wrong name gives a null FieldInfo
            // and then a NullReferenceException.
            return (T)Field(name).GetValue(Game);
        }

        public void Write(string name, object value)
        {
            Field(name).SetValue(Game, value);
        }

        public void Invoke(string method)
        {
            // Only private instance methods that take no arguments can be called this way.
            typeof(Game1).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
        }

        public T Get<T>(string name)
        {
            return OnGame(() => Read<T>(name));
        }

        public void Set(string name, object value)
        {
            OnGame(() => { Write(name, value); return true; });
        }

        //Waits until a condition, tested on the game's thread, holds
        public void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Each poll goes through OnGame, so it waits at least one Update. The timeout is
            // checked only after a poll fails.
            while (!OnGame(condition))
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        //No fade running: the screens read the pad again
        public void WaitForScreen(state screen)
        {
            WaitFor(() => Read<state>("State") == screen && Read<int>("Fade") == 0 && Read<int>("FadeTarget") == 0, screen.ToString());
        }

        //The title menu, with pad 1 claimed
        public void ToMenu()
        {
            // Back leaves Play for the title.
            if (Get<state>("State") == state.Play)
                Press("Back");
            WaitForScreen(state.Title);
            // Press_Start true is the PRESS START screen, where Start claims a pad.
            if (Get<bool>("Press_Start"))
                Press("Start");
            WaitFor(() => !Read<bool>("Press_Start"), "the menu");
        }

        //Play, then Ok on the intro: a new level
        public void StartLevel()
        {
            ToMenu();
            Press("A");
            WaitForScreen(state.Intro);
            Press("A");
            WaitForScreen(state.Play);
        }

        //Moves the pointer to a window and presses A there
        public void Select(Point window)
        {
            Vector2 pointer = Get<Vector2>("Pointer");
            // The pointer is moved only right and down, wrapping at 7 columns and 3 rows. For
            // example, X 5 to X 1 takes three presses (5, 6, 0, 1). The count holds only if the
            // game wraps the pointer the same way.
            for (int X = (int)pointer.X; X != window.X; X = (X + 1) % 7)
                Press("DPadRight");
            for (int Y = (int)pointer.Y; Y != window.Y; Y = (Y + 1) % 3)
                Press("DPadDown");
            Press("A");
        }

        //The windows that hold someone the test asks for: a person (1 to 20), a killer (99) or nobody (0)
        public List<Point> Windows(Func<int, bool> who)
        {
            int[,] people = Get<int[,]>("Window_Person");
            List<Point> windows = new List<Point>();
            for (int X = 0; X < 7; X++)
                for (int Y = 0; Y < 3; Y++)
                    if (who(people[X, Y]))
                        windows.Add(new Point(X, Y));
            return windows;
        }

        static FieldInfo Field(string name)
        {
            return typeof(Game1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        //Runs the queued actions after each Update, and counts the frames drawn
        class Runner : DrawableGameComponent
        {
            readonly ConcurrentQueue<Action> Actions;
            /// <summary>
            /// Written on the game thread and polled on test threads. Only Draw writes it, so the
            /// increment is never contended.
            /// </summary>
            public volatile int Frames;

            public Runner(Game game, ConcurrentQueue<Action> actions) : base(game)
            {
                Actions = actions;
            }

            public override void Update(GameTime gameTime)
            {
                // Runs every action queued so far, including ones queued while this loop runs.
                while (Actions.TryDequeue(out Action action))
                    action();
            }

            public override void Draw(GameTime gameTime)
            {
                Frames++;
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
