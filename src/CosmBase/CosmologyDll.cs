/*
 * Exposes cosmology and angle calculations as SQL Server CLR functions, so T-SQL queries can turn
 * redshifts into distances, times and volumes, and turn such quantities back into redshifts. Each
 * static method checks its SqlDouble arguments for NULL and returns SQL NULL if any is NULL.
 * Otherwise it builds a fresh Cosmology.CosmologicalFunctions object from the class constants, or
 * a Mathematics.MathFunctions object for the two angular-separation functions. It then calls the
 * matching library method with plain doubles and hands the double back as SqlDouble. No object is
 * cached between calls, so the constants are the only state the methods share. The two
 * table-valued functions return rows through fill-row methods that SQL Server calls once per
 * enumerated item.
 */
using System;                        // Object
using System.Collections;            // interface IEnumerable
using Microsoft.SqlServer.Server;    // SQL Server definitions

namespace SQLCosmology
{

    //////////////////////////////////////////////////////////////////////
    //
    // Exposing Cosmological Functions class methods as SQL methods
    //
    public class SQLCosmologicalFunctionsFixedParameters
        {

        // The fixed cosmological parameters.

        public const double OmegaM = 0.2739;   // Omega_M: mass density of the universe
        /// <summary>
        /// OmegaM, OmegaL and OmegaR add up to 0.2739 + 0.7260 + 0.0001 = 1.0000 in decimal, so
        /// editing only one of them changes that total.
        /// </summary>
        public const double OmegaL = 0.7260;   // Omega_L: dark energy density of universe
        public const double OmegaR = 0.0001;     // Omega_R: radiation density of universe
        /// <summary>
        /// Passed unchanged as the fourth constructor argument in every wrapper, between OmegaR and
        /// h_0.
        /// </summary>
        public const double w_0 = -1.0;         // w_0: parameter for the dark energy equation of state
        /// <summary>
        /// By the unit in its own comment, 0.705 stands for 0.705 × 100 = 70.5 km/s/Mpc.
        /// </summary>
        public const double h_0 = 0.705;     // h_0: Hubble constant in units of 100 km/s/Mpc

        /// <summary>
        /// All of these are const, so their values are compiled into each call site in this class.
        /// Changing one needs a rebuild and redeploy of the assembly, and it shifts the results of
        /// every cosmology function below at once, because each builds its calculator from this
        /// same list.
        /// </summary>
        public const double TOL_Romberg = 1e-9;             // requested precision of the Romberg integration method.
        public const int    N_1_Romberg = 5;                // number of chord bisections for Romberg integration method
        /// <summary>
        /// Uses the same 1e-9 as the integration tolerance and is passed as the eighth argument,
        /// right after N_1_Romberg.
        /// </summary>
        public const double TOL_BracketingWithNeville=1e-9; // requested precision of the Bracketing-Neville method to find roots
        public const double ExpansionFactor_BracketingWithNeville= 10.0;  // expansion factor of the zMax interval to search for roots: multiplying RangeZ.Maximum*ExpansionFactor
        public const int    NumVertices_BracketingWithNeville = 5; // number of chord bisections for the Bracketing-Neville method to find the root
        /// <summary>
        /// An integer limit handed to the library as the eleventh and last constructor argument.
        /// </summary>
        public const int    MAXIT_BracketingWithNeville= 5000; // maximum number of iterations for finding the root



        // --------------------------
        // Method internal conversion
        // --------------------------

