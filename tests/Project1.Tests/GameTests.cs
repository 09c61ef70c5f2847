using Hotel_Danger;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Project1.Tests
{
    [Collection("Game")]
    public class GameTests
    {
        readonly GameFixture Game;

        public GameTests(GameFixture game)
        {
            Game = game;
        }

        [Fact]
        public void Job1_StartShowsTheTitleWithContentAndMusic()
        {
            Game.WaitForScreen(state.Title);
            Assert.NotNull(Game.Get<SpriteFont>("Font"));
            Assert.All(Game.Get<Texture2D[]>("image_people"), Assert.NotNull);
            Assert.NotNull(Game.Get<Texture2D>("image_building"));
            Game.WaitFor(() => Game.Read<Cue>("Music").IsPlaying, "music");
        }
    }
}
