/*
 * Checks the NumUtils Romberg integrator, Neville interpolation and two root finders against
 * integrals, roots and polynomial values known in closed form. The root finders widen a starting
 * bracket and then refine it. Each root-finder call passes the function, the value it must reach
 * and a starting bracket, and the Newton-Raphson finder also takes the derivative. The cases cover
 * targets above and below the bracket, a function that rises then falls, a target with no
 * solution, and degenerate inputs.
 */
using System;
using NumUtils.Integration;
using NumUtils.Interpolation;
using NumUtils.RootFinding;
using Xunit;

namespace SQLCosmology.Tests
{
    /// <summary>
    /// Romberg integration, Neville interpolation and the two bracketing root finders on inputs with known answers.
    /// </summary>
    public class NumUtilsTests
    {
        [Fact]
        public void RombergClosedAndOpenToInfinity()
        {
            var romberg = new Romberg(5, 1e-10);
            // The integral of sin over [0, pi] is 2; with double.MaxValue as the upper limit, 1/x²
            // integrates from 1 out to infinity, giving 1.
            Assert.Equal(2.0, romberg.RombergClosed(0.0, Math.PI, Math.Sin), 8);
            Assert.Equal(1.0, romberg.RombergOpenInfinity(1.0, double.MaxValue, x => 1.0 / (x * x)), 8);
            // Equal limits give exactly zero in both forms.
            Assert.Equal(0.0, romberg.RombergClosed(2.0, 2.0, Math.Sin));
            Assert.Equal(0.0, romberg.RombergOpenInfinity(2.0, 2.0, Math.Sin));
            // the first extrapolations, whose steps must shrink by 4 (closed) and 9 (open) from the first one on
            Assert.InRange(new Romberg(5, 1e-6).RombergClosed(0.0, 4.0, x => 1.0 / (1.0 + x * x)) - Math.Atan(4.0), -1e-5, 1e-5);
            Assert.InRange(new Romberg(3, 1e-3).RombergOpenInfinity(1.0, double.MaxValue, x => Math.Exp(-x)) - Math.Exp(-1.0), -1e-4, 1e-4);
        }

        [Fact]
        public void BracketingWithNevilleWidensTheBracketBothWays()
        {
            var finder = new BracketingWithNeville(10.0, 5, 1e-10, 4000);
            // Reaching x² = 4 needs the bracket [0.5, 1] to grow upward to 2; 1/x = 0.25 also
            // needs it higher, at 4, even though the function falls.
            Assert.Equal(2.0, finder.BracketingWithNevilleRootFinding(x => x * x, 4.0, 0.5, 1.0), 8);
            Assert.Equal(4.0, finder.BracketingWithNevilleRootFinding(x => 1.0 / x, 0.25, 0.5, 1.0), 8);
            // The solution of 1/x = 100 lies below the bracket, at 0.01, so the bracket must widen
            // downward.
            Assert.Equal(0.01, finder.BracketingWithNevilleRootFinding(x => 1.0 / x, 100.0, 0.5, 1.0), 10);
        }

        [Fact]
        public void BracketingWithNewtonRaphsonWidensTheBracketBothWays()
        {
            var finder = new BracketingWithNewtonRaphson(10.0, 5, 1e-10, 4000);
            // The same three cases as above, each with its derivative supplied.
            Assert.Equal(2.0, finder.GetRootWithNewtonRaphsonAndNeville(x => x * x, x => 2.0 * x, 4.0, 0.5, 1.0), 8);
            Assert.Equal(4.0, finder.GetRootWithNewtonRaphsonAndNeville(x => 1.0 / x, x => -1.0 / (x * x), 0.25, 0.5, 1.0), 8);
            Assert.Equal(0.01, finder.GetRootWithNewtonRaphsonAndNeville(x => 1.0 / x, x => -1.0 / (x * x), 100.0, 0.5, 1.0), 10);
        }

        [Fact]
        public void RootFindersOnTheFallingSideOfAPeak()
        {
            // x e^-x peaks at x = 1: a bracket that moves below the peak loses the root
            Assert.Equal(2.5426413577735265, new BracketingWithNeville(10.0, 5, 1e-10, 4000)
                .BracketingWithNevilleRootFinding(x => x * Math.Exp(-x), 0.2, 1.0, 2.0), 8);
            // Since the peak value 1/e exceeds 0.3, x e^-x = 0.3 has a root on each side of the
            // peak; the bracket [1.2, 1.8] stays on the falling side and returns the upper root
            // near 1.78, just as the 0.2 case returns the root near 2.54.
            Assert.Equal(1.7813370234216277, new BracketingWithNewtonRaphson(10.0, 5, 1e-10, 4000)
                .GetRootWithNewtonRaphsonAndNeville(x => x * Math.Exp(-x), x => (1.0 - x) * Math.Exp(-x), 0.3, 1.2, 1.8), 8);
        }

        [Fact]
        public void RootFindersThrowWhenMaxitIsReached()
        {
            // No real x gives x² = -1, so the bracket never holds a root and the search ends in
            // ApplicationException once the limit the test name calls maxit, here 50, is reached.
            Assert.Throws<ApplicationException>(() =>
                new BracketingWithNeville(10.0, 5, 1e-10, 50).BracketingWithNevilleRootFinding(x => x * x, -1.0, 0.5, 1.0));
            Assert.Throws<ApplicationException>(() =>
                new BracketingWithNewtonRaphson(10.0, 5, 1e-10, 50).GetRootWithNewtonRaphsonAndNeville(x => x * x, x => 2.0 * x, -1.0, 0.5, 1.0));
        }

        [Fact]
        public void NevilleIsExactOnAPolynomialOfLowerDegree()
        {
            var neville = new Neville();
            double[] x = { 0.0, 1.0, 2.0, 3.0 };
            double[] y = { 1.0, 0.0, 5.0, 22.0 };   // x^3 - 2x + 1
            // Four points fix a cubic, so the interpolated value at 1.5 equals 1.5³ − 3 + 1 =
            // 1.375 up to rounding.
            Assert.Equal(1.375, neville.InterpolationNeville(x, y, 1.5, 4), 12);
            // The repeated x value 1.0 makes it throw.
            Assert.Throws<Exception>(() => neville.InterpolationNeville(new[] { 0.0, 1.0, 1.0 }, y, 0.5, 3));
        }
    }
}
