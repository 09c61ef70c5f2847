/*
 * Calls Game1's private rule methods by reflection on the game's thread, with boards built by the
 * test, and checks what the methods leave in the game's fields. The rules checked are the killer's
 * move, what opening two windows does, and the playlist.
 */
using System.Collections.Generic;
using System.Linq;
using Hotel_Danger;
using Microsoft.Xna.Framework;
using Xunit;

namespace Project1.Tests
{
    //The rules the jobs rest on, run on the game's thread while the title menu shows
    [Collection("Game")]
    public class RuleTests
    {
        readonly GameFixture Game;

        public RuleTests(GameFixture game)
        {
            Game = game;
            // xUnit builds this class again for each test, so each one starts at the title menu
            // with the pad claimed.
            Game.ToMenu();
        }

        //A killer in a corner moves to each of its four neighbours, across the edges too
        [Theory]
        [InlineData(0, 0, 0, 2, 0, 1, 6, 0, 1, 0)]
        [InlineData(6, 2, 6, 1, 6, 0, 5, 2, 0, 2)]
        public void Killer_Move_WrapsAtEveryEdgeAndKeepsEveryone(int x, int y, params int[] neighbours)
        {
            // All 200 rounds run inside one OnGame call, so the game's own Update can't change the
            // board between them.
            List<int[,]> rounds = Game.OnGame(() =>
            {
                List<int[,]> moved = new List<int[,]>();
                for (int round = 0; round < 200; round++)
                {
                    // The other windows are filled with 1 to 20 in X-then-Y order, skipping the
                    // killer's window.
                    int[,] people = new int[7, 3];
                    int person = 1;
                    for (int X = 0; X < 7; X++)
                        for (int Y = 0; Y < 3; Y++)
                            people[X, Y] = (X == x && Y == y) ? 99 : person++;
                    Game.Write("Window_Person", people);
                    Game.Invoke("Killer_Move");
                    // The board is read back after the call, which covers both a changed array and
                    // a replaced one.
                    moved.Add(Game.Read<int[,]>("Window_Person"));
                }
                return moved;
            });
            HashSet<Point> reached = new HashSet<Point>();
            foreach (int[,] windows in rounds)
            {
                // The move may only reorder the board: the sorted values must still be 1 to 20 and
                // then 99.
                Assert.Equal(Enumerable.Range(1, 20).Append(99), windows.Cast<int>().OrderBy(who => who));
                for (int X = 0; X < 7; X++)
                    for (int Y = 0; Y < 3; Y++)
                        if (windows[X, Y] == 99)
                            reached.Add(new Point(X, Y));
            }
            HashSet<Point> expected = new HashSet<Point>();
            for (int I = 0; I < neighbours.Length; I += 2)
                expected.Add(new Point(neighbours[I], neighbours[I + 1]));
            // An exact match fails if, over the 200 rounds, the killer ever stays put, moves
            // further than one window, or never reaches one of the four neighbours. For (0, 0) the
            // neighbours are (0, 2) and (0, 1) vertically and (6, 0) and (1, 0) horizontally.
            Assert.Equal(expected, reached);
        }

        //Windows (0, 0) and (1, 0) opened: a person (5), a killer (99) or nobody (0)
        [Theory]
        [InlineData(99, 5, 1)]
        [InlineData(5, 99, 0)]
        [InlineData(99, 99, -1)]
        [InlineData(0, 5, -1)]
        [InlineData(0, 99, -1)]
        public void Live_Or_Die_KillsThePersonBesideAKillerOnly(int first, int second, int victim)
        {
            Game.OnGame(() =>
            {
                int[,] people = new int[7, 3];
                people[0, 0] = first;
                people[1, 0] = second;
                bool[,] selected = new bool[7, 3];
                selected[0, 0] = selected[1, 0] = true;
                Game.Write("Window_Person", people);
                Game.Write("Window_Selected", selected);
                // Two fresh cards start at Stage 0, so any change in Stage comes from Live_Or_Die.
                Game.Write("Big", new MovingSprite[] { new MovingSprite(), new MovingSprite() });
                Game.Write("Saved", new List<int>());
                Game.Write("Killed", new List<int>());
                // Reveal is set before the call so the test can tell when the method clears it.
                Game.Write("Reveal", true);
                Game.Invoke("Live_Or_Die");
                return true;
            });
            int[,] windows = Game.Get<int[,]>("Window_Person");
            MovingSprite[] big = Game.Get<MovingSprite[]>("Big");
            // Opening these pairs never saves anyone, not even the person next to an empty window.
            Assert.Empty(Game.Get<List<int>>("Saved"));
            if (victim < 0)
            {
                // When nobody dies, both windows keep what they held, Reveal is cleared and
                // neither card moves.
                Assert.Equal(new[] { first, second }, new[] { windows[0, 0], windows[1, 0] });
                Assert.Empty(Game.Get<List<int>>("Killed"));
                Assert.False(Game.Get<bool>("Reveal"));
                Assert.All(big, card => Assert.Equal(0, card.Stage));
            }
            else
            {
                // victim is both the X of the window that empties and the index of the card marked
                // Dead. Killed holds 4, which is person 5 minus one.
                Assert.Equal(new List<int> { 4 }, Game.Get<List<int>>("Killed"));
                Assert.Equal(0, windows[victim, 0]);
                Assert.Equal(99, windows[1 - victim, 0]);
                Assert.True(big[victim].Dead);
                Assert.False(big[1 - victim].Dead);
                Assert.True(Game.Get<bool>("Reveal"));
                // Both cards set off towards the middle, which is stage 1 in MovingSprite's
                // numbering.
                Assert.All(big, card => Assert.Equal(1, card.Stage));
            }
        }

        [Fact]
        public void Create_Playlist_HoldsEachTrackOnce()
        {
            List<string> playlist = Game.OnGame(() =>
            {
                Game.Invoke("Create_Playlist");
                // Making a playlist starts it again at track 0.
                Assert.Equal(0, Game.Read<int>("Track"));
                return Game.Read<List<string>>("Playlist");
            });
            // The sorted sequences match, so the playlist holds each of Tracks exactly once, in
            // whatever order.
            Assert.Equal(Game.Get<string[]>("Tracks").OrderBy(track => track), playlist.OrderBy(track => track));
        }
    }
}
