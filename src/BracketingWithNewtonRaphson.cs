using System;
using NumUtils.Interpolation;
using System.Collections;

namespace NumUtils.RootFinding
{
    /// <summary>
    ///	This class can be used to find a root of an arbitrary real-valued function.
    ///	It combines the safe bracketing method with Newton-Raphson using Neville interpolation method
    ///	to speed up the convergence. It is based on the <c>rtsafe</c> and <c>zriddr</c> subroutines 
    ///	from Numerical Recipes.
    ///
    ///	See book <it>Numerical Recipes</it> by Press et al., ISBN 0-521-43108-5
    /// </summary>
	public class BracketingWithNewtonRaphson
	{	
		#region Public fields
		/// <summary>
		///	Field containing the error corresponding to the root calculated. 
		/// </summary>
		public double Error;
		/// <summary>
		///	Factor used to expand the boundaries above and below the initial points up to find the root.
		/// </summary>
		public double ExpansionFactor;
		/// <summary>
		///	The number of vertices used in the interpolation routines.
		/// </summary>
		public int NumVertices ;
        /// <summary>
        ///	The fractional tolerance for the solution.	
        /// </summary>
		public double TOL ;
        /// <summary>
        ///	The maximum number of iterations allowed by the algorithm. 
        /// </summary>
		public double MAXIT;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Tiny is added to the denominators of the relative tests so a zero sum does not divide by
		/// zero. It is also added to TOL, so a TOL of zero can still be met.
		/// </summary>
		private double Tiny = 1e-15;
		public BracketingWithNewtonRaphson() 
		{
			ExpansionFactor = 5.0 ;
			NumVertices = 5;
			TOL = 1e-10;
			MAXIT = 4000;
		}
		public BracketingWithNewtonRaphson(double TOL) 
		{
			ExpansionFactor = 10.0 ;
			NumVertices = 5;
			this.TOL = TOL;
			MAXIT = 4000;
		}
		public BracketingWithNewtonRaphson(double ExpansionFactor, int NumVertices, double TOL, int MAXIT)
		{
			this.ExpansionFactor = ExpansionFactor;
			this.NumVertices = NumVertices;
			this.TOL = TOL;
			this.MAXIT = MAXIT;
		}
		#endregion

		#region Newton-Raphson methods
        /// <summary>
        ///	Evaluates the Newton-Raphson step at <paramref name="x"/> using the formula 
        ///	<c>x - FUNCTION(x)/FUNCTION_DERIVATIVE(x)</c>.
        /// </summary>
        /// <param name="FUNCTION">A reference to the function</param>
        /// <param name="FUNCTION_Derivative">A reference to the derivative of <paramref name="FUNCTION"/> </param>
        /// <param name="x">The point at which the Newton-Raphson is evaluated.</param>
        /// <returns>
        ///	The Newton-Raphson estimate 
        /// </returns>
		public double NewtonRaphson(DelegateFunction.DoubleFun FUNCTION, DelegateFunction.DoubleFun FUNCTION_Derivative, double x)
		{
			return x - FUNCTION(x)/FUNCTION_Derivative(x);
		}
        /// <summary>
        /// Evaluates the Newton-Raphson step at <paramref name="x"/> for the function 
        /// <c> FUNCTION(x) - y </c> using the formula <c>x - (FUNCTION(x) - y)/FUNCTION_DERIVATIVE(x)</c>.
        /// </summary>
        /// <param name="FUNCTION">A reference to the function</param>
        /// <param name="FUNCTION_Derivative">A reference to the derivative of <paramref name="FUNCTION"/> </param>
        /// <param name="x">The point at which the Newton-Raphson is evaluated.</param>
        /// <param name="y">A double equal to <c> FUNCTION(x) - y </c>.</param>
        /// <returns>
        ///	The Newton-Raphson estimate 
        /// </returns>
		public double NewtonRaphson(DelegateFunction.DoubleFun FUNCTION, DelegateFunction.DoubleFun FUNCTION_Derivative, double x, double y)
		{
			return x - (FUNCTION(x) - y)/FUNCTION_Derivative(x);
		}
        /// <summary>
        /// Evaluates the Newton-Raphson step at <paramref name="x"/> for the function 
        /// <c> FUNCTION(x) - y </c> using the formula <c> x - (FUNCTION(x) - y)/FUNCTION_DERIVATIVE(x)</c>.
        /// </summary>
        /// <param name="FUNCTION">The value of the function at <paramref name="x"/></param>
        /// <param name="FUNCTION_Derivative">The value of the derivative at <paramref name="x"/></param>
        /// <param name="x">The point at which the Newton-Raphson function.</param>
        /// <param name="y">A double equal to <c> FUNCTION(x) - y </c>.</param>
        /// <returns>
        ///	The Newton-Raphson estimate 
        /// </returns>
		public double NewtonRaphson(double FUNCTION, double FUNCTION_Derivative, double x, double y)
		{
			return x - (FUNCTION-y)/FUNCTION_Derivative;
		}
        #endregion 

