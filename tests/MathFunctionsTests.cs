/*
 * Checks Mathematics.MathFunctions against hand-worked answers: angular separations in three
 * coordinate systems, inverse hyperbolic functions, an Euler rotation and rounding to significant
 * digits. It also covers linear and logarithmic grids, binning of single values, and one- and
 * N-dimensional histograms built from in-memory ArrayLists. Several cases put values exactly on
 * cell edges, so the open or closed upper bound decides which cell they fall in.
 */
using System;
using System.Collections;
using System.Linq;
using Mathematics;
using Xunit;

namespace SQLCosmology.Tests
{
    /// <summary>
    /// Mathematics.MathFunctions on inputs with known answers.
    /// </summary>
    public class MathFunctionsTests
    {
        readonly MathFunctions math = new MathFunctions();

        double[] Grid(double x1, double x2, int numCell, bool isLinear, bool isMidPoints)
        {
            // Each cell is a double[]; only its first value, a limit or a midpoint, is compared.
            return math.Grid(x1, x2, numCell, isLinear, isMidPoints).Cast<double[]>().Select(cell => cell[0]).ToArray();
        }

        [Fact]
        public void AngularSeparationsAgree()
        {
            // (RA, DEC) = (0, 0) and (0, 60) degrees: the unit vectors (1, 0, 0) and (1, 0, sqrt 3)/2
            Assert.Equal(Math.PI / 3, math.AngularSeparationRaDec(0.0, 0.0, 0.0, 60.0), 12);
            // A polar angle of pi/2 is the equator and pi/6 lies 60 degrees above it, the same
            // pair of points as above.
            Assert.Equal(Math.PI / 3, math.AngularSeparationThetaPhi(Math.PI / 2, 0.0, Math.PI / 6, 0.0), 12);
            // The second vector has length 2, so the result holds for vectors that are not unit
            // length.
            Assert.Equal(Math.PI / 3, math.AngularSeparationXyz(1.0, 0.0, 0.0, 1.0, 0.0, Math.Sqrt(3.0)), 12);
        }

        [Fact]
        public void HyperbolicInversesRotationAndRounding()
        {
            Assert.Equal(1.5, math.ASinh(Math.Sinh(1.5)), 12);
            Assert.Equal(1.5, math.ACosh(Math.Cosh(1.5)), 12);
            // 0.5 is below 1, outside the range of cosh, and throws.
            Assert.Throws<Exception>(() => math.ACosh(0.5));

            // A first angle of pi/2 takes the x axis to -y, which pins down the sense of the
            // rotation.
            double[] y = math.EulerRotation(new[] { 1.0, 0.0, 0.0 }, Math.PI / 2, 0.0, 0.0);
            Assert.Equal(0.0, y[0], 12);
            Assert.Equal(-1.0, y[1], 12);
            Assert.Equal(0.0, y[2], 12);

            // The second argument counts significant digits: 123.456 to four is 123.5, and
            // 0.0123456 to three is 0.0123.
            Assert.Equal(123.5, math.Round(123.456, 4), 12);
            Assert.Equal(0.0123, math.Round(0.0123456, 3), 12);
            Assert.Equal(0.0, math.Round(0.0, 5));
            // Large and tiny values also keep three digits; the tiny one is compared as a ratio
            // because its size is far below the 12-decimal precision.
            Assert.Equal(1.23e10, math.Round(12345678901.0, 3), 1);
            Assert.Equal(1.0, math.Round(1.23456e-10, 3) / 1.23e-10, 12);
            // Asking for 17 significant digits throws.
            Assert.Throws<Exception>(() => math.Round(1.0, 17));
        }

        [Fact]
        public void GridLinearAndLogarithmic()
        {
            // Four linear cells on [0, 1] give five limits, or four midpoints set 1/8 in from the
            // cell edges.
            Assert.Equal(new[] { 0.0, 0.25, 0.5, 0.75, 1.0 }, Grid(0.0, 1.0, 4, true, false));
            Assert.Equal(new[] { 0.125, 0.375, 0.625, 0.875 }, Grid(0.0, 1.0, 4, true, true));
            // Two logarithmic cells on [1, 100] give limits 1, 10 and 100, and midpoints at the
            // geometric means sqrt(10) and sqrt(1000).
            double[] limits = Grid(1.0, 100.0, 2, false, false);
            Assert.Equal(3, limits.Length);
            Assert.Equal(10.0, limits[1], 12);
            Assert.Equal(100.0, limits[2]);
            double[] mids = Grid(1.0, 100.0, 2, false, true);
            Assert.Equal(2, mids.Length);
            Assert.Equal(Math.Sqrt(10.0), mids[0], 12);
            Assert.Equal(Math.Sqrt(1000.0), mids[1], 12);
            // A reversed interval throws, and so does a logarithmic grid that starts at 0.
            Assert.Throws<Exception>(() => Grid(1.0, 0.0, 4, true, false));
            Assert.Throws<Exception>(() => Grid(0.0, 1.0, 4, false, false));
        }

