/*
 * These tests check from the shared run's recorded flags that start-up reaches the main menu with
 * the pad in use, and that the process outlives a Boll finalized after its game.
 */
using Xunit;

namespace AutoMorpion.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameRun run;

        public StartTests(GameRun run)
        {
            this.run = run;
        }

        [Fact]
        public void TheGameReachesTheMainMenuWithTheStandInPad()
        {
            Assert.True((bool)run.Seen["PadConnected"]);
            Assert.True((bool)run.Seen["MainMenu"]);
        }

        [Fact]
        public void ABollLeftBehindIsFinalizedAfterItsGameWithoutEndingTheProcess()
        {
            Assert.True((bool)run.Seen["FinalizedAfterGame"]);
        }
    }
}