        [SqlFunction(Name="fCosmfZfromTh", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtHubbleTime(System.Data.SqlTypes.SqlDouble HubbleTIME)
            {
                // The try block does nothing but rethrow. The bare throw in the catch keeps the
                // original exception and its stack trace, so an error from the library reaches SQL
                // Server as if no handler were present, here and in every wrapper below.
                try {
                    // The IsNull test must come before the cast below, because casting a NULL
                    // SqlDouble to double throws SqlNullValueException. A NULL input therefore
                    // yields NULL instead of an error.
                    if (HubbleTIME.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    // A new calculator is built on every call, with eleven positional arguments:
                    // the three densities, w_0, h_0, then the Romberg and root-finding settings.
                    // The same list is repeated in each wrapper, so a changed constructor
                    // signature has to be edited everywhere.
                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    // The double converts implicitly to SqlDouble, and that conversion throws
                    // OverflowException for an infinite or NaN value. Such a library result
                    // therefore surfaces as an error, not a number.
                    return MyCosmology.RedshiftAtHubbleTime((double)HubbleTIME);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtHubbleTime */



        /// <summary>
        /// Hubble distance in, redshift out, computed by the library's RedshiftAtHubbleDistance;
        /// the null check, per-call calculator and rethrow follow fCosmfZfromTh.
        /// </summary>
        [SqlFunction(Name="fCosmfZfromDh", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtHubbleDistance(System.Data.SqlTypes.SqlDouble HubbleDISTANCE)
            {
                try {
                    if (HubbleDISTANCE.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtHubbleDistance((double)HubbleDISTANCE);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtHubbleDistance */


        /// <summary>
        /// Luminosity distance in, redshift out. IsDeterministic holds because the parameters are
        /// constants and no data is read, and IsPrecise=false marks the floating-point result.
        /// </summary>
        [SqlFunction(Name="fCosmfZfromDl", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtLuminosityDistance(System.Data.SqlTypes.SqlDouble LuminosityDistance)
            {

                try {
                    if (LuminosityDistance.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtLuminosityDistance((double)LuminosityDistance);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtLuminosityDistance */



        /// <summary>
        /// Unlike its neighbours, this returns a comoving volume for a luminosity distance, not a
        /// redshift; the library call below does all the conversion.
        /// </summary>
        [SqlFunction(Name="fCosmfComovVolumeFromDl", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovVolumeAtLumDist(System.Data.SqlTypes.SqlDouble LuminosityDistance)
            {
                try {
                    if (LuminosityDistance.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.ComovVolumeAtLumDist((double)LuminosityDistance);
                    }

                catch
                    { throw; }
                } /* end ComovVolumeAtLumDist */


         /// <summary>
         /// Comoving volume in, redshift out, the reverse direction of fCosmfComovingVolume further
         /// down.
         /// </summary>
         [SqlFunction(Name="fCosmfZfromComovVolume", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtComovVolume(System.Data.SqlTypes.SqlDouble ComovVolume)
            {
                try {
                    if (ComovVolume.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtComovVolume((double)ComovVolume);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtComovVolume */


        /// <summary>
        /// Fill-row method for fCosmfZfromDa. SQL Server calls it once per item of the returned
        /// enumerable and maps z1 and z2, in that order, to the two TableDefinition columns. A
        /// double[] must hold at least two elements, or the indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void FillRowRedshiftAtAngularDiamDist (Object item, out System.Data.SqlTypes.SqlDouble z1, out System.Data.SqlTypes.SqlDouble z2)
            {
            double[] DoubleVector = item as double[];
            // The NULL-input row lands here too, because it is an SqlDouble[] and the as cast
            // turns any non-double[] item into null; the row then shows two NULLs.
            if (DoubleVector == null)
                {
                z1 = System.Data.SqlTypes.SqlDouble.Null;
                z2 = System.Data.SqlTypes.SqlDouble.Null;
                return;
                }
            // Each double converts implicitly to SqlDouble, and any elements beyond index 1 are
            // ignored.
            z1 = DoubleVector[0];
            z2 = DoubleVector[1];
            }


        /// <summary>
        /// FillRowMethodName must name the method above exactly, and its out parameters line up
        /// column for column with TableDefinition. Either branch below returns exactly one row.
        /// </summary>
        [SqlFunction (FillRowMethodName="FillRowRedshiftAtAngularDiamDist", TableDefinition="z1 float, z2 float",
                    Name="fCosmfZfromDa", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static IEnumerable RedshiftAtAngularDiamDist(System.Data.SqlTypes.SqlDouble AngularDiamDist)
            {
                try {
                // Capacity 1 fits the single item that either branch adds.
                ArrayList ResultArrayList = new ArrayList(1);

                // A NULL input still gives one row instead of an empty table, so a CROSS APPLY
                // over this function keeps the caller's row.
                if (AngularDiamDist.IsNull)
                    {
                    // Stored as SqlDouble[] rather than double[]; the fill-row method's as cast
                    // turns this into two NULL columns.
                    ResultArrayList.Add(new System.Data.SqlTypes.SqlDouble[]
                        { System.Data.SqlTypes.SqlDouble.Null, System.Data.SqlTypes.SqlDouble.Null });
                    return(ResultArrayList);
                    }

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                // The library result is stored as one item, which the fill-row method reads as a
                // double[], with z1 at index 0 and z2 at index 1.
                ResultArrayList.Add(MyCosmology.RedshiftAtAngularDiamDist((double)AngularDiamDist));

                return ResultArrayList;
                }

            catch
                { throw; }
            } /* end RedshiftAtAngularDiamDist */


        /// <summary>
        /// Transverse comoving distance in, redshift out. Any non-NULL value goes straight to the
        /// library, which decides how an out-of-range input is handled.
        /// </summary>
        [SqlFunction(Name="fCosmfZfromDm", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtComovDistTransverse(System.Data.SqlTypes.SqlDouble ComovDistTransverse)
            {
                try {
                    if (ComovDistTransverse.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtComovDistTransverse((double)ComovDistTransverse);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtComovDistTransverse */


        /// <summary>
        /// Line-of-sight comoving distance in, redshift out; fCosmfDc further down goes the other
        /// way, from redshift.
        /// </summary>
        [SqlFunction(Name="fCosmfZfromDc", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtComovDistLineOfSight(System.Data.SqlTypes.SqlDouble ComovDistLineOfSight)
            {
                try {
                    if (ComovDistLineOfSight.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtComovDistLineOfSight((double)ComovDistLineOfSight);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtComovDistLineOfSight */



        /// <summary>
        /// Age of the universe in, redshift out, using the same fixed parameters as
        /// fCosmfAgeOfUniverse below.
        /// </summary>
        [SqlFunction(Name="fCosmfZfromAgeOfUniverse", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtAgeOfUniverse(System.Data.SqlTypes.SqlDouble AgeOfUniverse)
            {
                try {
                    if (AgeOfUniverse.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtAgeOfUniverse((double)AgeOfUniverse);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtAgeOfUniverse */



        /// <summary>
        /// Look-back time in, redshift out. Like the other fCosmfZfrom wrappers, it applies no
        /// range check of its own.
        /// </summary>
        [SqlFunction(Name="fCosmfZfromLookBackTime", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble RedshiftAtLookBackTime(System.Data.SqlTypes.SqlDouble LookBackTime)
            {
                try {
                    if (LookBackTime.IsNull)
                        return System.Data.SqlTypes.SqlDouble.Null;

                    Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                        TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                    return MyCosmology.RedshiftAtLookBackTime((double)LookBackTime);
                    }

                catch
                    { throw; }
                } /* end RedshiftAtLookBackTime */


        // -------------------
        // Cosmological Method
        // -------------------



        [SqlFunction(Name="fCosmfLookBackTime", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble LookBackTime(System.Data.SqlTypes.SqlDouble z)
            {

            // From here on, the functions go from a redshift z to a quantity, starting with the
            // library's look-back time for z.
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.LookBackTime((double)z);
                }

            catch
                { throw; }
            } /* end LookBackTime */



        /// <summary>
        /// Returns NULL if either bound is NULL; otherwise passes zMin then zMax, in that order, to
        /// TimeInterval. Nothing here checks that zMin is below zMax.
        /// </summary>
        [SqlFunction(Name="fCosmfTimeInterval", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble TimeInterval(System.Data.SqlTypes.SqlDouble zMin, System.Data.SqlTypes.SqlDouble zMax)
            {
            try {
                if (zMin.IsNull || zMax.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.TimeInterval((double)zMin, (double)zMax);
                }

            catch
                { throw; }
            } /* end TimeInterval */



        /// <summary>
        /// Age of the universe at redshift z; fCosmfZfromAgeOfUniverse above calls the reverse
        /// library method.
        /// </summary>
        [SqlFunction(Name="fCosmfAgeOfUniverse", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble AgeOfUniverse(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.AgeOfUniverse((double)z);
                }

            catch
                { throw; }
            } /* end AgeOfUniverse */




        /// <summary>
        /// Hubble distance at z; fCosmfZfromDh above goes from such a distance back to z.
        /// </summary>
        [SqlFunction(Name="fCosmfHubbleDistance", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble HubbleDistance(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.HubbleDistance((double)z);
                }

            catch
                { throw; }
            } /* end HubbleDistance */


        /// <summary>
        /// Hubble time at z; fCosmfZfromTh above goes from a Hubble time back to z.
        /// </summary>
        [SqlFunction(Name="fCosmfHubbleTime", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble HubbleTime(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.HubbleTime((double)z);
                }

            catch
                { throw; }
            } /* end HubbleTime */


        /// <summary>
        /// Luminosity distance at z, the kind of input that fCosmfZfromDl, fCosmfComovVolumeFromDl
        /// and fCosmfAbsMagFromLumDist take.
        /// </summary>
        [SqlFunction(Name="fCosmfDl", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble LuminosityDistance(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.LuminosityDistance((double)z);
                }

            catch
                { throw; }
            } /* end LuminosityDistance */



        /// <summary>
        /// Fixes the lower bound at 0.0, so fCosmfDc(z) calls the library exactly as
        /// fCosmfDcInterval(0, z) does. For example, fCosmfDc(1.5) and fCosmfDcInterval(0, 1.5)
        /// give the same value.
        /// </summary>
        [SqlFunction(Name="fCosmfDc", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovDistLineOfSight(System.Data.SqlTypes.SqlDouble z)
            {

            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovDistLineOfSight(0.0, (double)z);
                }

            catch
                { throw; }

            } /* end ComovDistLineOfSight */



        /// <summary>
        /// Same library method as fCosmfDc, but with both bounds supplied. Zmin goes first and Zmax
        /// second, and a NULL in either gives NULL.
        /// </summary>
        [SqlFunction(Name="fCosmfDcInterval", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovDistLineOfSightInterval(System.Data.SqlTypes.SqlDouble Zmin, System.Data.SqlTypes.SqlDouble Zmax)
            {
            try {
                if (Zmin.IsNull || Zmax.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovDistLineOfSight((double)Zmin, (double)Zmax);
                }

            catch
                { throw; }

            } /* end ComovDistLineOfSightInterval */



        /// <summary>
        /// Takes two redshifts, each with a right ascension and a declination; all six must be
        /// non-NULL. They are passed in the order redshift, RA, DEC for the first object, then the
        /// same for the second.
        /// </summary>
        [SqlFunction(Name="fCosmfComovDist2ObjectsRaDec", DataAccess=DataAccessKind.None,
            SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovDistBetween2objectsRaDec(System.Data.SqlTypes.SqlDouble Redshift1,
            System.Data.SqlTypes.SqlDouble RA1, System.Data.SqlTypes.SqlDouble DEC1,
            System.Data.SqlTypes.SqlDouble Redshift2,
            System.Data.SqlTypes.SqlDouble RA2, System.Data.SqlTypes.SqlDouble DEC2)
            {

            try {
                if (Redshift1.IsNull || Redshift2.IsNull ||
                    RA1.IsNull || DEC1.IsNull || RA2.IsNull || DEC2.IsNull  )
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovDistBetween2objectsRaDec((double)Redshift1, (double)RA1, (double)DEC1,
                    (double)Redshift2, (double)RA2, (double)DEC2 );
                }

            catch
                { throw; }

            } /* end ComovDistBetween2objectsRaDec */



        /// <summary>
        /// Cartesian variant, with each object given as a redshift plus x, y and z, eight arguments
        /// in all. The parameter named z1 here is a coordinate, not a redshift.
        /// </summary>
        [SqlFunction(Name="fCosmfComovDist2ObjectsXYZ", DataAccess=DataAccessKind.None,
            SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovDistBetween2objectsXyz(System.Data.SqlTypes.SqlDouble Redshift1,
            System.Data.SqlTypes.SqlDouble x1, System.Data.SqlTypes.SqlDouble y1, System.Data.SqlTypes.SqlDouble z1,
            System.Data.SqlTypes.SqlDouble Redshift2,
            System.Data.SqlTypes.SqlDouble x2, System.Data.SqlTypes.SqlDouble y2, System.Data.SqlTypes.SqlDouble z2)

            {

            try {
                if (Redshift1.IsNull || Redshift2.IsNull ||
                    x1.IsNull || y1.IsNull || z1.IsNull  || x2.IsNull || y2.IsNull || z2.IsNull )
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovDistBetween2objectsXyz((double)Redshift1, (double)x1, (double)y1, (double)z1,
                    (double)Redshift2, (double)x2, (double)y2, (double)z2 );
                }

            catch
                { throw; }

            } /* end ComovDistBetween2objectsXyz */


        /// <summary>
        /// Takes the two redshifts and the angular separation directly, for callers that already
        /// have the separation, for example from fMathAngSepRADEC.
        /// </summary>
        [SqlFunction(Name="fCosmfComovDist2Objects", DataAccess=DataAccessKind.None,
            SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovDistBetween2objects(System.Data.SqlTypes.SqlDouble Redshift1, System.Data.SqlTypes.SqlDouble Redshift2,
            System.Data.SqlTypes.SqlDouble AngularSeparation)
            {

            try {
                if (Redshift1.IsNull || Redshift2.IsNull || AngularSeparation.IsNull )
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovDistBetween2objects((double)Redshift1, (double)Redshift2, (double) AngularSeparation);
                }

            catch
                { throw; }

            } /* end ComovDistBetween2objects */



        /// <summary>
        /// Pure geometry: it builds a Mathematics.MathFunctions object instead of the cosmology
        /// calculator, so none of the cosmological constants affect this result.
        /// </summary>
        [SqlFunction(Name="fMathAngSepXYZ", DataAccess=DataAccessKind.None,
            SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble AngularSeparationXyz(System.Data.SqlTypes.SqlDouble x1, System.Data.SqlTypes.SqlDouble y1, System.Data.SqlTypes.SqlDouble z1,
            System.Data.SqlTypes.SqlDouble x2, System.Data.SqlTypes.SqlDouble y2, System.Data.SqlTypes.SqlDouble z2)
            {
            try {
                if (x1.IsNull || y1.IsNull || z1.IsNull || x2.IsNull || y2.IsNull || z2.IsNull )
                    return System.Data.SqlTypes.SqlDouble.Null;

                // MathFunctions is constructed with no arguments and takes none of the class
                // constants.
                Mathematics.MathFunctions MyMathFunction = new Mathematics.MathFunctions();

                return MyMathFunction.AngularSeparationXyz((double)x1, (double)y1, (double)z1, (double)x2, (double)y2, (double)z2);
                }

            catch
                { throw; }

            } /* end AngularSeparationXyz */


        /// <summary>
        /// Same idea as fMathAngSepXYZ, but from two RA/DEC pairs, passed in the order RA_1, DEC_1,
        /// RA_2, DEC_2.
        /// </summary>
        [SqlFunction(Name="fMathAngSepRADEC", DataAccess=DataAccessKind.None,
            SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble AngularSeparationRaDec(System.Data.SqlTypes.SqlDouble RA_1, System.Data.SqlTypes.SqlDouble DEC_1,
            System.Data.SqlTypes.SqlDouble RA_2, System.Data.SqlTypes.SqlDouble DEC_2)
            {

            try {
                if (RA_1.IsNull || DEC_1.IsNull || RA_2.IsNull || DEC_2.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Mathematics.MathFunctions MyMathFunction = new Mathematics.MathFunctions();

                return MyMathFunction.AngularSeparationRaDec((double)RA_1, (double)DEC_1, (double)RA_2, (double)DEC_2);
                }

            catch
                { throw; }

            } /* end AngularSeparationRaDec */



        /// <summary>
        /// Transverse comoving distance at z; fCosmfZfromDm above goes from that distance back to
        /// z.
        /// </summary>
        [SqlFunction(Name="fCosmfDm", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovDistTransverse(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovDistTransverse((double)z);
                }

            catch
                { throw; }
            } /* end ComovDistTransverse */

        /// <summary>
        /// Angular diameter distance at z. It returns a single value, while fCosmfZfromDa, which
        /// goes from that distance back to redshift, is table-valued with two redshift columns.
        /// </summary>
        [SqlFunction(Name="fCosmfDa", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble AngularDiameterDist(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.AngularDiameterDist((double)z);
                }

            catch
                { throw; }
            } /* end AngularDiameterDist */



        /// <summary>
        /// Comoving volume at z from the library; fCosmfZfromComovVolume above takes such a volume
        /// back to a redshift.
        /// </summary>
        [SqlFunction(Name="fCosmfComovingVolume", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble ComovVolume(System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.ComovVolume((double)z);
                }

            catch
                { throw; }
            } /* end ComovVolume */




        /// <summary>
        /// The SQL argument order is m first, then the luminosity distance. The third library
        /// argument is fixed at 0.0, so SQL callers cannot set it.
        /// </summary>
        [SqlFunction(Name="fCosmfAbsMagFromLumDist", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble AbsMagFromLumDist(System.Data.SqlTypes.SqlDouble m, System.Data.SqlTypes.SqlDouble LuminosityDistance)
            {
            try {
                if (LuminosityDistance.IsNull || m.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.AbsMagFromLumDist((double)m, (double)LuminosityDistance, 0.0);
                }

            catch
                { throw; }
            } /* end AbsMagFromLumDist */


        /// <summary>
        /// Like fCosmfAbsMagFromLumDist, but from a redshift z; the third argument is again fixed
        /// at 0.0.
        /// </summary>
        [SqlFunction(Name="fCosmfAbsMag", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static System.Data.SqlTypes.SqlDouble AbsMag(System.Data.SqlTypes.SqlDouble m, System.Data.SqlTypes.SqlDouble z)
            {
            try {
                if (z.IsNull || m.IsNull)
                    return System.Data.SqlTypes.SqlDouble.Null;

                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                return MyCosmology.AbsMag((double)m, (double)z, 0.0);
                }

            catch
                { throw; }
            } /* end AbsMag */



         // ---------------------------
         // Outputting table of results
         // ---------------------------

        // FILL-IN-RECORD-TECHNIQUE

        // the method must call an intermediate method to fill row with data already extracted from DB record
        // the method must provide as many outputs as many elements are in the returned record

        public static void FillRowGridAllCosmoQuantitiesIEnumerable(Object item,
              out System.Data.SqlTypes.SqlDouble z, out System.Data.SqlTypes.SqlDouble Dc, out System.Data.SqlTypes.SqlDouble Dm,
              out System.Data.SqlTypes.SqlDouble Da, out System.Data.SqlTypes.SqlDouble Dl, out System.Data.SqlTypes.SqlDouble ComVol,
              out System.Data.SqlTypes.SqlDouble LookBackTime, out System.Data.SqlTypes.SqlDouble AgeOfUniverse)
            {
            // Fill-row method for fCosmfAllQuantities. The eight out parameters map by position
            // onto the eight TableDefinition columns, so ComVol fills the ComovingVolume column.
            double[] SingleReturnRecord = item as double[];
            // The NULL-input row is an SqlDouble[], which the as cast turns into null, so it lands
            // here and comes out as a row of eight NULLs.
            if (SingleReturnRecord == null)
                {
                z = Dc = Dm = Da = Dl = ComVol = LookBackTime = AgeOfUniverse = System.Data.SqlTypes.SqlDouble.Null;
                return;
                }
            // Index order 0 to 7 must match the order in which the library fills each record. An
            // array with fewer than eight elements throws IndexOutOfRangeException.
            z             = SingleReturnRecord[0];
            Dc            = SingleReturnRecord[1];
            Dm            = SingleReturnRecord[2];
            Da            = SingleReturnRecord[3];
            Dl            = SingleReturnRecord[4];
            ComVol        = SingleReturnRecord[5];
            LookBackTime  = SingleReturnRecord[6];
            AgeOfUniverse = SingleReturnRecord[7];
            }


        /// <summary>
        /// An iterator method: its body runs only when SQL Server starts enumerating, so the
        /// calculator is built then, not when the function is first invoked.
        /// </summary>
        [SqlFunction(FillRowMethodName="FillRowGridAllCosmoQuantitiesIEnumerable",
            TableDefinition="z float, Dc float, Dm float, Da float, Dl float, ComovingVolume float, LookBackTime float, AgeOfUniverse float",
                Name="fCosmfAllQuantities", DataAccess=DataAccessKind.None, SystemDataAccess=SystemDataAccessKind.None, IsDeterministic=true, IsPrecise=false)]
        public static IEnumerable GridAllCosmoQuantitiesIEnumerable(System.Data.SqlTypes.SqlDouble zMin,
            System.Data.SqlTypes.SqlDouble zMax, int NumCell)
            {

            // A NULL in either bound gives one all-NULL row instead of an empty result.
            if (zMin.IsNull || zMax.IsNull)
                {
                yield return new System.Data.SqlTypes.SqlDouble[]
                    { System.Data.SqlTypes.SqlDouble.Null, System.Data.SqlTypes.SqlDouble.Null, System.Data.SqlTypes.SqlDouble.Null,
                    System.Data.SqlTypes.SqlDouble.Null, System.Data.SqlTypes.SqlDouble.Null, System.Data.SqlTypes.SqlDouble.Null,
                    System.Data.SqlTypes.SqlDouble.Null, System.Data.SqlTypes.SqlDouble.Null };
                }

            else
                {
                Cosmology.CosmologicalFunctions MyCosmology = new Cosmology.CosmologicalFunctions(OmegaM, OmegaL, OmegaR, w_0, h_0,
                    TOL_Romberg, N_1_Romberg, TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);

                // Each record from GridAllCosmoQuantities is yielded as it is produced, and the
                // library decides how many rows a given NumCell gives. NumCell is a plain int, not
                // SqlInt32, so it has no NULL check here.
                foreach (double[] rg in MyCosmology.GridAllCosmoQuantities((double)zMin, (double)zMax, NumCell))
                    yield return rg;
                }

            } /* end GridAllCosmoQuantitiesIEnumerable */



        /// <summary>
        /// A plain property with no SqlFunction attribute, so it is not exposed as an SQL function;
        /// it returns a fixed string.
        /// </summary>
        public static string Revision {get {return "$Revision: 1.0 $";}}

        } /* end class SQLCosmologicalFunctionsFixedParameters */


    } /* end namespace SQLCosmology */
