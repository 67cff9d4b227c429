using System;
using NumUtils.Interpolation;

namespace NumUtils.RootFinding
{
	/// <summary> 
	/// Class useful for solving a pricing problem by solving for the root of 
	/// a function, without usinging any derivative.
	/// </summary> 
	/// <remarks>
	/// Ref: Numerical Recipes in C (the Art of Scientific Computing) 
	/// William H. Press, Brian P. Flannery, Saul A. Teukolsky, 
	/// William T. Vetterling (1988). Cambridge University Pess. ISBN 0-521-35465-X.
	/// </remarks>
	public class BracketingWithNeville
	{
		/// <summary> Error computed during the root finding.</summary>
		public double Error;

		/// <summary> Expansion factor when searching for a bracketing.</summary>
		public double ExpansionFactor; // = 5.0

		/// <summary> Number of vertices to find new point.</summary>
		public int NumVertices; // = 5;

		/// <summary> Tolerance to reach.</summary>
		public double TOL;  // = 1.0e-10;

		/// <summary> Maximum number of iterations.</summary>
		public double MAXIT; // = 4000.0;

		private double Tiny = 1.0E-15;

		/// <summary> 
		/// Constructor for BracketingWithNeville. 
		/// </summary>
		public BracketingWithNeville() 
		{
			ExpansionFactor = 5.0;
			NumVertices = 5;
			TOL = 1.0e-10;
			MAXIT = 4000.0;
		}

		/// <summary> 
		/// Constructor for BracketingWithNeville.
		/// </summary>
		/// <param name="TOL">Tolerance to reach.</param> 
		public BracketingWithNeville(double TOL) 
		{
			// This constructor expands by 10, whereas the default constructor uses 5.
			ExpansionFactor = 10.0;
			NumVertices = 5;
			this.TOL = TOL;
			MAXIT = 4000.0;
		}

		/// <summary> 
		/// Constructor for BracketingWithNeville.
		/// </summary>
		/// <param name="ExpansionFactor">Expansion factor.</param>
		/// <param name="NumVertices">Number of vertices to find new point.</param>
		/// <param name="TOL">Tolerance to reach.</param>
		/// <param name="MAXIT">Maximum number of iterations.</param> 
		public BracketingWithNeville(double ExpansionFactor, int NumVertices, 
			double TOL, int MAXIT) 
		{
			this.ExpansionFactor = ExpansionFactor;
			this.NumVertices = NumVertices;
			this.TOL = TOL;
			this.MAXIT = MAXIT;
		}

