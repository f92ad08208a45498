/*
 * Scatters one jittered point into each cell of an Xs by Ys unit grid and keeps it at least
 * minDist from the points in the eight surrounding cells. FillPoints rebuilds the array and the
 * grid sizes on every call, and Points returns that array, which stays null until the first call.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace ValviLor.GameLib
{
    public class CrackleMaze
    {
        Vector2[,] points;

        public Vector2[,] Points
        {
            get { return points; }
        }
        public int Xs { get; protected set; }
        public int Ys { get; protected set; }


        public CrackleMaze()
        {

        }

        //Places one random point in each grid cell, retrying until it is at least minDist from its neighbours.
        public void FillPoints(Int32 Xs, Int32 Ys, Single minDist, Random rnd)
        {
            points = new Vector2[Xs, Ys];
            this.Xs = Xs;
            this.Ys = Ys;

            if (null == rnd)
                rnd = new Random();

            int r = 0;

            //Leave a box around the point
            for (int i = 0; i < Xs; i++)
            {
                for (int k = 0; k < Ys; k++)
                {
                    float x, y;
                    bool good = true;
                    do
                    {
                        // Offsets run from 0.05 to just under 0.95 of a cell, so a point never
                        // lies on a cell edge; for cell i=2, k=3 and a draw of 0.5, x =
                        // 0.5*0.9+0.05+2 = 2.5.
                        x = (float)rnd.NextDouble() * 0.9f + 0.05f;
                        y = (float)rnd.NextDouble() * 0.9f + 0.05f;
                        x += i;
                        y += k;
                        points[i, k] = new Vector2(x, y);

                        good = true;
                        for (int dx = -1; dx <= 1; dx++)
                            for (int dy = -1; dy <= 1; dy++)
                            {
                                if (0 == dx && 0 == dy)
                                    continue;
                                
                                // The bounds test skips neighbours outside the grid, so edge and
                                // corner cells check fewer cells; one neighbour that is too close
                                // marks the point bad and the do-while draws again.
                                if (0 <= i + dx && i + dx < Xs && 0 <= k + dy && k + dy < Ys && Vector2.Distance(points[i, k], points[i + dx, k + dy]) < minDist)
                                {
                                    good = false;
                                }
                            }
                        if (!good)
                            r++;
                    } while (!good);
                }
            }
        }
    }
}
