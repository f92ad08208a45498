/*
 * These tests check the play screen from the recorded values of the shared game run: variant
 * choice and sign-in, drawing, committing and undoing a line, refusals and hints, pausing, lost
 * pads, the trial offer and game over. They assert only on what the run stored under each key in
 * Seen.
 */
using ValviLor.AutoMorpion;
using Xunit;

namespace AutoMorpion.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        readonly GameRun run;

        public PlayTests(GameRun run)
        {
            this.run = run;
        }

        [Fact]
        public void TheVariantScreenSignsInAndStartsTheChosenVariantWithItsClock()
        {
            Assert.True((bool)run.Seen["SignedIn"]);
            Assert.Equal(PlayHost.GameVariant.T4, run.Seen["Variant"]);
            Assert.True((bool)run.Seen["StartsInitial"]);
            Assert.True((bool)run.Seen["ClockRuns"]);
        }

        [Fact]
        public void ALegalLineIsShownCommittedAndUndone()
        {
            Assert.True((bool)run.Seen["Shown"]);
            Assert.Equal(1, run.Seen["MovesAfterCommit"]);
            // A committed first move numbers its cell with 1, and undoing it resets the cell to
            // EmptyScore.
            Assert.Equal((byte)1, run.Seen["CommittedScore"]);
            Assert.Equal(0, run.Seen["MovesAfterUndo"]);
            Assert.Equal(PlayHost.EmptyScore, run.Seen["UndoneScore"]);
        }

        [Fact]
        public void AnOccupiedSpotIsRefusedAndTheHintCostsTime()
        {
            // After a refused spot, the input state is back at Aim.
            Assert.Equal(PlayHost.InputState.Aim, run.Seen["RefusedState"]);
            // The recorded hint cost is a float and must exceed 15.
            Assert.True((float)run.Seen["HintCost"] > 15);
        }

        [Fact]
        public void PauseStopsTheClock()
        {
            // The expected 0f is compared with the boxed recorded value, so the value must be a
            // float that is exactly zero.
            Assert.Equal(0f, run.Seen["ClockWhilePaused"]);
        }

        [Fact]
        public void ALostPadPausesTheGameForItsPlayerAndAsksForItBack()
        {
            Assert.Contains("Game paused by Player one", (string)run.Seen["PausedBy"]);
            Assert.Contains("Player one", (string)run.Seen["ReconnectPrompt"]);
        }

        [Fact]
        public void FourMinutesOfTrialPlayBringThePurchaseOffer()
        {
            Assert.True((bool)run.Seen["Offered"]);
        }

        [Fact]
        public void WithNoLegalMoveTheGameIsOverAndYLeadsToTheMainMenu()
        {
            Assert.True((bool)run.Seen["GameOverToMenu"]);
        }
    }
}
