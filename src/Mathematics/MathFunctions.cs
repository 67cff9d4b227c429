using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Mathematics
{
    /// <summary>
    /// Contains
    /// 1) Some math tools not included in System.Math or System.Random, such as MathFunctions.HistogramNDim and MathFunctions.Grid.
    /// 2) Random number generator routine MathFunctions.Random(), based on method Random.NextDouble;
    /// 3) Angular separation routines MathFunctions.AngularSeparationXyz, MathFunctions.AngularSeparationThetaPhi and MathFunctions.AngularSeparationRaDec; 
    /// 4) Some other small routines computing the hyperbolic Arc Sine (MathFunctions.ASinh()) and Arc Cos (MathFunctions.ACosh()); 
    /// 5) Rotation MathFunctions.EulerRotation transformation;
    /// 6) A customized 'Round' function up to 16 digits (MathFunctions.Round);
    /// </summary>
    public class MathFunctions
    {
        /// <summary>
        /// <para>Computes the angular separation, in radians, between two sky coordinates given as (RA,Dec) in degrees.</para>
        /// <para>Each (RA,Dec) pair is converted into polar coordinates Theta=(90-Dec)*PI/180 and Phi=RA*PI/180 (radians),
        /// and the separation is then computed by MathFunctions.AngularSeparationThetaPhi.</para>
        /// </summary>
        public double AngularSeparationRaDec(double RA1, double DEC1, double RA2, double DEC2)
        {
            // Dec is measured from the equator, and Theta from the pole. Dec=90 gives Theta=0.
            // Example: (RA 0, Dec 0) and (RA 90, Dec 0) are PI/2 apart.
            return AngularSeparationThetaPhi((90.0 - DEC1) * Math.PI / 180.0, (RA1)*Math.PI / 180.0, (90.0 - DEC2) * Math.PI / 180.0, (RA2) * Math.PI / 180.0);
        }

        /// <summary>
        /// Based on the following definition d(x,y)=acos{    x'y/ [ Sqrt[x'x]Sqrt[y'y]]}, where x and y are two arrays in (x1,y1,z1) coordinates, and x' denotes transpose.
        /// </summary>
        public double AngularSeparationXyz(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double num = x1 * x2 + y1 * y2 + z1 * z2;
            double dem1 = x1 * x1 + y1 * y1 + z1 * z1;
            double dem2 = x2 * x2 + y2 * y2 + z2 * z2;
            // The dot product is divided by both lengths, so the inputs need not be unit vectors.
            // A zero-length vector makes this 0/0 = NaN, which the clamps below do not change.
            num /= Math.Sqrt(dem1 * dem2);
            // Rounding can push the cosine just past 1 or -1, where Math.Acos returns NaN. The
            // clamps keep identical or opposite points at 0 or PI.
            if (num > 1) num = 1;
            if (num < -1) num = -1;
            return Math.Acos(num);
        }

        /// <summary>
        /// Converts polar coordinates to rectangular
        /// </summary>
        public void ThetaPhi2Xyz(double Theta, double Phi, out double x, out double y, out double z)
        {
            // Theta is measured from the +z axis, so Theta=0 maps to (0,0,1) for any Phi.
            double stheta = Math.Sin(Theta);
            x = stheta * Math.Cos(Phi);
            y = stheta * Math.Sin(Phi);
            z = Math.Cos(Theta);
        }

        /// <summary>
        /// Computes angular separation based on Theta and Phi -in Radians- in a polar coordinate system. 
        /// 
        /// Both points are converted to cartesian coordinates on the unit sphere and the separation
        /// is computed by MathFunctions.AngularSeparationXyz.
        /// </summary>
        public double AngularSeparationThetaPhi(double Theta1, double Phi1, double Theta2, double Phi2)
        {
            double x1, y1, z1;
            this.ThetaPhi2Xyz(Theta1, Phi1, out x1, out y1, out z1);
            double x2, y2, z2;
            this.ThetaPhi2Xyz(Theta2, Phi2, out x2, out y2, out z2);
            return this.AngularSeparationXyz(x1, y1, z1, x2, y2, z2);
        }

        /// <summary>
        /// Implements C# bit right shift "&gt;&gt;".
        /// </summary>
        public long BitShiftRight(long LongInteger, int shift)
        {
            // For long, >> is an arithmetic shift (the sign bit is copied), and C# uses only the
            // low 6 bits of shift, so a shift of 64 acts as 0.
            return LongInteger >> shift;
        }
        /// <summary>
        /// Implements C# bit left shift "&lt;&lt;".
        /// </summary>
        /// <param name="LongInteger"></param>
        /// <param name="shift"></param>
        /// <returns></returns>
        public long BitShiftLeft(long LongInteger, int shift)
        {
            // C# uses only the low 6 bits of shift. Bits shifted past bit 63 are lost without an
            // exception.
            return LongInteger << shift;
        }
        /// <summary>
        /// Returns the first value of Random.NextDouble for a generator created with the given seed.
        /// </summary>
        /// <param name="seed"></param>
        /// <returns></returns>
        public double Random(int seed)
        {
            // A fresh generator on every call means the same seed always returns the same value.
            // Successive calls do not continue one sequence.
            Random gen = new Random(seed);
            return gen.NextDouble();
        }
        /// <summary>
        /// Hyperbolic Arc Sine.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double ASinh(double x)
        {
            // The argument of Log stays positive for every real x, so no domain check is needed.
            return Math.Log(x + Math.Sqrt(x * x + 1));
        }
        /// <summary>
        /// Hyperbolic Arc Cosine, defined for x&gt;=1.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public double ACosh(double x)
        {
            // Below 1 the square root argument is negative. x=1 returns 0.
            if (x < 1) throw new Exception("Invalid parameter in ACosh. x>=1 must apply");
            return Math.Log(x + Math.Sqrt(x * x - 1));
        }
        /// <summary>
        /// Computes the vector Y=[y1,y2,y3] which is the result of applying the Euler rotation with angles phi, theta and psi
        /// to the vector X={x1,x2,x3} of cartesian coordinates.
        /// </summary>
        /// <param name="X"></param>
        /// <param name="phi"></param>
        /// <param name="theta"></param>
        /// <param name="psi"></param>
        /// <returns></returns>
        public double[] EulerRotation(double[] X, double phi, double theta, double psi)
        {
            // Only X[0..2] are read, so X needs at least three elements. With all three angles 0,
            // R is the identity and Y equals X.
            double[] Y = new double[3];
            double[,] R = new double[3, 3];
            R[0, 0] = Math.Cos(psi) * Math.Cos(phi) - Math.Cos(theta) * Math.Sin(phi) * Math.Sin(psi);
            R[0, 1] = Math.Cos(psi) * Math.Sin(phi) + Math.Cos(theta) * Math.Cos(phi) * Math.Sin(psi);
            R[0, 2] = Math.Sin(psi) * Math.Sin(theta);

            R[1, 0] = -Math.Sin(psi) * Math.Cos(phi) - Math.Cos(theta) * Math.Sin(phi) * Math.Cos(psi);
            R[1, 1] = -Math.Sin(psi) * Math.Sin(phi) + Math.Cos(theta) * Math.Cos(phi) * Math.Cos(psi);
            R[1, 2] = Math.Cos(psi) * Math.Sin(theta);

            R[2, 0] = Math.Sin(theta) * Math.Sin(phi);
            R[2, 1] = -Math.Sin(theta) * Math.Cos(phi);
            R[2, 2] = Math.Cos(theta);

            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Y starts at zero from the allocation, so this accumulates Y = R*X.
                    Y[i] = Y[i] + R[i, j] * X[j];
                }
            }
            return Y;
        }
        /// <summary>
        /// Number of digits used by the internal calls to Round when computing cell positions and limits.
        /// </summary>
        private int digits = 14;
        /// <summary>
        /// Rounds x to the given number of significant digits, where 0 &lt; digits &lt; 17. Returns 0 if x is 0 or digits &lt;= 0.
        /// </summary>
        public double Round(double x, int digits)
        {
            // digits <= 0 returns 0 instead of throwing.
            if (x == 0 || digits <= 0) return 0;
            else
            {
                // Math.Round(double,int) accepts 0 to 15 decimals, so digits-1 must stay at or
                // below 15.
                if (digits >= 17) throw new Exception("the value of 'digits' has to be smaller or equal than 16");
                double power10 = 0;
                if (Math.Abs(x) > 1)
                {
                    // The (int) cast truncates Log10. Example: x=12345.678, digits=3 gives
                    // power10=1e4, 1.2345678 rounds to 1.23, and the result is 12300.
                    power10 = Math.Pow(10, (int)Math.Log10(Math.Abs(x)));
                    return power10 * Math.Round(x / power10, digits - 1);
                }
                else
                {
                    // Here Log10 <= 0 and the cast truncates toward zero. Example: x=0.012345,
                    // digits=3 gives power10=100, 1.2345 rounds to 1.23, and the result is 0.0123.
                    // x=1 also takes this branch and returns 1.
                    power10 = Math.Pow(10, 1 - (int)Math.Log10(Math.Abs(x)));
                    return Math.Round(x * power10, digits - 1) / power10;
                }
            }
        }
        /// <summary>
        /// <para>Computes grid points on the real line as a result of splitting the interval [X1,X2] into NumCell intervals of equal width (IsLinear=true) 
        /// in linear scale, or of equal width in logarithmic scale [Log10(X1),Log10(X2)] (IsLinear=false). 
        /// Depending on the value of the boolean variable
        /// IsMidPoints, the function cell values are chosen to be mid points of the interval to which they belong (IsMidPoints=true), or the cell limits 
        /// including X2 (IsMidPoints=false).</para>
        /// <para>Each grid point is returned as a single-element array.</para>
        /// <para><see cref="MathFunctions.Histogram"/>.</para>
        /// </summary>
        /// <param name="X1"></param>
        /// <param name="X2"></param>
        /// <param name="NumCell"></param>
        /// <param name="IsLinear"></param>
        /// <param name="IsMidPoints"></param>
        /// <returns></returns>
        public IEnumerable Grid(double X1, double X2, int NumCell, bool IsLinear, bool IsMidPoints)
        {
            if (X1 >= X2 || NumCell <= 0) throw new Exception("Invalid paramter(s) in MathFunctions.Grid. X1 should be less than X2, while NumCell should be greater than zero.");
            if ((X1 <= 0) && !IsLinear) throw new Exception("Invalid paramter(s) in MathFunctions.Grid. If IsLinear=false (i.e, log10 logaritmic scale), then X1 should be greater than zero.");
            // One array is reused for every yielded value. A caller must copy Cell[0] before
            // advancing, or the value is overwritten by the next point.
            double[] Cell = new double[1];
            if (IsLinear)
            {
                // Example: X1=0, X2=10, NumCell=4 gives width 2.5. Midpoints are 1.25, 3.75, 6.25,
                // 8.75. Limits are 0, 2.5, 5, 7.5, 10, which is NumCell+1 values.
                double fraction = (X2 - X1) / NumCell;
                if (IsMidPoints)
                {
                    for (int i = 0; i < NumCell; i++)
                    {
                        // Rounding to digits significant digits trims the floating noise left by
                        // i*fraction.
                        Cell[0] = Round(X1 + (i + 0.5) * fraction, digits);
                        yield return Cell;
                    }
                }
                else
                {
                    for (int i = 0; i < NumCell; i++)
                    {
                        Cell[0] = Round(X1 + i * fraction, digits);
                        yield return Cell;
                    }
                    // X2 is assigned directly, so the last limit equals X2 exactly rather than
                    // X1+NumCell*fraction.
                    Cell[0] = X2;
                    yield return Cell;
                }
            }
            else
            {
                if (IsMidPoints)
                {
                    // fraction is the ratio between consecutive limits. Example: X1=1, X2=100,
                    // NumCell=2 gives fraction 10, so the midpoints are sqrt(10) and 10*sqrt(10),
                    // the geometric centres of the cells.
                    double fraction = Math.Pow(10, (Math.Log10(X2) - Math.Log10(X1)) / NumCell);
                    double X_mid = X1 * Math.Sqrt(fraction);
                    Cell[0] = X_mid;
                    yield return Cell;
                    for (int i = 0; i < NumCell - 1; i++)
                    {
                        // X_mid keeps full precision, and only the yielded copy is rounded, so
                        // rounding does not accumulate across steps.
                        X_mid *= fraction;
                        Cell[0] = Round(X_mid, digits);
                        yield return Cell;
                    }
                }
                else
                {
                    double X_lower = X1;
                    // The cast makes 1/NumCell a real exponent. Integer division would give 0, and
                    // then fraction would be 1.
                    double fraction = Math.Pow(X2 / X1, 1 / (double)NumCell);
                    Cell[0] = X1;
                    yield return Cell;
                    for (int i = 1; i < NumCell; i++)
                    {
                        X_lower *= fraction;
                        Cell[0] = Round(X_lower, digits);
                        yield return Cell;
                    }
                    // The final limit is X2 itself, not the product of NumCell ratios.
                    Cell[0] = X2;
                    yield return Cell;
                }
            }
        }

        /// <summary>
        /// Returns X_mid for the cell to which X belongs.
        /// </summary>
        /// <param name="X">single value</param>
        /// <param name="X1">first limit</param>
        /// <param name="X2">last limit</param>
        /// <param name="NumCell">number of cells</param>
        /// <param name="HasOpenUpperBound">cell upper bound = not X_mid_i + width/2, or = X_mid_i + width/2</param>
        /// <param name="IsLinearScale">linear or logorithmic (log10) scaling applies</param>
        /// <returns></returns>
        public double Bin(double X, double X1, double X2, int NumCell, bool HasOpenUpperBound, bool IsLinearScale)
        {
            if (X1 >= X2 || NumCell <= 0) throw new Exception("Invalid paramter(s) in MathFunctions.GetBin. X1 should be less than X2 and NumCell greater than zero");
            // X2 is not tested because X1 > 0 and X1 < X2 already make X2 positive.
            if (!IsLinearScale && (X <= 0 || X1 <= 0)) throw new Exception("Invalid paramter(s) in MathFunctions.GetBin. When logarithmic (base 10) scale is chosen, all X,X1 and X2 should be greater than 0");
            if (IsLinearScale)
            {
                double dx = (X2 - X1) / NumCell;
                int bin = 0;
                if (HasOpenUpperBound)
                {
                    // Round before Floor so a value on a cell limit lands in the upper cell.
                    // Example: X1=0, X2=1, NumCell=10, X=0.3 gives 0.3/0.1 = 2.9999999999999996,
                    // which rounds to 3, so bin 3 has midpoint 0.35.
                    bin = (int)Math.Floor(Round((X - X1) / dx, digits));
                }
                else
                {
                    // Ceiling-1 puts a value on a limit in the lower cell. With the same example,
                    // X=0.3 goes to bin 2, midpoint 0.25.
                    bin = (int)Math.Ceiling(Round((X - X1) / dx, digits)) - 1;
                }
                // X is not range checked. A value outside [X1,X2] returns the midpoint of a cell
                // extended beyond the grid, and X=X1 here gives X1-dx/2.
                return Round(X1 + dx * (bin + 0.5), digits);
            }
            else
            {
                // Cells have equal width in log10, so the returned midpoint is the geometric mean
                // of the cell limits.
                double logX = Math.Log10(X);
                double logX1 = Math.Log10(X1);
                double logX2 = Math.Log10(X2);
                double dx = (logX2 - logX1) / NumCell;
                int bin = 0;
                if (HasOpenUpperBound)
                {
                    bin = (int)Math.Floor(Round((logX - logX1) / dx, digits));
                }
                else
                {
                    bin = (int)Math.Ceiling(Round((logX - logX1) / dx, digits)) - 1;
                }
                return Round(Math.Pow(10, logX1 + dx * (bin + 0.5)), digits);
            }
        }

        /// <summary>
        /// <para>Produces an (X,h(X)) histogram from the data in ArrayList "X" over NumCell cells of equal width in [X1,X2], 
        /// summing the corresponding value of the ArrayList "Weights" for each element placed in a cell.</para>
        /// <para>Returned value is a (NumCell,3) table such that for each cell:
        /// column 0 is the cell mid point, column 1 the sum of weights of the elements in the cell divided by the total area (sum of weights times cell width),
        /// and column 2 the number of elements in the cell.</para>
        /// <para>If HasOpenUpperBound, an element X[i] belongs to the cell when X_lower &lt;= X[i] &lt; X_upper; otherwise when X_lower &lt; X[i] &lt;= X_upper.</para>
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Weights"></param>
        /// <param name="X1"></param>
        /// <param name="X2"></param>
        /// <param name="NumCell"></param>
        /// <param name="HasOpenUpperBound"></param>
        /// <returns></returns>
        public double[,] Histogram(ref ArrayList X, ref ArrayList Weights, double X1, double X2, int NumCell, bool HasOpenUpperBound)
        {
            if (X1 >= X2 || NumCell <= 0) throw new Exception("Invalid paramter(s) in MathFunctions.Histogram. X1 should be less than X2 and NumCell greater than zero");
            // Column 0 holds the midpoint, column 1 the weight that becomes a density, and column
            // 2 the count.
            double[,] CellArray = new double[NumCell, 3];
            int cell = 0;
            double dx = (X2 - X1) / NumCell;
            // The rounded width is used for both the cell index and the midpoints, so the two stay
            // consistent.
            dx = Round(dx, digits);
            double TotalArea = 0;
            double XValue = 0;
            if (HasOpenUpperBound)
            {
                for (int i = 0; i < X.Count; i++)
                {
                    // Elements must be boxed doubles. Unboxing a boxed int as double throws
                    // InvalidCastException. Weights must hold at least X.Count entries.
                    XValue = (double)X[i];
                    // Values outside the half-open range are skipped and excluded from the
                    // normalisation as well.
                    if (XValue >= X1 && XValue < X2)
                    {
                        cell = (int)Math.Floor(Round((XValue - X1) / dx, digits));
                        CellArray[cell, 1] += (double)Weights[i]; CellArray[cell, 2]++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < X.Count; i++)
                {
                    XValue = (double)X[i];
                    // With the closed upper bound, X1 itself is excluded and X2 is counted in the
                    // last cell.
                    if (XValue > X1 && XValue <= X2)
                    {
                        cell = (int)Math.Ceiling(Round((XValue - X1) / dx, digits)) - 1;
                        CellArray[cell, 1] += (double)Weights[i]; CellArray[cell, 2]++;
                    }
                }
            }
            for (int j = 0; j < NumCell; j++)
            {
                CellArray[j, 0] = X1 + dx * (j + 0.5);
                // TotalArea is the in-range weight times the width. Example: total weight 4 and dx
                // 0.5 give 2, so a cell holding weight 2 gets density 1, and the densities times
                // dx sum to 1.
                TotalArea = TotalArea + CellArray[j, 1] * dx;
            }
            // If no element falls in range, TotalArea is 0 and every density becomes NaN.
            for (int i = 0; i < NumCell; i++) CellArray[i, 1] = CellArray[i, 1] / TotalArea;
            return CellArray;
        }
        /// <summary>
        /// <para>SAME AS MathFunctions.HistogramNDim, but takes its inputs from a query. The query should return Dimension columns, or Dimension+1 columns
        ///       where the last one holds the weights. It is a wrapper for
        ///       MathFunctions.HistogramNDim(int,ArrayList,ArrayList,string,string,string,bool).</para>
        /// </summary>
        /// <param name="SQLConnection"></param>
        /// <param name="QueryToTable"></param>
        /// <param name="Dimension"></param>
        /// <param name="String_X1"></param>
        /// <param name="String_X2"></param>
        /// <param name="String_NumCell"></param>
        /// <param name="HasOpenUpperBound"></param>
        /// <returns></returns>
        public double[,] HistogramNDimFromQuery(string SQLConnection,string QueryToTable,int Dimension,string String_X1, string String_X2, string String_NumCell, bool HasOpenUpperBound)
        {
            // One ArrayList per dimension, each filled in row order so index i is the same row in
            // every list and in Weights.
            ArrayList Data = new ArrayList(Dimension);
            for (int i = 0; i < Dimension; i++)
            {
                Data.Add(new ArrayList());
            }
            ArrayList Weights = new ArrayList();

            using (SqlConnection connection = new SqlConnection(SQLConnection))
            {
                using (SqlCommand command = new SqlCommand(QueryToTable, connection))
                {
                    try
                    {
                        connection.Open();
                        SqlDataReader readerData = command.ExecuteReader();
                        // This first Read positions the reader so FieldCount can be checked. Its
                        // row is consumed here, which is why the first row is copied before the
                        // while loop.
                        readerData.Read();

                        // Only Dimension columns (unit weights) or Dimension+1 columns (last
                        // column is the weight) are accepted.
                        if ((readerData.FieldCount > Dimension + 1) || readerData.FieldCount == 0 || readerData.FieldCount < Dimension) throw new Exception("Incorrect number of columns in SQLMathCLR.SQLMathFunctions.HistogramNDimFromQuery. Number of Columns returned by QueryToTable should be Dimension or (Dimesion+1).");
                        if (readerData.FieldCount == Dimension) // [real,real,...,real] case                        
                        {
                            // The HasRows guard leaves all lists empty for an empty result. The
                            // histogram then has no weight, and its densities come out NaN.
                            for (int i = 0; i < Dimension && readerData.HasRows; ++i)
                            {
                                ((ArrayList)Data[i]).Add(double.Parse(readerData[i].ToString()));
                            }
                            if (readerData.HasRows) Weights.Add(1.0);
                            while (readerData.Read())
                            {
                                for (int i = 0; i < Dimension; ++i)
                                {
                                    ((ArrayList)Data[i]).Add(double.Parse(readerData[i].ToString()));
                                }
                                Weights.Add(1.0);
                            }
                        }
                        else // [real,real,...,real,weight] case
                        {
                            // Values go through ToString and double.Parse, so they are parsed with
                            // the current culture.
                            for (int j = 0; j < Dimension && readerData.HasRows; j++)
                            {
                                ((ArrayList)Data[j]).Add(double.Parse(readerData[j].ToString()));
                            }
                            if (readerData.HasRows) Weights.Add(double.Parse(readerData[Dimension].ToString()));
                            while (readerData.Read())
                            {
                                for (int j = 0; j < Dimension; j++)
                                {
                                    ((ArrayList)Data[j]).Add(double.Parse(readerData[j].ToString()));
                                }
                                Weights.Add(double.Parse(readerData[Dimension].ToString()));
                            }
                        }
                        // The reader is closed before HistogramNDim runs. The connection is closed
                        // in finally whether or not parsing threw.
                        readerData.Close();

                        return HistogramNDim(Dimension, Data, Weights, String_X1, String_X2, String_NumCell, HasOpenUpperBound);
                    }
                    catch
                    {
                        // A bare throw rethrows with the original stack trace, and finally still
                        // runs.
                        throw;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }
        /// <summary>
        ///  Wrapper for MathFunctions.HistogramNDim(int,ArrayList,ArrayList,string,string,string,bool,int) with no limit on the number of cells.
        /// </summary>
        /// <param name="Dimension"></param>
        /// <param name="Data"></param>
        /// <param name="Weights"></param>
        /// <param name="String_X1"></param>
        /// <param name="String_X2"></param>
        /// <param name="String_NumCell"></param>
        /// <param name="HasOpenUpperBound"></param>
        /// <returns>See signature MathFunctions.HistogramNDim(int,ArrayList,ArrayList,string,string,string,bool,int).</returns>
        public double[,] HistogramNDim(int Dimension, ArrayList Data, ArrayList Weights, String String_X1, String String_X2, String String_NumCell, bool HasOpenUpperBound)
        {
            // int.MaxValue makes the MaxNumCells limit never apply.
            return HistogramNDim(Dimension, Data, Weights, String_X1, String_X2, String_NumCell, HasOpenUpperBound, int.MaxValue);
        }

        /// <summary>
        /// This is an arbitrary dimension version of MathFunctions.Histogram.
        /// 
        /// <para>Data holds one ArrayList of values per dimension; Weights holds the weight of each point. String_X1, String_X2 and String_NumCell
        /// hold, separated by commas, spaces or tabs, the lower limit, upper limit and number of cells of each dimension.</para>
        /// </summary>
        /// <param name="Dimension"></param>
        /// <param name="Data"></param>
        /// <param name="Weights"></param>
        /// <param name="String_X1"></param>
        /// <param name="String_X2"></param>
        /// <param name="String_NumCell"></param>
        /// <param name="HasOpenUpperBound"></param>
        /// <param name="MaxNumCells"></param>
        /// <returns>Returned double[,] has dimensions [Total_Num_Cells,Dimension+2]: the first Dimension columns hold the cell mid points [X_mid1,X_mid2,...,X_midd],
        /// the next column the sum of weights in the cell divided by the cell volume times the total weight (density),
        /// and the last column the number of points in the cell.
        /// </returns>
        public double[,] HistogramNDim(int Dimension, ArrayList Data, ArrayList Weights, String String_X1, String String_X2, String String_NumCell, bool HasOpenUpperBound, int MaxNumCells)
        {
            if (Dimension < 1) throw new Exception("Invalid paramter(s) in MathFunctions.HistogramNDim. The value of Dimension should be greater or equal than 1.");
            // N comes from Weights, so every list in Data must hold at least N values.
            int N = Weights.Count;
            // Process given parameters by transforming them into arrays:
            ArrayList X1_ArrayList = new ArrayList();
            ArrayList X2_ArrayList = new ArrayList();
            ArrayList NumCell_ArrayList = new ArrayList();
            char[] separatingStrings = { ',', ' ', '\t' };
            // count=Dimension returns at most Dimension words, and any further values stay
            // attached to the last word.
            String[] Words = String_X1.Split(separatingStrings, Dimension, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Words.GetLength(0); i++)
            {
                if (Words[i] != "" && Words[i] != "," && Words[i] != " ")
                {
                    X1_ArrayList.Add(double.Parse(Words[i]));
                }
            }
            Words = String_X2.Split(separatingStrings, Dimension, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Words.GetLength(0); i++)
            {
                if (Words[i] != "" && Words[i] != "," && Words[i] != " ")
                {
                    X2_ArrayList.Add(double.Parse(Words[i]));
                }
            }
            Words = String_NumCell.Split(separatingStrings, Dimension, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Words.GetLength(0); i++)
            {
                if (Words[i] != "" && Words[i] != "," && Words[i] != " ")
                {
                    NumCell_ArrayList.Add(int.Parse(Words[i]));
                }
            }
            double[] X1 = new double[Dimension];
            // A list shorter than Dimension leaves trailing zeros in the array. The count check
            // below rejects that case.
            X1_ArrayList.CopyTo(X1);
            double[] X2 = new double[Dimension];
            X2_ArrayList.CopyTo(X2);
            int[] NumCell = new int[Dimension];
            NumCell_ArrayList.CopyTo(NumCell);

            if ((X1_ArrayList.Count != Dimension) || (X2_ArrayList.Count != Dimension) || (NumCell_ArrayList.Count != Dimension))
                throw new Exception("Invalid paramter(s) in MathFunctions.HistogramNDim. Number of elements in String_X1,String_X2 and NumCell should be equal to Dimension.");

            //Compute dims including NumCells and Intervals In Each Dimension:

            int Total_NumCells = 1;
            for (int i = 0; i < Dimension; i++)
            {
                if (X1[i] >= X2[i] || NumCell[i] <= 0) throw new Exception("Invalid paramter(s) in MathFunctions.HistogramNDim. Each elements of String_X1 should be less than its counterpart in String_X2; and each element in NumCell should be greater than zero.");
                // Total_NumCells equals NumCellInAllDims computed below. It is checked against
                // MaxNumCells before the table is allocated.
                Total_NumCells *= NumCell[i];
            }
            if (Total_NumCells > MaxNumCells) throw new Exception("The total number of cells in the N-dimensional grid should be equal or less than " + MaxNumCells.ToString().Trim());

            int[] Total_Num_Cells_In_Each_Dimension = new int[Dimension];
            double[] X1_X2_Diff = new double[Dimension];
            double[] dx_dim_i = new double[Dimension];
            int[] CellPos = new int[Dimension];
            //Compute dims for tables:

            int NumCellInAllDims = 1;
            for (int i = 0; i < Dimension; i++)
            {
                dx_dim_i[i] = (X2[i] - X1[i]) / NumCell[i];
                // X1_X2_Diff is dx*NumCell, so X1_X2_Diff/NumCell later gives back exactly the
                // per-dimension width dx.
                X1_X2_Diff[i] = dx_dim_i[i] * NumCell[i];
                NumCellInAllDims = NumCellInAllDims * NumCell[i];
            }

            // These are row-major strides, with dimension 0 varying slowest. Example:
            // NumCell={3,4} gives 12 cells and strides {4,1}, so cell = pos0*4 + pos1.
            Total_Num_Cells_In_Each_Dimension[0] = NumCellInAllDims / NumCell[0];
            for (int i = 1; i < Dimension; i++)
            {
                Total_Num_Cells_In_Each_Dimension[i] = Total_Num_Cells_In_Each_Dimension[i - 1] / NumCell[i];
            }
            //Allocate memory for table output and for its computation inside a loop:

            double[,] TableToReturn = new double[NumCellInAllDims, Dimension + 2];
            double[] Xtable = new double[Dimension];
            int CellToPut = 0;
            int EdgeCell = 0;
            
            //Compute meshings (x-coordinate points) in each dimension in the table output:
            for (int j = 0; j < NumCellInAllDims; j++)
            {
                // This decodes the flat index j into per-dimension positions. Example: strides
                // {4,1} and j=6 give pos0=1, m1=4, and pos1=(6-4)/1=2.
                CellPos[0] = j / Total_Num_Cells_In_Each_Dimension[0];
                for (int p = 1; p < Dimension; p++)
                {
                    int m1 = 0;
                    for (int k = 0; k < p; k++)
                    {
                        m1 = m1 + CellPos[k] * Total_Num_Cells_In_Each_Dimension[k];
                    }
                    // m1 is the part of j already explained by the earlier dimensions. When j
                    // equals m1, the remaining positions are 0.
                    if (m1 == 0 || j <= m1)
                    {
                        CellPos[p] = 0;
                    }
                    if (j > m1)
                    {
                        CellPos[p] = (j - m1) / Total_Num_Cells_In_Each_Dimension[p];
                    }
                }
                for (int i = 0; i < Dimension; i++)
                {
                    if (CellPos[i] < NumCell[i])
                    {
                        // Midpoints here are not rounded, unlike the cell index computed for the
                        // data.
                        TableToReturn[j, i] = X1[i] + (CellPos[i] + 0.5) * dx_dim_i[i];
                    }
                }
            }

            //Compute probabilities and tranform weights into 
            //densities in each cell (meshing of each xyz coordinate in cubes):
            double AreaLocal = 0;
            if (HasOpenUpperBound==true)
            {
                for (int i = 0; i < N; i++)
                {
                    EdgeCell = 0;
                    for (int Dims = 0; Dims < Dimension; ++Dims)
                    {
                        Xtable[Dims] = (double)((ArrayList)Data[Dims])[i];
                        // The first out-of-range coordinate marks the point as excluded. Setting
                        // Dims to Dimension ends the loop early.
                        if (Xtable[Dims] < X1[Dims] || Xtable[Dims] >= X2[Dims])
                        {
                            EdgeCell = 1; Dims = Dimension;
                        }
                    }
                    if (EdgeCell == 0)
                    {
                        CellToPut = 0;
                        for (int Dims = 0; Dims < Dimension; Dims++)
                        {
                            // This uses the same Round-then-Floor rule as Bin, so a value on a
                            // limit goes to the upper cell.
                            CellPos[Dims] = (int)Math.Floor(Round((Xtable[Dims] - X1[Dims]) / dx_dim_i[Dims], digits));
                            CellToPut += CellPos[Dims] * Total_Num_Cells_In_Each_Dimension[Dims];
                        }
                        TableToReturn[CellToPut, Dimension] = TableToReturn[CellToPut, Dimension] + (double)Weights[i];
                        TableToReturn[CellToPut, Dimension + 1] = TableToReturn[CellToPut, Dimension + 1] + 1;
                        // AreaLocal sums only the weights of points inside the grid. Excluded
                        // points do not affect the densities.
                        AreaLocal += (double)Weights[i];
                    }
                }
            }
            else
            {
                for (int i = 0; i < N; i++)
                {
                    EdgeCell = 0;
                    for (int Dims = 0; Dims < Dimension; ++Dims)
                    {
                        Xtable[Dims] = (double)((ArrayList)Data[Dims])[i];
                        if (Xtable[Dims] <= X1[Dims] || Xtable[Dims] > X2[Dims])
                        {
                            EdgeCell = 1; Dims = Dimension;
                        }
                    }
                    if (EdgeCell == 0)
                    {
                        CellToPut = 0;
                        for (int Dims = 0; Dims < Dimension; ++Dims)
                        {
                            CellPos[Dims] = (int)Math.Ceiling(Round((Xtable[Dims] - X1[Dims]) / dx_dim_i[Dims], digits)) - 1;
                            CellToPut += CellPos[Dims] * Total_Num_Cells_In_Each_Dimension[Dims];
                        }
                        TableToReturn[CellToPut, Dimension] = TableToReturn[CellToPut, Dimension] + (double)Weights[i];
                        TableToReturn[CellToPut, Dimension + 1] = TableToReturn[CellToPut, Dimension + 1] + 1;
                        AreaLocal += (double)Weights[i];
                    }
                }
            }
            double Area_Regions = 1;
            // Area_Regions is the volume of one cell, the product of the widths. Example: widths
            // 0.5 and 2 give 1.
            for (int i = 0; i < Dimension; i++) Area_Regions = Area_Regions * X1_X2_Diff[i] / NumCell[i];
            double AreaLocalFinal = Area_Regions * AreaLocal;
            // Dividing by cell volume times the total in-grid weight makes the densities times the
            // volume sum to 1. With no in-grid weight this is 0/0 = NaN.
            for (int i = 0; i < NumCellInAllDims; i++) TableToReturn[i, Dimension] = TableToReturn[i, Dimension] / AreaLocalFinal;
            return TableToReturn;
        }

        /// <summary>
        /// Similar to MathFunctions.HistogramNDim, but reading the data on the fly from the result of a SqlCommand executed on the given connection.
        /// The command should return Dimension columns, or Dimension+1 columns where the last one holds the weights.
        /// </summary>
        /// <param name="Dimension"></param>
        /// <param name="connection"></param>
        /// <param name="cmd"></param>
        /// <param name="String_X1"></param>
        /// <param name="String_X2"></param>
        /// <param name="String_NumCell"></param>
        /// <param name="HasOpenUpperBound"></param>
        /// <param name="MaxNumCells"></param>
        /// <returns></returns>
        public double[,] HistogramNDim(int Dimension, SqlConnection connection, SqlCommand cmd, String String_X1, String String_X2, String String_NumCell, bool HasOpenUpperBound, int MaxNumCells)
        {
            // The caller supplies the connection, and it must not already be open. This method
            // opens it and leaves closing it to the caller.
            connection.Open();
            SqlDataReader readerData = cmd.ExecuteReader();
            // The first row is read here, and the loop below handles the current row before
            // calling Read, so no row is skipped.
            readerData.Read();
            String Value = readerData.HasRows ? readerData[0].ToString() : null;
            bool HasWeights;
            if ((readerData.FieldCount > Dimension + 1) || readerData.FieldCount == 0 || readerData.FieldCount < Dimension)
            {
                throw new Exception("Incorrect number of query result columns or Dimension value in SQLmath.SQLMathFunctions.HistogramNDimFromQuery. Number of Columns returned by QueryToTable (=" + readerData.FieldCount.ToString().Trim() + ") should be equal to either " + Dimension.ToString().Trim() + " or " + (Dimension + 1).ToString().Trim());
            }

            if (Dimension < 1) throw new Exception("Invalid paramter(s) in MathFunctions.HistogramNDim. The value of Dimension should be greater or equal than 1.");

            // A Dimension+1 column result treats its last column as the weight. Otherwise every
            // row weighs 1.
            if (readerData.FieldCount == Dimension) HasWeights = false; else HasWeights = true;

            //Process given parameters by transforming them into arrays:
            ArrayList X1_ArrayList = new ArrayList();
            ArrayList X2_ArrayList = new ArrayList();
            ArrayList NumCell_ArrayList = new ArrayList();
            char[] separatingStrings = { ',', ' ', '\t' };
            String[] Words = String_X1.Split(separatingStrings, Dimension, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Words.GetLength(0); i++)
            {
                if (Words[i] != "" && Words[i] != "," && Words[i] != " ")
                {
                    X1_ArrayList.Add(double.Parse(Words[i]));
                }
            }
            Words = String_X2.Split(separatingStrings, Dimension, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Words.GetLength(0); i++)
            {
                if (Words[i] != "" && Words[i] != "," && Words[i] != " ")
                {
                    X2_ArrayList.Add(double.Parse(Words[i]));
                }
            }
            Words = String_NumCell.Split(separatingStrings, Dimension, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < Words.GetLength(0); i++)
            {
                if (Words[i] != "" && Words[i] != "," && Words[i] != " ")
                {
                    NumCell_ArrayList.Add(int.Parse(Words[i]));
                }
            }
            double[] X1 = new double[Dimension];
            X1_ArrayList.CopyTo(X1);
            double[] X2 = new double[Dimension];
            X2_ArrayList.CopyTo(X2);
            int[] NumCell = new int[Dimension];
            NumCell_ArrayList.CopyTo(NumCell);

            if ((X1_ArrayList.Count != Dimension) || (X2_ArrayList.Count != Dimension) || (NumCell_ArrayList.Count != Dimension))
                throw new Exception("Invalid paramter(s) in MathFunctions.HistogramNDim. Number of elements in String_X1,String_X2 and NumCell should be equal to Dimension.");

            //Compute dims including NumCells and Intervals In Each Dimension:

            int Total_NumCells = 1;
            for (int i = 0; i < Dimension; i++)
            {
                if (X1[i] >= X2[i] || NumCell[i] <= 0) throw new Exception("Invalid paramter(s) in MathFunctions.HistogramNDim. Each elements of String_X1 should be less than its counterpart in String_X2; and each element in NumCell should be greater than zero.");
                Total_NumCells *= NumCell[i];
            }
            if (Total_NumCells > MaxNumCells) throw new Exception("The total number of cells in the N-dimensional grid should be equal or less than " + MaxNumCells.ToString().Trim());

            int[] Total_Num_Cells_In_Each_Dimension = new int[Dimension];
            double[] X1_X2_Diff = new double[Dimension];
            double[] dx_dim_i = new double[Dimension];
            int[] CellPos = new int[Dimension];
            //Compute dims for tables:

            int NumCellInAllDims = 1;
            for (int i = 0; i < Dimension; i++)
            {
                dx_dim_i[i] = (X2[i] - X1[i]) / NumCell[i];
                X1_X2_Diff[i] = dx_dim_i[i] * NumCell[i];
                NumCellInAllDims = NumCellInAllDims * NumCell[i];
            }

            Total_Num_Cells_In_Each_Dimension[0] = NumCellInAllDims / NumCell[0];
            for (int i = 1; i < Dimension; i++)
            {
                Total_Num_Cells_In_Each_Dimension[i] = Total_Num_Cells_In_Each_Dimension[i - 1] / NumCell[i];
            }
            //Allocate memory for table output and for its computation inside a loop:

            double[,] TableToReturn = new double[NumCellInAllDims, Dimension + 2];
            double[] Xtable = new double[Dimension];
            int CellToPut = 0;
            int EdgeCell = 0;
            //Compute meshings (x-coordinate points) in each dimension in the table output:
            for (int j = 0; j < NumCellInAllDims; j++)
            {
                CellPos[0] = j / Total_Num_Cells_In_Each_Dimension[0];
                for (int p = 1; p < Dimension; p++)
                {
                    int m1 = 0;
                    for (int k = 0; k < p; k++)
                    {
                        m1 = m1 + CellPos[k] * Total_Num_Cells_In_Each_Dimension[k];
                    }
                    if (m1 == 0 || j <= m1)
                    {
                        CellPos[p] = 0;
                    }
                    if (j > m1)
                    {
                        CellPos[p] = (j - m1) / Total_Num_Cells_In_Each_Dimension[p];
                    }
                }
                for (int i = 0; i < Dimension; i++)
                {
                    if (CellPos[i] < NumCell[i])
                    {
                        TableToReturn[j, i] = X1[i] + (CellPos[i] + 0.5) * dx_dim_i[i];
                    }
                }
            }

            //Compute probabilities and tranform weights into 
            //densities in each cell (meshing of each xyz coordinate in cubes):
            double AreaLocal = 0;
            bool conditionRead = readerData.HasRows;
            // Rows are processed one at a time without being stored, so memory depends on the cell
            // count, not the row count.
            while (conditionRead == true)
            {
                EdgeCell = 0;
                for (int Dims = 0; Dims < Dimension; Dims++)
                {
                    Xtable[Dims] = double.Parse(readerData[Dims].ToString());
                    if (HasOpenUpperBound ? (Xtable[Dims] < X1[Dims] || Xtable[Dims] >= X2[Dims]) : (Xtable[Dims] <= X1[Dims] || Xtable[Dims] > X2[Dims]))
                    {
                        EdgeCell = 1; Dims = Dimension;
                    }
                }
                if (EdgeCell == 0)
                {
                    CellToPut = 0;
                    for (int Dims = 0; Dims < Dimension; Dims++)
                    {
                        if (HasOpenUpperBound)
                            CellPos[Dims] = (int)Math.Floor(Round((Xtable[Dims] - X1[Dims]) / dx_dim_i[Dims], digits));
                        else CellPos[Dims] = (int)Math.Ceiling(Round((Xtable[Dims] - X1[Dims]) / dx_dim_i[Dims], digits)) - 1;
                        // This is the same row-major flat index as in the table layout above.
                        CellToPut += CellPos[Dims] * Total_Num_Cells_In_Each_Dimension[Dims];
                    }
                    if (HasWeights)
                    {
                        TableToReturn[CellToPut, Dimension] = TableToReturn[CellToPut, Dimension] + double.Parse(readerData[Dimension].ToString());
                        AreaLocal += double.Parse(readerData[Dimension].ToString());
                    }
                    else
                    {
                        TableToReturn[CellToPut, Dimension] = TableToReturn[CellToPut, Dimension] + 1;
                        // Unweighted rows add 1 to both the weight sum and the normalisation.
                        AreaLocal++;
                    }
                    TableToReturn[CellToPut, Dimension + 1] = TableToReturn[CellToPut, Dimension + 1] + 1;
                }
                // The loop ends when Read finds no further row. The row just read is handled on
                // the next pass.
                if (readerData.Read() == false) conditionRead = false;
            }
            readerData.Close();
            double Area_Regions = 1;
            for (int i = 0; i < Dimension; i++) Area_Regions = Area_Regions * X1_X2_Diff[i] / NumCell[i];
            double AreaLocalFinal = Area_Regions * AreaLocal;
            for (int i = 0; i < NumCellInAllDims; i++) TableToReturn[i, Dimension] = TableToReturn[i, Dimension] / AreaLocalFinal;
            return TableToReturn;
        }

    }
}
