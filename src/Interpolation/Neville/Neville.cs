using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace NumUtils.Interpolation
{
    /// <summary>
    /// Every call overwrites ErrorInterpolationNeville, so the error read after a call belongs to
    /// the most recent call on this instance.
    /// </summary>
    public class Neville
    {
        /// <summary>
        /// Variable storing the error in the interpolation, which is computed as follows:
        /// 
        /// Error # 1: e = |Q(n+1,n+1)-Q(n,n)|, or as  
        /// 
        /// Error # 2 : e = |Q(n+1,n+1)-Q(n+1,n)|
        /// 
        /// The smallest error , Error#1 and Error#2, is what is returned by the routine
        /// 
        /// NOTE: "Q" above is the Neville Table Q(i,j). 
        /// </summary>
        public double ErrorInterpolationNeville = 0;
        /// <summary>
        /// Uses the Neville's polynomial to perform a discrete estimation of the value of variable y as a function value X belonging to the interval  X_0&lt;= X &lt;= X_n.
        /// 
        /// In other words, by using the value of the Neville's polynomial, interpolate the point X, given the parameter X, which has to 
        /// be contained inside the interval [X_0,X_N] where those extremes correspond to the first and last values of the double array x=(x_0,x_1,...,x_N). 
        /// The rows in the triangular table are Q1,Q2,...Qn, and "Q" is the Neville Table Q(i,j), where
        /// 
        /// Q(i,1)=y_i for 1 &lt;= i &lt;= NumPoints, and
        /// 
        /// Q(i,j) = [(X-x_(i-j))*Q(i,j-1) - (X-x_(i-1))*Q(i-1,j-1)] / [x_(i-1)-x_(i-j)], 
        /// where
        /// Q(i,j-1)  corresponds to the column to the left of the element (i,j)
        /// and 
        /// Q(i-1,j-1) corresponds to the element to the upper left (i-1,j-1) on the table
        /// 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="X"></param>
        /// <param name="NumPoints"></param>
        /// <returns></returns>
        public double InterpolationNeville(double[] x, double[] y, double X, int NumPoints)
        {
            // # 1: Q[i][j]=0.0 initially
            double[,] Q = new double[NumPoints + 1, NumPoints + 1];

            // # 2: Q[i][1]=y_i  , i=1,2,...,numpoints
            for (int i = 0; i < NumPoints; i++)
            {
                // The table is 1-based: row 0 and column 0 are never written, so y[0] lands in
                // Q[1,1]. x and y must each hold at least NumPoints values.
                Q[i + 1, 1] = y[i];
            }
            // # 3: fill the remaining entries of the table for j<=i and i<=numpoints
            for (int i = 2; i <= NumPoints; i++)
            {
                // Only the lower triangle j <= i is filled. Q(i,j) is the degree j-1 polynomial
                // through the j points x[i-j]..x[i-1].
                for (int j = 2; j <= i; j++)
                {
                    // This compares x[i-1] with every earlier abscissa over the whole sweep. Any
                    // repeated x would make the divisor below zero.
                    if (x[i - 1] == x[i - j]) throw new Exception("Invalid paramter in NumUtils.Interpolation.Neville.InterpolationNeville. The values in x should be all different.");
                    // Example: x={0,1}, y={1,3}, X=0.5 gives Q(2,2)=((0.5-0)*3-(0.5-1)*1)/(1-0)=2,
                    // the line through both points.
                    Q[i, j] = ((X - x[i - j]) * Q[i, j - 1] - (X - x[i - 1]) * Q[i - 1, j - 1]) / (x[i - 1] - x[i - j]);
                }
            }
            // # 4: Q[numpoints][numpoints] is the value interpolated for X.
            // Also check the error:
            if (Math.Abs(Q[NumPoints, NumPoints] - Q[NumPoints - 1, NumPoints - 1]) >= Math.Abs(Q[NumPoints, NumPoints] - Q[NumPoints, NumPoints - 1]))
            { ErrorInterpolationNeville = Math.Abs(Q[NumPoints, NumPoints] - Q[NumPoints, NumPoints - 1]); }
            else
            { ErrorInterpolationNeville = Math.Abs(Q[NumPoints, NumPoints] - Q[NumPoints - 1, NumPoints - 1]); }
            // The error above is the smaller of two differences between the final value and its
            // lower-degree neighbours.
            return Q[NumPoints, NumPoints];
        }
    }
}
