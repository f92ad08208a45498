using System.Linq;
using Microsoft.Xna.Framework;
using ValviLor.AutoMorpion;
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
                Assert.Equal(36, dots);
                Assert.Equal(28, host.Legal.Count);

                // (99,103) extends the row of four starting at (100,103) to five dots eastwards.
                Assert.True(host.IsLegalMove(99, 103, Direction.East, 0));
                Assert.False(host.IsLegalMove(99, 104, Direction.East, 0));
                var move = host.Legal.First(m => m.At(99, 103) && m.Direction == Direction.East);
                move.Score = 1;
                host.MakeMove(move);

                Assert.Equal(1, host.Board[99, 103].Score);
                Assert.Equal(Direction.East, host.Board[99, 103].Directions);
                Assert.Equal(Direction.East | Direction.West, host.Board[101, 103].Directions);
                Assert.Equal(Direction.West, host.Board[103, 103].Directions);
                Assert.False(host.IsLegalMove(99, 103, Direction.East, 0));
            }
        }
    }
}
