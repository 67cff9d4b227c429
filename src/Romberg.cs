using NumUtils.Interpolation;
using System;
using System.Collections.Generic;

namespace NumUtils.Integration
{
    /// <summary>	
    /// Class containing the utilities needed to perform numerical integration using Rumberg's method.
    /// Based on the subroutines <c>qromb</c> and <c>qromo</c> from Numerical Recipes.
    /// </summary>
    /// <remarks>
    ///	See book <it>Numerical Recipes</it> by Press et al., ISBN 0-521-43108-5
    /// </remarks>
    public class Romberg
    {
        #region Public fields
        /// <summary>
        ///	Error in the result.
        /// </summary>
        public double Error ;
        /// <summary>
        ///	The minimum number of iterations before the integration can stop.
        /// </summary> 
        public int N_1;
        /// <summary>
        ///	The maximum number of iterations before the integration stops.
        /// </summary>
        public int N_2 ;
        /// <summary>
        ///	The fractional tolerance for the result of the integration.
        /// </summary>
        public double FracTol;
        #endregion 
        
        #region Constructors
        private double Tiny = 1.0e-15;
        /// <summary>
        /// Default constructor for this utility. 
        /// </summary>
        public Romberg()
        {
            N_1 = 5;
            N_2 = 18;
            FracTol = 1e-6;
        }

        /// <summary>
        /// Constructor for this class, 
        /// </summary>
        /// <param name="N_1">An integer defining the minimum number of iterations before the algorithm ends.</param>
        /// <param name="FractionalTolerance">The algorithm will stop when the difference between two consecutive iterations divided
        /// by the result is less than <c>FractionalTolerance</c>.</param>
        public Romberg(int N_1, double FractionalTolerance)
        {
            this.N_1 = N_1;
            this.N_2 = 18;
            this.FracTol = FractionalTolerance;
        }
        #endregion 
        