		#region Auxiliar subroutines
        /// <summary>
        ///	Given a vector of double precision values, <paramref name="X"/>, and a double <paramref name="y"/>,
        ///	this function returns an integer vector whose components are the two indices i an j, such that
        ///	<c>Y[i] &lt;= y &lt;= Y[j]</c> or <c> Y[i] &gt;= y &gt;= Y[j]</c>.
        ///	The indices correspond to the values in a vector <paramref name="Y"/>, so that (<c>X[i],Y[i]</c>) are
        ///	the coordinates of a point in a curve <c>Y(X)</c>.
        ///	For example, if <paramref name="X"/>[5, 3, 7, 2, 9], <paramref name="Y"/> = [4, 9, 12, 10, -3] and y = 11, calling
        ///	<c>GetBoundingIndexes(X, Y, y, X.Length)</c> will result in [0,2], because <c> 4 &lt;= y &lt;= 12 </c>.
        /// </summary>
        /// <param name="X">An array of coordinates</param>
        /// <param name="Y">An array of coordinates</param>
        /// <param name="y">The reference value of the coordinate of which we want to know the bounding indices of the other coordinate</param>
        /// <param name="n">Length of the vector in which to search.</param>
        /// <returns>
        ///	An array of int containing the indices.
        /// </returns>
		public int[] GetBoundingIndexes(double[] X, double[] Y, double y, int n)
		{
			// ArrayList boxes the doubles and IndexOf matches by value, so each sorted value maps
			// back to the first original index holding it. Duplicate X values all map to that
			// index.
			ArrayList X_ascending = new ArrayList(X);
			ArrayList X_indices_sorted = new ArrayList(X);
			// Sorting	
			X_ascending = X_ascending.GetRange(0,n);
			X_indices_sorted = X_indices_sorted.GetRange(0,n);
			// Only X_ascending is sorted. X_indices_sorted keeps the original order, and pairs are
			// scanned in ascending X, so the first returned index always has the smaller X.
			X_ascending.Sort();

			for (int i = 0; i < X_ascending.Count-1; i++)
			{
				// Both bounds are inclusive, so a Y equal to y counts as bracketing.
				if (Y[X_indices_sorted.IndexOf(X_ascending[i])] <= y && y <= Y[X_indices_sorted.IndexOf(X_ascending[i+1])])
				{	
					return new int[] {X_indices_sorted.IndexOf(X_ascending[i]), 
									 X_indices_sorted.IndexOf(X_ascending[i+1])};
				}

				else if (Y[X_indices_sorted.IndexOf(X_ascending[i])] >= y && y >= Y[X_indices_sorted.IndexOf(X_ascending[i+1])])
				{	
					return new int[] {X_indices_sorted.IndexOf(X_ascending[i]), 
									 X_indices_sorted.IndexOf(X_ascending[i+1])};
				}
			}
			// This is reached when no X-neighbours have Y values on both sides of y, including
			// when n is below 2.
			throw new System.ApplicationException("Problem in GetBoundingIndexes.");
		}
		#endregion
		
