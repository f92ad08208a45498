/*
 * These tests exercise PlayHost directly rather than through the shared run. Each one builds a
 * host on a fresh Game, shapes the board through Board and ForAllSquare, and questions
 * IsLegalMove, Legal and MakeMove about lines of dots. Most setups first reset every square to a
 * default Cell, so only the dots placed by hand count. Whenever a second host is built on the same
 * Game, the earlier one is disposed first.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using ValviLor.AutoMorpion;
using ValviLor.GameLib.Managers;
using Xunit;
using Direction = ValviLor.AutoMorpion.PlayHost.Direction;

namespace AutoMorpion.Tests
{
    public class PlayHostTests
    {
        [Fact]
        public void NewT5GameHasTheCrossAndItsLegalMovesAndAMoveFlagsItsLine()
        {
            using (var game = new Game())
            {
                var host = new PlayHost(game, PlayHost.GameVariant.T5);
                int dots = 0;
                host.ForAllSquare((x, y) => { if (host.Board[x, y].Score == PlayHost.InitialScore) dots++; });
                // The starting cross of a new game is 36 dots holding InitialScore, and it offers
                // 28 legal moves.
                Assert.Equal(36, dots);
                Assert.Equal(28, host.Legal.Count);

                // (99,103) extends the row of four starting at (100,103) to five dots eastwards.
                Assert.True(host.IsLegalMove(99, 103, Direction.East, 0));
                Assert.False(host.IsLegalMove(99, 104, Direction.East, 0));
                var move = host.Legal.First(m => m.At(99, 103) && m.Direction == Direction.East);
                // The score given to the move is what its cell holds afterwards.
                move.Score = 1;
                host.MakeMove(move);

                Assert.Equal(1, host.Board[99, 103].Score);
                // Drawing the line flags its first cell East, each inner cell both ways and its
                // last cell West. A drawn line at 99..103 therefore gives East at 99, East|West at
                // 101 and West at 103.
                Assert.Equal(Direction.East, host.Board[99, 103].Directions);
                Assert.Equal(Direction.East | Direction.West, host.Board[101, 103].Directions);
                Assert.Equal(Direction.West, host.Board[103, 103].Directions);
                // The same line cannot be drawn twice.
                Assert.False(host.IsLegalMove(99, 103, Direction.East, 0));
            }
        }

        /// <summary>
        /// An empty board with a drawn line of five on row 50 (x 50..54) and dots at 55..57.
        /// </summary>
        static PlayHost BoardWithLine(Game game, PlayHost.GameVariant variant)
        {
            var host = new PlayHost(game, variant);
            host.ForAllSquare((x, y) => host.Board[x, y] = new PlayHost.Cell());
            // This places dots at x 50..57. The move then draws 50..54, which leaves 55..57 as
            // loose dots.
            for (int x = 50; x <= 57; x++) host.Board[x, 50].Score = PlayHost.InitialScore;
            host.MakeMove(new PlayHost.Move(54, 50, 1, Direction.East, 4, 0));
            return host;
        }

        [Fact]
        public void TouchingVariantsLetLinesShareAnEndButDisjointOnesDoNotAndNeitherOverlaps()
        {
            using (var game = new Game())
            {
                var touching = BoardWithLine(game, PlayHost.GameVariant.T5);
                // With a last argument of 4, the checked line is x 54..58. It shares only the end
                // dot 54 with the drawn line, which a touching variant allows.
                Assert.True(touching.IsLegalMove(58, 50, Direction.East, 4));
                Assert.False(touching.IsLegalMove(49, 50, Direction.East, 0));
                // Another direction may cross the line.
                touching.Board[52, 51].Score = touching.Board[52, 52].Score = touching.Board[52, 53].Score = touching.Board[52, 54].Score = 2;
                Assert.True(touching.IsLegalMove(52, 49, Direction.South, 0));
                touching.Dispose();

                var disjoint = BoardWithLine(game, PlayHost.GameVariant.D5);
                // The disjoint variant refuses even the single shared end dot at 54.
                Assert.False(disjoint.IsLegalMove(58, 50, Direction.East, 4));
                disjoint.Board[58, 50].Score = 2;
                Assert.True(disjoint.IsLegalMove(59, 50, Direction.East, 4));
            }
        }

        [Fact]
        public void FourDotVariantsCompleteLinesOfFourAndFiveDotVariantsNeedFive()
        {
            using (var game = new Game())
            {
                var five = new PlayHost(game, PlayHost.GameVariant.T5);
                five.ForAllSquare((x, y) => five.Board[x, y] = new PlayHost.Cell());
                for (int x = 50; x <= 52; x++) five.Board[x, 50].Score = PlayHost.InitialScore;
                // Only x 50..53 hold dots, which is four, too few for a five-dot variant.
                Assert.False(five.IsLegalMove(53, 50, Direction.East, 3));
                five.Dispose();

                var four = new PlayHost(game, PlayHost.GameVariant.D4);
                // A four-dot line spans three steps from end to end.
                Assert.Equal(3, four.VariantDistance);
                four.ForAllSquare((x, y) => four.Board[x, y] = new PlayHost.Cell());
                for (int x = 50; x <= 52; x++) four.Board[x, 50].Score = PlayHost.InitialScore;
                Assert.True(four.IsLegalMove(53, 50, Direction.East, 3));
                // Either end may be the new dot: 50..53 and 49..52 are both complete lines of
                // four.
                Assert.True(four.IsLegalMove(49, 50, Direction.East, 0));
            }
        }

        [Fact]
        public void AGamePlayedToItsEndHasNoLegalMoveAndReplaysFromItsSave()
        {
            using (var game = new Game())
            {
                // Loading a save changes the input state, which the disconnect manager follows.
                new ControllerDisconnectManager(game);
                var host = new PlayHost(game, PlayHost.GameVariant.D5);
                var save = new PlayHost.SaveStruct { GameVariant = PlayHost.GameVariant.D5, Moves = new PlayHost.Move[0] };
                // Each move is the first legal one; loading the save rebuilds board and legal moves.
                while (0 < host.Legal.Count && save.Moves.Length < 200)
                {
                    var move = host.Legal[0];
                    // Moves are numbered 1, 2, 3… as their scores, which fit in a byte under the
                    // 200-move cap.
                    move.Score = (byte)(save.Moves.Length + 1);
                    // Append builds a new array each round, so the save always holds every move
                    // made so far.
                    save.Moves = save.Moves.Append(move).ToArray();
                    host.Dispose();
                    host = new PlayHost(game, save);
                    Assert.Equal(move.Score, host.Board[move.X, move.Y].Score);
                }
                Assert.Empty(host.Legal);
                // The game must end with at least one move and before the loop's 200-move cap.
                Assert.InRange(save.Moves.Length, 1, 199);
                // HighestMoves reports the length of the game replayed from the save.
                Assert.Equal(save.Moves.Length, host.HighestMoves);
            }
        }
    }
}
