using ValviLor.AutoMorpion;
using Xunit;

namespace AutoMorpion.Tests
{
    [Collection("Game")]
    public class HighScoreTests
    {
        readonly GameRun run;

        public HighScoreTests(GameRun run)
        {
            this.run = run;
        }

        [Fact]
        public void GamesRankAsBestPersonalBestOrBoringAndThePlayersWorstGoesPastTheCaps()
        {
            Assert.Equal(new[]
            {
                HighScore.NewHighScore.HighScore, HighScore.NewHighScore.Boring, HighScore.NewHighScore.HighScore,
                HighScore.NewHighScore.PersonalBest, HighScore.NewHighScore.Boring,
            }, run.Seen["Ranks"]);
            // Eight moves or fewer are not entered (id 5). Past ten games in the variant, a player with
            // more than three loses the weakest: first "you" (id 3), then "me" (id 2, nine moves).
            Assert.Equal(new long[] { 1, 4, 10, 11, 12, 13, 14, 15, 16, 20 }, run.Seen["RankedIds"]);
        }
    }
}