		/// <summary>
		/// Solves for the root of a function, \( y=f(x) \).
		/// </summary>
		/// <param name="FUNCTION"> Delegate to the function which will be solved.</param> 
		/// <param name="y"> Goal, y.
		/// \[
		/// y=f(x)
		/// \]</param> 
		/// <param name="X0"> Initial guess (x0).</param> 
		/// <param name="X1"> Another initial guess (x1).</param>
		/// <returns> The solution.</returns> 
		public double BracketingWithNevilleRootFinding(
			DelegateFunction.DoubleFun FUNCTION,
			double y, double X0, double X1) 
		{

			double[] C = new double[2] { X0, X1 }, Fc = new double[2], R, X;
			double FM, M;
			double Z, A, B, FA, FB;
			Interpolation.Neville Interpol;
			int It, j;
			int[] ind;

			Fc[0] = FUNCTION.Invoke(C[0]);
			Fc[1] = FUNCTION.Invoke(C[1]);

			// The first NumVertices slots hold the samples, and the last three are for A, B and M.
			R = new double[NumVertices + 3];
			X = new double[NumVertices + 3];
			Interpol = new Neville();

			for (It = 0; It < MAXIT; It++) 
			{
				if ((y >= Fc[0] && y <= Fc[1]) ||
					(y >= Fc[1] && y <= Fc[0])) 
				{
					// This is a relative width test. C = {1, 1.00000000005} gives about 5e-11,
					// under the default TOL of 1e-10, so the midpoint is returned.
					if (Math.Abs(2.0 * (C[1] - C[0]) / (C[1] + C[0] + Tiny)) < TOL + Tiny) 
					{
						Error = C[1] - C[0];
						return (C[0] + C[1]) / 2.0;
					} 
					else 
					{
						// Obtain a vertex of a new graph.
						Z = (C[1] - C[0]) / (NumVertices - 1);
						// With C = {0, 4} and five vertices, Z is 1 and X is 0, 1, 2, 3, 4. Both
						// ends reuse Fc, so only NumVertices - 2 new calls are made.
						X[0] = C[0];
						R[0] = Fc[0];
						X[NumVertices - 1] = C[1];
						R[NumVertices - 1] = Fc[1];

						// An end already within relative TOL of y is returned at once, and Error
						// is set to X·(TOL + Tiny) rather than to a bracket width.
						if (Math.Abs(2.0 * (y - R[0]) / (y + R[0] + Tiny)) < TOL + Tiny) 
						{
							Error = X[0] * (TOL + Tiny);
							return X[0];
						}
						if (Math.Abs(2.0 * (y - R[NumVertices - 1]) / (y + R[NumVertices - 1] + Tiny)) < TOL + Tiny) 
						{
							Error = X[NumVertices - 1] * (TOL + Tiny);
							return X[NumVertices - 1];
						}


						for (j = 1; j < NumVertices - 1; j++) 
						{
							X[j] = C[0] + j * Z;
							R[j] = FUNCTION.Invoke(X[j]);
							if (Math.Abs(2.0 * (y - R[j]) / (y + R[j] + Tiny)) < TOL + Tiny) 
							{
								Error = X[j] * (TOL + Tiny);
								return X[j];
							}
						}

						// Compute the graph of a new point.
						M = Interpol.InterpolationNeville(R, X, y, NumVertices);

						// The refinement runs only when the whole band of M plus or minus the
						// interpolation error fits inside the current bracket.
						A = M - Interpol.ErrorInterpolationNeville;
						B = M + Interpol.ErrorInterpolationNeville;

						if (C[0] <= A && B <= C[1]) 
						{
							// If the interpolation error is small enough, return the estimate.
							if (Math.Abs(Interpol.ErrorInterpolationNeville / (M + Tiny)) < TOL + Tiny) 
							{
								Error = Math.Abs(Interpol.ErrorInterpolationNeville);
								return M;
							}

							FA = FUNCTION.Invoke(A);
							FB = FUNCTION.Invoke(B);
							FM = FUNCTION.Invoke(M);

							if ((FA <= y && y <= FB) || (FB <= y && y <= FA)) 
							{
								// Find new bracketing point and re-iterate.
								if (FA < FB) 
								{
									if (y >= FM) 
									{
										C[0] = M;
										C[1] = B;
										Fc[0] = FM;
										Fc[1] = FB;
									} 
									else 
									{
										C[0] = A;
										C[1] = M;
										Fc[0] = FA;
										Fc[1] = FM;
									}
								} 
								else 
								{
									if (y >= FM) 
									{
										C[0] = A;
										C[1] = M;
										Fc[0] = FA;
										Fc[1] = FM;
									} 
									else 
									{
										C[0] = M;
										C[1] = B;
										Fc[0] = FM;
										Fc[1] = FB;
									}
								}
							} 
							else 
							{
								// Use 3 additional interpolation points.
								// Find the new bracketing points and iterate.
								X[NumVertices] = A;
								R[NumVertices] = FA;
								X[NumVertices + 1] = B;
								R[NumVertices + 1] = FB;
								X[NumVertices + 2] = M;
								R[NumVertices + 2] = FM;

								ind = GetBoundingIndexes(X, R, y, NumVertices + 3);

								C[0] = X[ind[0]];
								C[1] = X[ind[1]];

								Fc[0] = R[ind[0]];
								Fc[1] = R[ind[1]];

							} // if ((fa <= y and y <= fb) or (fb <= y and y <= fa)) 
						} 
						else 
						{
							// Only the first NumVertices slots are searched, since the three after
							// them may still hold A, B and M from an earlier iteration.
							ind = GetBoundingIndexes(X, R, y, NumVertices); 

							C[0] = X[ind[0]];
							C[1] = X[ind[1]];
							Fc[0] = R[ind[0]];
							Fc[1] = R[ind[1]];
						} // if (c[0] <= a and b <= c[1])
					} // if (System.Math.Abs(2 * (c[1] - c[0]) / (c[1] + c[0] + Tiny)) < TOL + Tiny)
				} 
				else 
				{
					// y is outside the bracketing region
					// Expand the region and re-iterate.
					if (Fc[1] > Fc[0]) 
					{
						if (y > Fc[1]) 
						{
							// Expand upward.
							C[0] = C[1];
							Fc[0] = Fc[1];
							// Expansion scales an end rather than shifting it: with
							// ExpansionFactor 5, an upper end of 2 becomes 10 and a lower end of 2
							// becomes 0.4. The kept end reuses its value, so each step costs one
							// call.
							C[1] = C[1] * ExpansionFactor;
							Fc[1] = FUNCTION.Invoke(C[1]);
						} 
						else 
						{
							// Expand downward.
							C[1] = C[0];
							Fc[1] = Fc[0];
							C[0] = C[0] / ExpansionFactor;
							Fc[0] = FUNCTION.Invoke(C[0]);
						}
					} 
					else 
					{
						if (y > Fc[0]) 
						{
							// Expand downward.
							C[1] = C[0];
							Fc[1] = Fc[0];
							C[0] = C[0] / ExpansionFactor;
							Fc[0] = FUNCTION.Invoke(C[0]);
						} 
						else 
						{
							// Expand upward.
							C[0] = C[1];
							Fc[0] = Fc[1];
							C[1] = C[1] * ExpansionFactor;
							Fc[1] = FUNCTION.Invoke(C[1]);
						} // if (y > Fc[0]) 
					} // if (Fc[1] > Fc[0]) 
				} // if ((y >= Fc[0] and y <= Fc[1]) or (y >= Fc[1] and y <= Fc[0]))
			}
			
			throw new ApplicationException(
				"Number of iterations exceeded in BracketingWithNevilleRootFinding.");
		}

