/*
 * Drives the one shared Game1 through the player's jobs by pressing buttons on the virtual pad
 * from the test thread. Each Get, Set and WaitFor reads or writes Game1's private fields on the
 * game's thread, between frames. Each test begins wherever the previous test left the game, so the
 * tests first call ToMenu or StartLevel, and several of them end by pressing Back to the title.
 * Some tests write Saved, Total_Safe, Level or Killed directly to reach a win, a loss or the level
 * limit without playing every move.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Hotel_Danger;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Project1.Tests
{
    //One test a job of the player's, driven with the virtual pad
    [Collection("Game")]
    public class GameTests
    {
        readonly GameFixture Game;

        public GameTests(GameFixture game)
        {
            Game = game;
        }

        [Fact]
        public void StartShowsTheTitleWithContentAndMusic()
        {
            // The first test to run can meet the title while it is still fading in, and the pad is
            // only read once no fade is running.
            Game.WaitForScreen(state.Title);
            Assert.NotNull(Game.Get<SpriteFont>("Font"));
            Assert.All(Game.Get<Texture2D[]>("image_people"), Assert.NotNull);
            Assert.NotNull(Game.Get<Texture2D>("image_building"));
            // The cue can start some frames after the title appears, so this polls instead of
            // asserting once.
            Game.WaitFor(() => Game.Read<Cue>("Music").IsPlaying, "music");
        }

        [Fact]
        public void StartClaimsThePadAndBackReturnsToPressStart()
        {
            Game.ToMenu();
            // The virtual pad is read as PlayerIndex.One, so claiming it with Start stores index
            // 0.
            Assert.Equal(0, Game.Get<int>("Primary_Pad"));
            Game.Press("Back");
            Game.WaitFor(() => Game.Read<bool>("Press_Start"), "PRESS START");
            // The pause gives a wrongly started fade time to show, so the check below would catch
            // Back leaving the title instead of going back to PRESS START.
            Thread.Sleep(300);
            Assert.Equal(state.Title, Game.Get<state>("State"));
            // Claims the pad again, so the game is left at the menu.
            Game.Press("Start");
            Game.WaitFor(() => !Game.Read<bool>("Press_Start"), "the menu");
        }

        [Fact]
        public void LeftShoulderTurnsTheMusicOffAndOn()
        {
            Game.ToMenu();
            Game.WaitFor(() => Game.Read<Cue>("Music").IsPlaying, "music");
            // Keeps the cue object itself: the next checks test both this cue and whatever cue the
            // field holds later.
            Cue playing = Game.Get<Cue>("Music");
            Game.Press("LeftShoulder");
            Assert.False(Game.Get<bool>("Music_Is_On"));
            Assert.False(playing.IsPlaying);
            Thread.Sleep(300);
            // After a pause, the field must still hold no playing cue, so turning the music off
            // starts nothing new.
            Assert.False(Game.Get<Cue>("Music").IsPlaying);

            Game.Press("LeftShoulder");
            Assert.True(Game.Get<bool>("Music_Is_On"));
            Game.WaitFor(() => Game.Read<Cue>("Music").IsPlaying, "music again");
            string track = Game.Get<Cue>("Music").Name;
            // Passes only once a cue with a different name is playing, within WaitFor's default 20
            // seconds.
            Game.WaitFor(() => Game.Read<Cue>("Music").IsPlaying && Game.Read<Cue>("Music").Name != track, "the next track");
        }

        [Fact]
        public void HowToPlayOpensAndBackReturns()
        {
            Game.ToMenu();
            Game.Press("X");
            Game.WaitForScreen(state.Help);
            Game.Press("Back");
            Game.WaitForScreen(state.Title);
            Assert.False(Game.Get<bool>("Press_Start"));
        }

        [Fact]
        public void PlayStartsLevelOneWithPeopleAndKillersInEveryWindow()
        {
            Game.StartLevel();
            Assert.Equal(1, Game.Get<int>("Level"));
            Assert.Equal(2, Game.Get<int>("Killers"));
            Assert.Equal(2, Game.Windows(who => who == 99).Count);
            int[,] people = Game.Get<int[,]>("Window_Person");
            // The 7 by 3 windows give 21 values, and without the 2 killers that leaves 19 people,
            // all distinct and numbered 1 to 20.
            List<int> persons = people.Cast<int>().Where(who => who != 99).ToList();
            Assert.Equal(19, persons.Distinct().Count());
            Assert.All(persons, who => Assert.InRange(who, 1, 20));
            Game.Press("Back");
            Game.WaitForScreen(state.Title);
        }

        [Fact]
        public void SearchingTheWindowsSavesAndKills()
        {
            Game.StartLevel();
            // Pressing Left and then Up from the new level's pointer must land on the corner (6,
            // 2). From there, Select's wrapping loops count up from X 0 and Y 0.
            Game.Press("DPadLeft");
            Game.Press("DPadUp");
            Assert.Equal(new Vector2(6, 2), Game.Get<Vector2>("Pointer"));

            //Two people: both saved
            List<Point> people = Game.Windows(who => who > 0 && who < 99);
            // The person's number is kept because Saved records it minus one.
            int first = Game.Get<int[,]>("Window_Person")[people[0].X, people[0].Y];
            Game.Select(people[0]);
            Game.Select(people[1]);
            Game.WaitFor(() => Game.Read<int>("Total_Safe") == 2 && !Game.Read<bool>("Reveal"), "two saved");
            Assert.Contains(first - 1, Game.Get<List<int>>("Saved"));
            // The two opened windows are now the only empty ones, in the X-then-Y order that
            // Windows scans in.
            Assert.Equal(people.Take(2), Game.Windows(who => who == 0));

            //A closes the windows and every killer moves one window
            List<Point> killers = Game.Windows(who => who == 99);
            Game.Press("A");
            // Killers move while the windows close, so the new positions are read only once the
            // offset is back to 0.
            Game.WaitFor(() => Game.Read<float>("Window_Offset") == 0, "the windows to close");
            List<Point> moved = Game.Windows(who => who == 99);
            Assert.Equal(2, moved.Count);
            // Each killer now stands in a window that held a killer or beside one, as Neighbours
            // defines it, wrapping at the edges.
            Assert.All(moved, killer => Assert.Contains(killers, old => old == killer || Neighbours(old, killer)));
            //Two killers side by side may swap windows; killers apart cannot both stay
            if (!Neighbours(killers[0], killers[1]))
                Assert.NotEqual(killers, moved);

            //A person beside a killer: killed
            Point person = Game.Windows(who => who > 0 && who < 99)[0];
            int victim = Game.Get<int[,]>("Window_Person")[person.X, person.Y];
            Game.Select(person);
            // Opening a person's window and then a killer's window kills the person, whether or
            // not they stand side by side on the building.
            Game.Select(Game.Windows(who => who == 99)[0]);
            Game.WaitFor(() => Game.Read<int>("Total_Dead") == 1 && !Game.Read<bool>("Reveal"), "one dead");
            // The victim's number is stored minus one, as for Saved.
            Assert.Equal(new List<int> { victim - 1 }, Game.Get<List<int>>("Killed"));
            Assert.Equal(0, Game.Get<int[,]>("Window_Person")[person.X, person.Y]);
            Assert.Contains(Game.Get<MovingSprite[]>("Big"), big => big.Dead && big.Colour == Color.Red);
            Game.Press("Back");
            Game.WaitForScreen(state.Title);
        }

        [Fact]
        public void TenSavedWinsAndTooManyDeadLoses()
        {
            Game.StartLevel();
            WinLevel();
            Assert.Equal(2, Game.Get<int>("Level"));
            Assert.Equal(3, Game.Get<int>("Killers"));

            int people = Game.Get<int>("People");
            // One more death brings Total_Dead to People minus 9, the first count at which the
            // game must show YOU LOSE.
            Game.Set("Killed", Enumerable.Range(0, people - 10).ToList());
            Game.Set("Total_Dead", people - 10);
            Game.Select(Game.Windows(who => who > 0 && who < 99)[0]);
            Game.Select(Game.Windows(who => who == 99)[0]);
            Game.WaitFor(() => Game.Read<bool>("Lose"), "YOU LOSE");
            Game.Press("A");
            Game.WaitForScreen(state.Title);
            // Losing sends the game back to level 0.
            Assert.Equal(0, Game.Get<int>("Level"));
        }

        [Fact]
        public void TrialStopsAfterLevelThreeAndBAsksForAProfile()
        {
            Game.StartLevel();
            // With Level set to 3, WinLevel finishes level 3. Guide.IsTrialMode is true, so play
            // must stop there.
            Game.Set("Level", 3);
            WinLevel();
            Assert.Equal(4, Game.Get<int>("Level"));
            Game.Press("A");
            // This A press must select no window, so the board no longer takes input.
            Assert.Equal(0, Game.Get<int>("Total_Selected"));

            Game.Press("B");
            // No profile is signed in, so B asks for one. The message box completes at once, which
            // leaves Show false once the title is set.
            Game.WaitFor(() => Game.Read<error>("Error").Title == "MESSAGE FOR PLAYER 1" && !Game.Read<error>("Error").Show, "the message");
            Assert.StartsWith("A signed in gamer profile is required", Game.Get<error>("Error").Text);

            Game.Press("Back");
            Game.WaitForScreen(state.Title);
            // Clearing Text lets the next wait see only a message asked for from the title screen.
            Game.OnGame(() => Game.Read<error>("Error").Text = null);
            Game.Press("B");
            Game.WaitFor(() => Game.Read<error>("Error").Text != null, "the message on the title");
            Assert.StartsWith("A signed in gamer profile is required", Game.Get<error>("Error").Text);
        }

        [Fact]
        public void UnpluggingThePadInPlayShowsItsDisconnection()
        {
            Game.StartLevel();
            VirtualPad.Unplug();
            try
            {
                // Unplugging in Play must make the game ask for this message.
                Game.WaitFor(() => Game.Read<error>("Error").Title == "CONTROLLER 1 DISCONNECTED", "the message");
                //The guide opens as the message is asked for again: the message waits for the guide to close
                Game.OnGame(() => Guide.IsVisible = true);
                Game.WaitForFrames(2);
                Assert.True(Game.Get<error>("Error").Show);
            }
            finally
            {
                // Restored in finally so that a failed assertion doesn't leave the guide open or
                // the pad unplugged for later tests.
                Guide.IsVisible = false;
                VirtualPad.Plug();
            }
            // Back is pressed only once MonoGame sees the pad again. An earlier press would be
            // lost.
            Game.WaitFor(() => GamePad.GetState(PlayerIndex.One).IsConnected, "the pad");
            Game.Press("Back");
            Game.WaitForScreen(state.Title);
        }

        //Eight saved already, then two more
        void WinLevel()
        {
            // The list and the count are set together so they agree: 8 plus the 2 saves below make
            // 10.
            Game.Set("Saved", Enumerable.Range(0, 8).ToList());
            Game.Set("Total_Safe", 8);
            List<Point> people = Game.Windows(who => who > 0 && who < 99);
            Game.Select(people[0]);
            Game.Select(people[1]);
            Game.WaitFor(() => Game.Read<bool>("Win"), "NICE WORK!");
            Game.Press("A");
            // A on NICE WORK! continues into the next level's Play.
            Game.WaitForScreen(state.Play);
            Assert.False(Game.Get<bool>("Win"));
        }

        static bool Neighbours(Point a, Point b)
        {
            // Offsets are taken modulo the board size, so edges wrap. For example, a = (0, 0) and
            // b = (6, 0) give X = (6 + 7) % 7 = 6, meaning one step left across the edge. A window
            // is never its own neighbour, because X = 0 and Y = 0 match neither case.
            int X = (b.X - a.X + 7) % 7;
            int Y = (b.Y - a.Y + 3) % 3;
            return (Y == 0 && (X == 1 || X == 6)) || (X == 0 && (Y == 1 || Y == 2));
        }
    }
}
