using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace AutoMorpion.Tests
{
    /// <summary>
    /// The library's managers, axis and menu transitions, used in the running game as another
    /// game would use them.
    /// </summary>
    [Collection("Game")]
    public class LibraryRunTests
    {
        readonly GameRun run;

        public LibraryRunTests(GameRun run)
        {
            this.run = run;
        }

        [Fact]
        public void VibrationsAddUpOnThePadEachEndsAfterItsDurationAndDisablingStopsThem()
        {
            var motors = (float[][])run.Seen["Motors"];
            // Both (0.5 + 0.3 left), then the long one alone, then still.
            Assert.Equal(new[] { 0.8f, 0.5f, 0f }, motors.Select(m => m[1]).ToArray(), new Near());
            Assert.Equal(new[] { 0.2f, 0.2f, 0f }, motors.Select(m => m[2]).ToArray(), new Near());
            Assert.InRange(motors[1][0], 10, 16);
            Assert.InRange(motors[2][0], 28, 34);
            Assert.Equal(0f, run.Seen["MotorsWhenDisabled"]);
        }

        [Fact]
        public void AnExplosionOfEachSizeAddsItsParticlesAndSoundAndEachSizeDiesAtItsAge()
        {
            var counts = (int[][])run.Seen["Particles"];
            // 3 + 6 + 10 + 12 particles; small go after 0.3 s, medium after 0.9 s, large after 2 s.
            Assert.Equal(new[] { 31, 28, 22, 0 }, counts.Select(c => c[1]).ToArray());
            Assert.InRange(counts[1][0], 17, 22);
            Assert.InRange(counts[2][0], 53, 58);
            Assert.InRange(counts[3][0], 119, 124);
            Assert.Equal(4, run.Seen["ExplosionSounds"]);
            Assert.IsType<System.ArgumentException>(run.Seen["BadSize"]);
        }

        [Fact]
        public void MessagesStartBelowTheLinesBeforeSlideUpAndGoAfterTheirTime()
        {
            Assert.Equal("Two\nlines 1", run.Seen["MessageText"]);
            Assert.Equal(2f, run.Seen["MessageLine"]);
            Assert.InRange((float)run.Seen["MessageSlidTo"], 0.3f, 1f);
            // 5.5 s each: the first shown at frame 0, the second at frame 60.
            var gone = (int[])run.Seen["MessagesGone"];
            Assert.InRange(gone[0], 325, 335);
            Assert.InRange(gone[1], 385, 395);
        }

        [Fact]
        public void TheAxisDrawsFourteenLinesAndElevenWithoutItsNegativeHalfAndLoadsAgainAfterAReset()
        {
            Assert.Equal(new[] { 28, 22 }, run.Seen["AxisVertices"]);
            Assert.Null(run.Seen["AxisReloaded"]);
        }

        [Fact]
        public void EachMenuTransitionBringsTheMenuToRestHidesItBringsItBackAndTakesItAway()
        {
            foreach (var kind in new[] { "MenuTransitionNone", "MenuTransitionSlide", "MenuTransitionTwirl", "MenuTransitionZoom" })
            {
                var title = Options(kind).ToList();
                var actions = title.Select(t => t.Action).Where((a, i) => i == 0 || a != title[i - 1].Action);
                // A slow frame may draw it once more as it closes.
                Assert.Equal(new[] { "Draw", "Hide", "Draw", "Leave" }, actions.Take(4));
                Assert.Contains(title, t => t.Alpha == 1);
                Assert.All(title.Where(t => t.Alpha == 1), t =>
                {
                    Assert.Equal(Vector2.Zero, t.Position);
                    Assert.Equal(Vector2.One, t.Scale);
                    Assert.Equal(0f, t.Rotation);
                });
                Assert.InRange(title[^1].Alpha, 0f, 0.1f);
            }
        }

        [Fact]
        public void NoneOnlyFadesSlideDropsAndSlidesTwirlTurnsAsItGrowsAndZoomComesBackFromLarge()
        {
            Assert.All(Options("MenuTransitionNone"), t => Assert.Equal((Vector2.Zero, Vector2.One), (t.Position, t.Scale)));

            // The title drops from above; entries come in from the left and leave to the right.
            Assert.All(Options("MenuTransitionSlide").Where(t => t.Alpha < 1), t => Assert.True(t.Position.Y < 0));
            var entries = Options("MenuTransitionSlide", true).Where(t => 0 < t.Alpha && t.Alpha < 1).ToList();
            Assert.All(entries.Where(t => t.Action == "Draw"), t => Assert.True(t.Position.X < 0));
            Assert.All(entries.Where(t => t.Action == "Leave"), t => Assert.True(t.Position.X > 0));

            var twirl = Options("MenuTransitionTwirl").ToList();
            Assert.True(twirl[0].Rotation > 25 && twirl[0].Scale.X < 0.2f);
            Assert.All(twirl, t => Assert.Equal(30 - 30 * t.Scale.X, t.Rotation, 3));

            // Small to full size when first shown and when leaving; hidden, it grows large, and it
            // comes back down from large.
            var zoom = Options("MenuTransitionZoom").ToList();
            int hidden = zoom.FindIndex(t => t.Action == "Hide");
            Assert.All(zoom.Take(hidden).Concat(zoom.Where(t => t.Action == "Leave")), t => Assert.True(t.Scale.X <= 1));
            Assert.All(zoom.Skip(hidden).Where(t => t.Action != "Leave"), t => Assert.True(t.Scale.X >= 1));
            Assert.True(zoom.Skip(hidden).Max(t => t.Scale.X) > 15);
        }

        /// <summary>
        /// What a transition gave the options menu, in order, from its first drawing on.
        /// </summary>
        IEnumerable<(string Screen, string Action, Vector2 Position, Vector2 Scale, float Rotation, float Alpha)> Options(string kind, bool entries = false)
        {
            var recorded = (GameRun.RecordedTransition)run.Seen["Transition" + kind];
            return (entries ? recorded.Entries : recorded.Title).Where(t => t.Screen == "OptionsScreen" && t.Action != "Uninitialized");
        }

        class Near : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return System.Math.Abs(a - b) < 0.001f; }
            public int GetHashCode(float f) { return 0; }
        }
    }
}