		/// <summary>
		/// Returns the indexes of the highest and the lowest bounds in regard to y.
		/// </summary> 
		/// <param name="X">Reference to an array X of doubles.</param> 
		/// <param name="Y">Reference to an array Y of doubles.</param> 
		/// <param name="y">A double.</param> 
		/// <param name="n">Number of elements to go through.</param> 
		/// <returns> An array of int.</returns>
		public int[] GetBoundingIndexes(double[] X, double[] Y, double y, int n) 
		{
			// Local objects:
			System.Collections.ArrayList Org = new System.Collections.ArrayList(X);
			// D keeps the original order, so IndexOf maps each sorted x back to its position in X
			// and Y. With repeated x values, it finds the first.
			System.Collections.ArrayList D = new System.Collections.ArrayList(X);
			int[] v;

			Org = Org.GetRange(0, n);
			D = D.GetRange(0, n);

			Org.Sort();

			for (int k = 0; k < Org.Count - 1; k++) 
			{
				// The first adjacent pair in x order whose values enclose y, rising or falling,
				// wins. Equality counts, and the lower x is returned first.
				if (Y[D.IndexOf(Org[k])] <= y && y <= Y[D.IndexOf(Org[k + 1])]) 
				{
					v = new int[2];
					v[0] = D.IndexOf(Org[k]);
					v[1] = D.IndexOf(Org[k + 1]);
					return v;
				} 
				else if (Y[D.IndexOf(Org[k])] >= y && y >= Y[D.IndexOf(Org[k + 1])]) 
				{
					v = new int[2];
					v[0] = D.IndexOf(Org[k]);
					v[1] = D.IndexOf(Org[k + 1]);
					return v;
				}
			}
			
			// This is reached when no adjacent pair among the first n points encloses y.
			throw new ApplicationException("Problem in GetBoundingIndexes.");
		}
	}
}