		#region Main function
        /// <summary>
        /// Evaluates a the root of the function <c> FUNCTION(x) - y </c> using the safe bracketing algorithm
        /// with Newton-Raphson acceleration and Neville interpolation assistence.
        /// </summary>
        /// <param name="FUNCTION">A reference to the function</param>
        /// <param name="FUNCTION_DERIVATIVE">A reference to the derivative of the function</param>
        /// <param name="y">A reference value for the function <paramref name="FUNCTION"/></param>
        /// <param name="X0">The lower boundary in the search for the root</param>
        /// <param name="X1">The upper boundary in the search for the root</param>
        /// <returns>
        /// A double representing the x coordinate of the root.				
        /// </returns>
		public double GetRootWithNewtonRaphsonAndNeville(DelegateFunction.DoubleFun FUNCTION, 
									DelegateFunction.DoubleFun FUNCTION_DERIVATIVE,
									double y,
									double X0,
									double X1)
		{
			// Initialize stuff
			// -> Initialize stuff related to NewtonRaphsonMethod
			double[] BoundingPoints = {X0, X1}, BoundingValues = {FUNCTION(BoundingPoints[0]), 
											FUNCTION(BoundingPoints[1])}; 
			double ZeroValue = 0, ValueAtNewtonRaphsonZero = 0, aux_1, aux_2;
			// -> Initialize stuff related to Neville
			
			double[] vec_x = new double[NumVertices+3], vec_val = new double[NumVertices+3];
			// vec_x and vec_val hold NumVertices grid points plus three spare slots for one
			// interpolation round.
			bool control_Neville = true;
			double NevilleResult, auxPlus, auxMinus, valueAM, valueAP, valueZero, DerivativeAtNewtonRaphsonZero = 0;
			int[] auxArray;
			Neville NevilleInterpolator = new Neville();
			// -> End of initialization

			// -> Entering main loop of the algorithm
			double VertexSpacing;
			// Expansions, Newton steps and interpolation rounds each count as one iteration.
			for (int It = 0; It < MAXIT; It++)
			{
				if ((y >= BoundingValues[0] && y <= BoundingValues[1])
					|| (y >= BoundingValues[1] && y <= BoundingValues[0]))
				{
					// Test the relative proximity of boundaries
					if (Math.Abs(2*(BoundingPoints[1] - BoundingPoints[0])/(BoundingPoints[1] + BoundingPoints[0] + Tiny))
						< TOL + Tiny)
					{
						// The width is taken relative to the midpoint's magnitude. With TOL 1e-10,
						// the bracket [2, 2 + 1e-10] gives 2e-10/4 = 5e-11 and ends here, with the
						// full width as Error.
						Error = BoundingPoints[1] - BoundingPoints[0];
						return (BoundingPoints[0] + BoundingPoints[1])/2;
					}
					// On the first pass and after every interpolation round, Newton restarts from
					// the bracket midpoint. Otherwise it continues from the last accepted point,
					// using the value and derivative already cached for it.
					if (control_Neville)
					{
						ZeroValue = (BoundingPoints[0] + BoundingPoints[1])/2;
						ValueAtNewtonRaphsonZero = FUNCTION(ZeroValue);
						DerivativeAtNewtonRaphsonZero = FUNCTION_DERIVATIVE(ZeroValue);
						control_Neville = false;
					}
					// aux_1 and aux_2 keep the starting point of this step and its value. The
					// step-size test below reuses them, and so does the interpolation grid.
					aux_1 = ZeroValue;
					aux_2 = ValueAtNewtonRaphsonZero;
					ZeroValue = NewtonRaphson(ValueAtNewtonRaphsonZero, DerivativeAtNewtonRaphsonZero, ZeroValue, y);
					// A Newton step is kept only if it lands inside the bracket, which assumes
					// BoundingPoints[0] is the lower end. A zero derivative gives an infinite or
					// NaN step. Both comparisons then fail, so control passes to the interpolation
					// branch.
					if (ZeroValue >= BoundingPoints[0] && ZeroValue <= BoundingPoints[1])
					{
						// This stops when the Newton step is below TOL relative to the points'
						// magnitude.
						if (Math.Abs(2*(aux_1 - ZeroValue)/(aux_1 + ZeroValue + Tiny)) < TOL + Tiny)
						{
							Error = Math.Abs(ZeroValue - aux_1);
							return ZeroValue;
						}
						ValueAtNewtonRaphsonZero = FUNCTION(ZeroValue);
						DerivativeAtNewtonRaphsonZero = FUNCTION_DERIVATIVE(ZeroValue);
						// This keeps y bracketed. With values rising left to right, a point whose
						// value is at or below y becomes the lower end. With falling values the
						// roles swap.
						if (BoundingValues[0] < BoundingValues[1])
						{
							if(y >= ValueAtNewtonRaphsonZero)
							{
								BoundingPoints[0] = ZeroValue;
								BoundingValues[0] = ValueAtNewtonRaphsonZero;
							}
							else
							{
								BoundingPoints[1] = ZeroValue;
								BoundingValues[1] = ValueAtNewtonRaphsonZero;
							}
						}
						else
						{
							if(y >= ValueAtNewtonRaphsonZero)
							{
								BoundingPoints[1] = ZeroValue;
								BoundingValues[1] = ValueAtNewtonRaphsonZero;
							}
							else
							{
								BoundingPoints[0] = ZeroValue;
								BoundingValues[0] = ValueAtNewtonRaphsonZero;
							}
						}
					}
					else
					{
						control_Neville = true;
						// NumVertices must be at least 2. For bracket [1, 2] and 5 vertices the
						// spacing is 0.25, giving 1, 1.25, 1.5, 1.75 and 2.
						VertexSpacing = (BoundingPoints[1] - BoundingPoints[0])/(NumVertices-1);
						// We are rejecting the Newton-Raphson result, using interpolation
						vec_x[0] = BoundingPoints[0]; vec_val[0] = BoundingValues[0];
						// The ends reuse the bracket's stored values, so no call is spent on them.
						// Any grid point whose value matches y within TOL in relative terms is
						// returned at once.
						vec_x[NumVertices-1] = BoundingPoints[1]; 
						vec_val[NumVertices-1] = BoundingValues[1];
						// Check if any of the boundaries has chances of being the root
						if (Math.Abs(2*(y - vec_val[0])/(y + vec_val[0] + Tiny)) < TOL + Tiny)
						{
							Error = vec_x[0]*(TOL + Tiny);
							return vec_x[0];
						}
						if (Math.Abs(2*(y - vec_val[NumVertices - 1])/(y + vec_val[NumVertices - 1] + Tiny)) < TOL + Tiny)
						{
							Error = vec_x[NumVertices - 1]*(TOL + Tiny);
							return vec_x[NumVertices - 1];
						}

						// Evaluating the function using NumVertices points evenly distributed within the boundaries
						for (int i = 1; i < NumVertices - 1; i++)
						{
							// The middle slot reuses the Newton starting point and its value
							// instead of a fresh grid point, which saves one evaluation. This can
							// leave the grid out of order, so GetBoundingIndexes sorts before
							// searching.
							if (i == (NumVertices-1)/2)
							{
								vec_x[i] = aux_1; vec_val[i] = aux_2;
							}
							else
							{
								vec_x[i] = BoundingPoints[0] + i*VertexSpacing; 
								vec_val[i] = FUNCTION(vec_x[i]);
							}
							if (Math.Abs(2*(y - vec_val[i])/(y + vec_val[i] + Tiny)) < TOL + Tiny)
							{
								Error = vec_x[i]*(TOL + Tiny);
								return vec_x[i];
							}
						}

						// Using Neville interpolation to calculate the new boundaries
						NevilleResult = NevilleInterpolator.InterpolationNeville(vec_val, vec_x, y, NumVertices);
						// The call above passes function values as abscissas and points as
						// ordinates, so NevilleResult is the x where the interpolated curve
						// reaches y. Plus and minus its error estimate give the candidate bracket.
						auxMinus = NevilleResult - NevilleInterpolator.ErrorInterpolationNeville; 
						auxPlus = NevilleResult + NevilleInterpolator.ErrorInterpolationNeville;
						// The error interval is used only if it lies wholly inside the bracket.
						// Otherwise the bracket is rebuilt from the grid alone.
						if (BoundingPoints[0] <= auxMinus && auxPlus <= BoundingPoints[1])
						{
							if (Math.Abs(NevilleInterpolator.ErrorInterpolationNeville/(NevilleResult + Tiny)) 
									< TOL + Tiny)
							{
								Error = Math.Abs(NevilleInterpolator.ErrorInterpolationNeville);
								return NevilleResult;
							}
						
							// Calculate the vector knowing the three new vertices
							valueAM = FUNCTION(auxMinus);
							valueAP = FUNCTION(auxPlus);
							valueZero = FUNCTION(NevilleResult);
							// If the values at the two ends of the error interval straddle y, the
							// new bracket is the half on y's side of f(NevilleResult).
							if ((valueAM <= y && y <= valueAP) || (valueAP <= y && y <= valueAM))
							{
								if (valueAM < valueAP)
								{
									if(y >= valueZero)
									{
										BoundingPoints[0] = NevilleResult;
										BoundingPoints[1] = auxPlus;
										BoundingValues[0] = valueZero;
										BoundingValues[1] = valueAP;
									}
									else
									{
										BoundingPoints[0] = auxMinus;
										BoundingPoints[1] = NevilleResult;
										BoundingValues[0] = valueAM;
										BoundingValues[1] = valueZero;
									}
								}
								else
								{
									if(y >= valueZero)
									{
										BoundingPoints[0] = auxMinus;
										BoundingPoints[1] = NevilleResult;
										BoundingValues[0] = valueAM;
										BoundingValues[1] = valueZero;
									}
									else
									{
										BoundingPoints[0] = NevilleResult;
										BoundingPoints[1] = auxPlus;
										BoundingValues[0] = valueZero;
										BoundingValues[1] = valueAP;
									}
								}
							}
							else
							{
								// Doing this to avoid recalculating NumVertices+2
								// more points.
								vec_x[NumVertices] = auxMinus; vec_val[NumVertices] = valueAM;
								// The three new points fill the spare slots NumVertices to
								// NumVertices + 2, so the search covers every value computed this
								// round.
								vec_x[NumVertices+1] = auxPlus; vec_val[NumVertices+1] = valueAP;
								vec_x[NumVertices+2] = NevilleResult; vec_val[NumVertices+2] = valueZero;
								auxArray = GetBoundingIndexes(vec_x, vec_val, y, NumVertices+3);
								BoundingPoints[0] = vec_x[auxArray[0]];
								BoundingPoints[1] = vec_x[auxArray[1]];
								BoundingValues[0] = vec_val[auxArray[0]];
								BoundingValues[1] = vec_val[auxArray[1]];
							}
						}
						else
						{
							// The pair comes back ordered by X, so BoundingPoints[0] stays the
							// lower point. The call throws if no neighbouring pair brackets y.
							auxArray = GetBoundingIndexes(vec_x, vec_val, y, NumVertices);
							BoundingPoints[0] = vec_x[auxArray[0]];
							BoundingPoints[1] = vec_x[auxArray[1]];
							BoundingValues[0] = vec_val[auxArray[0]];
							BoundingValues[1] = vec_val[auxArray[1]];
						}
					}						
				}
				else
				{
					// Expanding the boundaries by ExpansionFactor
					if (BoundingValues[1] > BoundingValues[0])
					{
						// Expansion scales instead of shifting. With ExpansionFactor 5 and bracket
						// [1, 2], rising values and y above f(2) give [2, 10], while y below f(1)
						// gives [0.2, 1]. A bound at zero never moves.
						if (y > BoundingValues[1])
						{	
							// The old near end becomes the inner bound, so each expansion costs
							// one new evaluation.
							BoundingPoints[0] = BoundingPoints[1];
							BoundingValues[0] = BoundingValues[1];
							// Evaluating FUNCTION at the new boundary
							BoundingPoints[1] = BoundingPoints[1]*ExpansionFactor; 
							BoundingValues[1] = FUNCTION(BoundingPoints[1]);
						}
						else
						{
							BoundingPoints[1] = BoundingPoints[0];
							BoundingValues[1] = BoundingValues[0];
							// Evaluating FUNCTION at the new boundary
							BoundingPoints[0] = BoundingPoints[0]/ExpansionFactor; 
							BoundingValues[0] = FUNCTION(BoundingPoints[0]);
						}

					}
					else
					{
						if (y > BoundingValues[0])
						{
							BoundingPoints[1] = BoundingPoints[0];
							BoundingValues[1] = BoundingValues[0];
							// Evaluating FUNCTION at the new boundary
							BoundingPoints[0] = BoundingPoints[0]/ExpansionFactor; 
							BoundingValues[0] = FUNCTION(BoundingPoints[0]);
						}
						else
						{
							BoundingPoints[0] = BoundingPoints[1];
							BoundingValues[0] = BoundingValues[1];
							// Evaluating FUNCTION at the new boundary
							BoundingPoints[1] = BoundingPoints[1]*ExpansionFactor; 
							BoundingValues[1] = FUNCTION(BoundingPoints[1]);
						}
					}
				}
			}
			throw new System.ApplicationException("Number of iterations exceeded in GetRootWithNewtonRaphsonAndNeville.");
		}
		#endregion
		
	}
}
