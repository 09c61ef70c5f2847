using System;
using System.Collections.Concurrent;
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

        public GameFixture()
        {
            ManualResetEventSlim created = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                using (Game1 game = new Game1())
                {
                    Game = game;
                    game.Components.Add(new Runner(game, Actions));
                    created.Set();
                    game.Run();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            created.Wait();
        }

        //Runs an action on the game's thread, between frames, and waits for its result
        public T OnGame<T>(Func<T> action)
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            Actions.Enqueue(() =>
            {
                try { result.SetResult(action()); }
                catch (Exception e) { result.SetException(e); }
            });
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)), "the game stopped running frames");
            return result.Task.Result;
        }

        //Reads a field of Game1 on the calling thread: for use inside OnGame and WaitFor
        public T Read<T>(string name)
        {
            return (T)Field(name).GetValue(Game);
        }

        public T Get<T>(string name)
        {
            return OnGame(() => Read<T>(name));
        }

        public void Set(string name, object value)
        {
            OnGame(() => { Field(name).SetValue(Game, value); return true; });
        }

        public object Call(string name)
        {
            return OnGame(() => typeof(Game1).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null));
        }

        //Waits until a condition, tested on the game's thread, holds
        public void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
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

        static FieldInfo Field(string name)
        {
            return typeof(Game1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        class Runner : GameComponent
        {
            readonly ConcurrentQueue<Action> Actions;

            public Runner(Game game, ConcurrentQueue<Action> actions) : base(game)
            {
                Actions = actions;
            }

            public override void Update(GameTime gameTime)
            {
                while (Actions.TryDequeue(out Action action))
                    action();
            }
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