        #region Integral
        /// <summary>
        ///	Performs the integration with Rumberg's method.
        /// </summary>
        /// <param name="x_1">The first limit of the integral.</param>
        /// <param name="x_2">The second limit of the integral</param>
        /// <param name="Integrand">A reference to the function being integrated</param>
        /// <returns>
        ///	A double representing the result of the integration
        /// </returns>
        public double RombergClosed(double x_1, double x_2, DelegateFunction.DoubleFun Integrand)
        {
            if (x_1 == x_2)
                return 0;
            // Temporary variable used to calculate Error
            Neville Interpolation = new Neville();
            List<double> S = new List<double>();
            List<double> h = new List<double>();
            List<double> ss = new List<double>();
            double h1, f, s1 = 0, f_sum;
            for (int j = 0; j < N_2; j++)
            {
                if (j == 0)
                {
                    s1 = (x_2-x_1)*(Integrand(x_1) + Integrand(x_2))/2;
                    h.Add(x_2-x_1);
                    S.Add(s1);
                }
                else
                {
                    // Stage j halves the step and adds 2^(j-1) new midpoints, so earlier
                    // evaluations are reused. For j = 2 these are x_1 + (x_2-x_1)/4 and x_1 +
                    // 3(x_2-x_1)/4.
                    h1 = (x_2-x_1)/Math.Pow(2,j);
                    f = (int)(Math.Pow(2,j)/2);
                    f_sum = 0;
                    for (int p = 1; p <= f; p++)
                    {
                        f_sum += Integrand(x_1 + (2*p - 1)*h1);
                    }
                    s1 = s1/2 + h1*f_sum;
                    // The trapezoid error is a series in the squared step, so the extrapolation
                    // abscissa is (x_2 - x_1)/4^j, extrapolated to zero.
                    h.Add((x_2-x_1)/Math.Pow(4,j));
                    S.Add(s1);
                }
                // Extrapolation starts once N_1 + 1 estimates exist and uses the latest N_1 of
                // them. With the defaults the first try is at j = 5 (33 evaluations) and the last
                // at j = 17 (131073).
                if (j >= N_1) 
                {
                    ss.Add(Interpolation.InterpolationNeville(h.GetRange(j-N_1+1,N_1).ToArray(),
                        S.GetRange(j-N_1+1,N_1).ToArray(), 0, N_1));
					// Error is written only on success, so after the exception it keeps its
					// previous value.
					if (Math.Abs(Interpolation.ErrorInterpolationNeville/(ss[j-N_1] + Tiny)) <= FracTol + Tiny)
					{
						Error = Interpolation.ErrorInterpolationNeville;
						return ss[j-N_1];
					}
                }
            }
            throw new ApplicationException("Number of iterations exceeded in RombergClosed.");
        }
        /// <summary>
        ///	Evaluates the integral <c> Integral(Integrand, x_1, x_2) </c> where <paramref name="x_2"/> is
        /// <c> +infinity </c>.
        /// </summary>
        /// <param name="Integrand">Function to be integrated.</param>
        /// <param name="x_1">Lower limit of the one-dimensional integral.</param>
        /// <param name="x_2">Upper limit of the one-dimensional integral. Use <c> double.MaxValue </c> to represent
        /// <c> +infinity </c>.</param>
        /// <returns>
        ///	The result of the integration.
        /// </returns>
        public double RombergOpenInfinity(double x_1, double x_2, DelegateFunction.DoubleFun Integrand)
        {
            if (x_1 == x_2)
                return 0;
            // Temporary variable used to calculate Error
            Neville Interpolation = new Neville();
            List<double> S = new List<double>();
            List<double> h = new List<double>();
            List<double> ss = new List<double>();
            double h1, f_sum=0, Aux, s1 = 0, x, y, f;
			// Substituting t = 1/x maps [x_1, x_2] to [1/x_2, 1/x_1] with integrand
			// Integrand(1/t)/t^2. Both limits must be nonzero and of the same sign.
			// double.MaxValue maps to about 5.6e-309, which is near zero but not zero.
			x = 1/x_2;
			y = 1/x_1;
            h1 = y-x;
            for (int j = 0; j < N_2; j++)
            {
                if (j == 0)
                {
                    s1 = h1*IntegrandInverseFunction(Integrand, (x + y)/2);
                    h.Add(h1);
                    S.Add(s1);
                }
                else
                {
                    
                    // Stage j has 3^j midpoints. The new ones lie at 1/6 and 5/6 of each previous
                    // interval, so old values are reused. For j = 1 they are x + h1/6 and x +
                    // 5h1/6. With N_2 = 18 the last stage needs 3^17 = 129140163 evaluations.
                    f = (int)(Math.Pow(3,j-1));
                    Aux = h1/(f*3);
                    f_sum = 0;
                    for (int p = 1; p <= f; p++)
                    {
                        f_sum += IntegrandInverseFunction(Integrand, x + 0.5*Aux*(1 + (p-1)*6));
                        f_sum += IntegrandInverseFunction(Integrand, x + 0.5*Aux*(5 + (p-1)*6));
                    }
                    s1 = s1/3 + Aux*f_sum;
                    // The midpoint error is also a series in the squared step, so the abscissa is
                    // h1/9^j.
                    h.Add(h1/(Math.Pow(9,j)));
                    S.Add(s1);
                }
                if (j >= N_1) 
                {
                    ss.Add(Interpolation.InterpolationNeville(h.GetRange(j-N_1+1, N_1).ToArray(), 
                        S.GetRange(j-N_1+1, N_1).ToArray(), 0, N_1));
					if (Math.Abs(Interpolation.ErrorInterpolationNeville/(ss[j-N_1] + Tiny)) <= FracTol + Tiny)
					{
						Error = Interpolation.ErrorInterpolationNeville;
						return ss[j-N_1];
					}
                }
            }
            throw new ApplicationException("Number of iterations exceeded in RombergOpenInfinity.");
        }

        public double IntegrandInverseFunction(DelegateFunction.DoubleFun INTEGRAND, double x)
        {
            // t = 0 gives an infinite or NaN result here. The midpoint stages never sample the
            // endpoints.
            return (INTEGRAND(1/x)/x/x);
        }
        #endregion
    }
}
