/*
 * This test checks storage from the shared run: outside trial a container opens under DataFolder
 * and reads back its content, and in trial no device is given.
 */
using System.IO;
using Xunit;

namespace AutoMorpion.Tests
{
    [Collection("Game")]
    public class StorageTests
    {
        readonly GameRun run;

        public StorageTests(GameRun run)
        {
            this.run = run;
        }

        [Fact]
        public void TheStoragePromptGivesAContainerOutsideTrialAndNoneInTrial()
        {
            // The container path is DataFolder joined with the fixed container name "AutoMorpion -
            // Probe".
            Assert.Equal(Path.Combine(run.DataFolder, "AutoMorpion - Probe"), run.Seen["StoragePath"]);
            Assert.Equal("kept", run.Seen["StorageRead"]);
            Assert.Null(run.Seen["TrialDevice"]);
        }
    }
}