        [Fact]
        public void BinOpenAndClosedUpperBound()
        {
            // 1 lies on the edge between cells: with true the cells are [0, 1) and [1, 2), so it
            // lands in the second, midpoint 1.5; with false they are (0, 1] and (1, 2], so it
            // lands in the first, midpoint 0.5.
            Assert.Equal(1.5, math.Bin(1.0, 0.0, 2.0, 2, true, true), 12);
            Assert.Equal(0.5, math.Bin(1.0, 0.0, 2.0, 2, false, true), 12);
            // 5 lies in the first logarithmic cell, from 1 to 10, and comes back as its midpoint
            // sqrt(10).
            Assert.Equal(Math.Sqrt(10.0), math.Bin(5.0, 1.0, 100.0, 2, true, false), 12);
            Assert.Throws<Exception>(() => math.Bin(1.0, 2.0, 0.0, 2, true, true));
        }

        [Fact]
        public void HistogramOpenAndClosedUpperBound()
        {
            ArrayList x = new ArrayList { 0.0, 1.0, 1.5 }, weights = new ArrayList { 1.0, 2.0, 1.0 };
            double[,] open = math.Histogram(ref x, ref weights, 0.0, 2.0, 2, true);
            // Rows are cells holding midpoint, weight fraction and count: 0 weighs 1 in the first
            // cell, and 1 and 1.5 weigh 3 in the second, over a total of 4.
            Assert.Equal(new[] { 0.5, 0.25, 1.0, 1.5, 0.75, 2.0 }, open.Cast<double>().ToArray());
            double[,] closed = math.Histogram(ref x, ref weights, 0.0, 2.0, 2, false);
            // With a closed upper bound, 0 sits on the open lower edge and is dropped while 1
            // moves to the first cell, so weights 2 and 1 over 3 remain and each cell counts one
            // point.
            Assert.Equal(new[] { 0.5, 2.0 / 3, 1.0, 1.5, 1.0 / 3, 1.0 }, closed.Cast<double>().ToArray());
        }

        [Fact]
        public void HistogramNDimOpenAndClosedUpperBound()
        {
            ArrayList data = new ArrayList { new ArrayList { 0.5, 0.5, 1.5, 1.5, 2.0 }, new ArrayList { 0.5, 1.5, 1.5, 1.5, 2.0 } };
            ArrayList weights = new ArrayList { 1.0, 1.0, 1.0, 1.0, 1.0 };
            // The limit strings accept commas, spaces or both; the open bound leaves (2, 2) out,
            // giving counts 1, 1, 0 and 2 with y varying fastest.
            double[,] open = math.HistogramNDim(2, data, weights, "0, 0", "2 2", "2,2", true);
            Assert.Equal(new[] { 0.5, 0.5, 0.25, 1.0,  0.5, 1.5, 0.25, 1.0,  1.5, 0.5, 0.0, 0.0,  1.5, 1.5, 0.5, 2.0 },
                open.Cast<double>().ToArray());
            double[,] closed = math.HistogramNDim(2, data, weights, "0, 0", "2 2", "2,2", false);
            // The closed bound brings (2, 2) into the last cell, giving it 3 of the 5 unit
            // weights.
            Assert.Equal(new[] { 0.2, 0.2, 0.0, 0.6 }, Enumerable.Range(0, 4).Select(i => Math.Round(closed[i, 2], 12)));
            Assert.Equal(3.0, closed[3, 3]);
            // Passing 3 as the final argument with these two data columns throws.
            Assert.Throws<Exception>(() => math.HistogramNDim(2, data, weights, "0 0", "2 2", "2 2", true, 3));
        }
    }
}
