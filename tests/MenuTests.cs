/*
 * These tests check the menus of one shared game run. Each test only reads values that the GameRun
 * fixture recorded under string keys in Seen, plus its collected Messages, and asserts on them.
 * Nothing here drives the game. Because the class is in the Game collection, xUnit hands it the
 * same GameRun instance as the other classes in that collection and does not run them in parallel.
 */
using System.IO;
using ValviLor.GameLib;
using Xunit;

namespace AutoMorpion.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameRun run;

        public MenuTests(GameRun run)
        {
            this.run = run;
        }

        [Fact]
        public void SaveGameInTrialIsRefusedWithThePurchaseOffer()
        {
            Assert.True((bool)run.Seen["TrialSaveRefused"]);
        }

        [Fact]
        public void ASavedGameIsListedLoadedAndDeleted()
        {
            // The expected value is a one-element array, so the listing must hold exactly one
            // file, named from the saved id (an id of 3 gives "SG3.xml").
            Assert.Equal(new[] { "SG" + run.Seen["SavedId"] + ".xml" }, run.Seen["SavedFiles"]);
            Assert.Equal(1, run.Seen["LoadedMoves"]);
            Assert.Equal(run.Seen["SavedId"], run.Seen["LoadedId"]);
            Assert.Contains(GameLibText.SaveSuccess, run.Messages);
        }

        [Fact]
        public void ADamagedSaveIsDroppedAndAnEmptyListSaysSo()
        {
            // A bool cast of the recorded value, so the key must hold a bool and not be absent or
            // null.
            Assert.False((bool)run.Seen["DamagedKept"]);
            Assert.Equal(0, run.Seen["FilesAfterDelete"]);
            Assert.Equal(GameLibText.LoadNoGames, run.Seen["NoGamesMessage"]);
        }

        [Fact]
        public void TheHighScoreTableListsTheGamesAndXClearsIt()
        {
            // The rows must be recorded as a string array, and a single game gives a single row.
            var rows = (string[])run.Seen["HighScoreRows"];
            Assert.Single(rows);
            // One row carries the rank and name, the move count and the variant name.
            Assert.StartsWith("1. me", rows[0]);
            Assert.Contains("30 moves", rows[0]);
            Assert.Contains("D5", rows[0]);
            Assert.Null(run.Seen["ScoresAfterClear"]);
        }

        [Fact]
        public void TheVolumeAndANewStorageDeviceSaveTheOptions()
        {
            // The precision of 3 compares after rounding both values to three decimals.
            Assert.Equal(0.1f, (float)run.Seen["FxStep"], 3);
            Assert.True((bool)run.Seen["OptionsSaved"]);
            Assert.True((bool)run.Seen["OptionsSavedAgain"]);
        }

        [Fact]
        public void HelpOpensOnItsFirstPageAndPagesForwardAndBack()
        {
            // The page order is opened on 0, forward twice, then back once.
            Assert.Equal(new[] { 0, 1, 2, 1 }, run.Seen["HelpPages"]);
        }

        [Fact]
        public void EnterOpensAMainMenuEntryAndEscapeLeavesIt()
        {
            Assert.True((bool)run.Seen["EnterOpenedHelp"]);
            Assert.True((bool)run.Seen["EscapeLeftHelp"]);
        }

        [Fact]
        public void CancelOnTheMainMenuEndsTheGame()
        {
            Assert.True((bool)run.Seen["ExitedOnQuit"]);
        }
    }
}
