/*
 * Exercises the game library's maze builder, perspective camera, future-action manager, math
 * helpers, Perlin noise and crackle point layout on their own, without the shared running game the
 * other test classes take. Each test builds its own objects, seeding Random with a fixed number so
 * layouts repeat on every run. Results are checked only through public members, except Perlin,
 * which is reached by reflection.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using ValviLor.GameLib;
using Xunit;

namespace AutoMorpion.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void ABuiltMazeIsConnectedItsDistancesAgreeAndTheWayLeadsToTheGoal()
        {
            // A 9 by 7 maze whose room at (4, 3) is blocked before Build, so the build leaves it
            // out.
            var maze = new RectMaze(9, 7, false);
            maze.SpecialRoom(4, 3, RectMaze.Modification.Blocked);
            maze.Build(new Random(5));
            var goal = new RectMaze.RoomInx(0, 0);
            // Distances are measured from the corner room (0, 0) and must be filled in before the
            // walk below uses them.
            maze.CalcDistance(goal, false);
            for (int x = 0; x < maze.Wide; x++)
                for (int y = 0; y < maze.High; y++)
                {
                    var here = new RectMaze.RoomInx(x, y);
                    if (x == 4 && y == 3)
                    {
                        // The blocked room must be shut in all four directions, and it has no way
                        // home to walk, so the loop moves on.
                        Assert.False(maze.IsOpenTowards(x, y, RectMaze.Direction.North) || maze.IsOpenTowards(x, y, RectMaze.Direction.West)
                            || maze.IsOpenTowards(x, y, RectMaze.Direction.East) || maze.IsOpenTowards(x, y, RectMaze.Direction.South));
                        continue;
                    }
                    // Following the way home takes exactly the room's distance in steps.
                    int steps = 0;
                    RectMaze.RoomInx next;
                    RectMaze.Direction dir;
                    // Each step must lower the distance by one, so a room at distance 3 reaches
                    // the goal in three steps, where TowardsGoal gives false and the loop stops.
                    while (maze.TowardsGoal(here, out next, out dir))
                    {
                        Assert.Equal(maze[here].distance - 1, maze[next].distance);
                        here = next;
                        steps++;
                    }
                    Assert.Equal(goal, here);
                    Assert.Equal(maze[x, y].distance, steps);
                }
            // In a connected maze of more than one room, some room lies farther than zero from the
            // goal.
            Assert.True(0 < maze.MaxDistance());

            var text = new StringWriter();
            maze.PrintMaze(text, false);
            // Only the printout's size is checked: it must run over more lines than the maze has
            // rows.
            Assert.True(maze.High < text.ToString().Split('\n').Length);
        }

        [Fact]
        public void BlockedRoomsStayShutToTheirNeighboursAndPreOpenedRoomsOpenOnEachOtherWhateverTheAnimation()
        {
            // Both builds share the size, the special rooms and seed 3, and differ only in the
            // animation flag.
            Func<bool, RectMaze> build = animate =>
            {
                var maze = new RectMaze(6, 5, animate);
                maze.SpecialRoom(1, 2, RectMaze.Modification.Blocked);
                maze.SpecialRoom(2, 2, RectMaze.Modification.Blocked);
                maze.SpecialRoom(0, 4, RectMaze.Modification.PreOpened);
                maze.SpecialRoom(1, 4, RectMaze.Modification.PreOpened);
                maze.Build(new Random(3));
                return maze;
            };
            Func<RectMaze, string> print = maze => { var text = new StringWriter(); maze.PrintMaze(text, false); return text.ToString(); };
            var plain = build(false);
            // Equal printouts show the animation flag leaves the layout unchanged.
            Assert.Equal(print(build(true)), print(plain));
            // (1, 2) stays shut toward its west and north neighbours but is open east onto (2, 2),
            // the other blocked room.
            Assert.False(plain.IsOpenTowards(1, 2, RectMaze.Direction.West) || plain.IsOpenTowards(1, 2, RectMaze.Direction.North));
            Assert.True(plain.IsOpenTowards(1, 2, RectMaze.Direction.East));
            // (0, 4) and (1, 4) were both pre-opened, so the wall between them is open.
            Assert.True(plain.IsOpenTowards(0, 4, RectMaze.Direction.East));
        }

        [Fact]
        public void TheCameraSeesWhatItLooksAtAndGivesBackItsLookAt()
        {
            // The bare Game supplies the Services container the camera registers with; using
            // disposes it after the checks.
            using (var game = new Game())
            {
                var camera = new PerspectiveCamera(game);
                camera.SetProjection(MathHelper.PiOver4, 0.1f, 100f, 16f / 9f);
                // Looking from z 10 toward z 0 gives heading Vector3.Forward, which is -Z in XNA,
                // so a point at z 20 lies behind the camera and CanSee gives false.
                camera.SetViewFromLookAt(new Vector3(0, 3, 10), new Vector3(0, 3, 0), Vector3.Up);
                Vector3 position, up, heading, strafe;
                camera.GetViewVectors(out position, out up, out heading, out strafe);
                Assert.Equal(new Vector3(0, 3, 10), position);
                Assert.Equal(Vector3.Forward, heading);
                Assert.Equal(Vector3.Up, up);
                Assert.Equal(Vector3.Right, strafe);
                Assert.True(camera.CanSee(new Vector3(0, 3, 0)));
                Assert.False(camera.CanSee(new Vector3(0, 3, 20)));
                Assert.Same(camera, game.Services.GetService(typeof(PerspectiveCamera)));

                // A view set directly gives back the same vectors.
                camera.View = Matrix.CreateLookAt(new Vector3(4, 3, 10), new Vector3(4, 3, 0), Vector3.Up);
                // Vectors recovered from a matrix carry float error, so they are compared within
                // 1e-4 rather than exactly.
                camera.GetViewVectors(out position, out up, out heading, out strafe);
                Assert.True(Vector3.Distance(new Vector3(4, 3, 10), position) < 1e-4f);
                Assert.True(Vector3.Distance(Vector3.Forward, heading) < 1e-4f);
                Assert.True(Vector3.Distance(Vector3.Up, up) < 1e-4f);
                Assert.True(Vector3.Distance(Vector3.Right, strafe) < 1e-4f);
            }
        }

        [Fact]
        public void FutureActionsRunOnceTheirTimeHasCome()
        {
            using (var game = new Game())
            {
                var future = new ValviLor.GameLib.Managers.FutureManager(game);
                var ran = new System.Collections.Generic.List<string>();
                // The action due at 2 s schedules another 1 s after the update that runs it; that
                // update's total time is 3 s, so it lands at 4 s.
                future.Add(2, (g, t) => { ran.Add("second"); future.AddRelative(1, (g2, t2) => ran.Add("third")); });
                future.Add(1, (g, t) => ran.Add("first"));
                future.Add(1, (g, t) => ran.Add("first too"));
                // GameTime's first argument is the total game time, so at 0.5 s nothing is due and
                // the earliest pending time is 1 s.
                future.Update(new GameTime(TimeSpan.FromSeconds(0.5), TimeSpan.Zero));
                Assert.Empty(ran);
                Assert.Equal(1.0, future.NextEvent());
                future.Update(new GameTime(TimeSpan.FromSeconds(1.5), TimeSpan.Zero));
                // Both actions due at 1 s run, in the order they were added.
                Assert.Equal(new[] { "first", "first too" }, ran);
                future.Update(new GameTime(TimeSpan.FromSeconds(3), TimeSpan.Zero));
                Assert.Equal(new[] { "first", "first too", "second" }, ran);
                Assert.Equal(4.0, future.NextEvent());
                future.Update(new GameTime(TimeSpan.FromSeconds(4), TimeSpan.Zero));
                Assert.Equal(new[] { "first", "first too", "second", "third" }, ran);
                // Once every action has run, NextEvent gives null.
                Assert.Null(future.NextEvent());
            }
        }

        [Fact]
        public void MathHelpClampsAndRescales()
        {
            // A value past a bound is replaced by it: 9 becomes 5 and -3 becomes 0.
            Assert.Equal(5, MathHelp.Clamp(9, 0, 5));
            Assert.Equal(0, MathHelp.Clamp(-3, 0, 5));
            // 3 within 2..6 maps to (3 - 2) / (6 - 2) = 0.25, and 0.25 maps back to 2 + 0.25 * 4 =
            // 3.
            Assert.Equal(0.25f, MathHelp.Rescale01(3, 2, 6));
            Assert.Equal(3f, MathHelp.RescaleRange(0.25f, 2, 6));
        }

        [Fact]
        public void PerlinNoiseIsRepeatableForASeedChangesWithItAndIsSmoothWithinZeroToOne()
        {
            // Perlin is internal to the library, so it is reached by its name.
            var perlin = typeof(MathHelp).Assembly.GetType("ValviLor.GameLib.Perlin");
            // Creates a Perlin instance from the seed and samples Perlin2D at (x, y).
            Func<uint, float, float, float> noise = (seed, x, y) =>
                (float)perlin.GetMethod("Perlin2D").Invoke(Activator.CreateInstance(perlin, seed), new object[] { x, y });
            // Fifty points along a slanted line; seed 7 must give the same values twice, seed 8
            // different ones.
            var values = Enumerable.Range(0, 50).Select(i => noise(7, i * 0.37f, i * 0.11f)).ToArray();
            Assert.Equal(values, Enumerable.Range(0, 50).Select(i => noise(7, i * 0.37f, i * 0.11f)));
            Assert.NotEqual(values, Enumerable.Range(0, 50).Select(i => noise(8, i * 0.37f, i * 0.11f)));
            Assert.All(values, v => Assert.InRange(v, 0f, 1f));
            // A step of 0.001 in x may change the value by at most 0.01, a coarse check of
            // smoothness.
            Assert.InRange(Math.Abs(noise(7, 3.5f, 2.25f) - noise(7, 3.501f, 2.25f)), 0f, 0.01f);
        }

        [Fact]
        public void CracklePointsKeepTheirDistance()
        {
            var crackle = new CrackleMaze();
            // 6 by 5 points laid out with the 0.2 spacing that the loop then checks.
            crackle.FillPoints(6, 5, 0.2f, new Random(3));
            for (int x = 0; x < crackle.Xs; x++)
                for (int y = 0; y < crackle.Ys; y++)
                    if (0 < x)
                        Assert.True(0.2f <= Vector2.Distance(crackle.Points[x, y], crackle.Points[x - 1, y]) - 1e-4f);
        }
    }
}
