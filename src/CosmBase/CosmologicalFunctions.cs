using System;                        // Math, ApplicationException
using System.Collections;            // interface IEnumerable
using NumUtils.Integration;          // Romberg
using NumUtils.RootFinding;          // BracketingWithNeville

namespace Cosmology
{

    /// <summary>
    /// Distances, times and volumes of a Friedmann-Robertson-Walker universe with matter (OmegaM), dark energy (OmegaL)
    /// of constant equation of state w_0, radiation (OmegaR) and curvature OmegaK = 1 - OmegaM - OmegaL - OmegaR,
    /// following Hogg 1999 (astro-ph/9905116).
    /// Distances are in Mpc, times in Gyr, volumes in Mpc^3, angles in radians (RA and DEC in degrees).
    /// </summary>
    public class CosmologicalFunctions
        {

        /// <summary>Speed of light in km/s.</summary>
        private const double SpeedOfLight = 299792.458;

        /// <summary>1/(1 km/s/Mpc) in Gyr.</summary>
        private const double HubbleTimeUnit = 977.7922;

        /// <summary>
        /// OmegaK is never an argument. The constructor derives it from the other three densities,
        /// so all four sum to one except where the flat snap below fires.
        /// </summary>
        private double OmegaM, OmegaL, OmegaR, OmegaK, w_0;
        private double HubbleDist0;          // D_H = c/H0
        private double HubbleTime0;          // t_H = 1/H0
        private Romberg Integrator;
        private BracketingWithNeville RootFinder;
        /// <summary>
        /// Supplies ASinh for ComovVolume, the angular separations for the two-object distances and
        /// the redshift grid for GridAllCosmoQuantities.
        /// </summary>
        private Mathematics.MathFunctions MyMathFunctions = new Mathematics.MathFunctions();


        /// <summary>
        /// The cosmology and tolerances of the constants of SQLCosmology.SQLCosmologicalFunctionsFixedParameters.
        /// </summary>
        public CosmologicalFunctions()
            : this(SQLCosmology.SQLCosmologicalFunctionsFixedParameters.OmegaM, SQLCosmology.SQLCosmologicalFunctionsFixedParameters.OmegaL,
                SQLCosmology.SQLCosmologicalFunctionsFixedParameters.OmegaR, SQLCosmology.SQLCosmologicalFunctionsFixedParameters.w_0,
                SQLCosmology.SQLCosmologicalFunctionsFixedParameters.h_0, SQLCosmology.SQLCosmologicalFunctionsFixedParameters.TOL_Romberg,
                SQLCosmology.SQLCosmologicalFunctionsFixedParameters.N_1_Romberg, SQLCosmology.SQLCosmologicalFunctionsFixedParameters.TOL_BracketingWithNeville,
                SQLCosmology.SQLCosmologicalFunctionsFixedParameters.ExpansionFactor_BracketingWithNeville,
                SQLCosmology.SQLCosmologicalFunctionsFixedParameters.NumVertices_BracketingWithNeville,
                SQLCosmology.SQLCosmologicalFunctionsFixedParameters.MAXIT_BracketingWithNeville)
            {
            }


        /// <summary>
        /// A cosmology with the given density parameters, dark energy equation of state w_0 and Hubble constant
        /// H0 = 100 h_0 km/s/Mpc; integrals use Romberg's method, inversions the bracketing method with Neville interpolation.
        /// A curvature at round-off level is taken as flat.
        /// </summary>
        public CosmologicalFunctions(double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0,
            double TOL_Romberg, int N_1_Romberg, double TOL_BracketingWithNeville, double ExpansionFactor_BracketingWithNeville,
            int NumVertices_BracketingWithNeville, int MAXIT_BracketingWithNeville)
            {
            this.OmegaM = OmegaM;
            this.OmegaL = OmegaL;
            this.OmegaR = OmegaR;
            this.w_0 = w_0;
            OmegaK = 1.0 - OmegaM - OmegaL - OmegaR;
            // A sum such as 1 - 0.3 - 0.7 can leave round-off near 1e-16. Left in place, it would
            // send ComovDistTransverse to the sinh branch and make ComovVolume divide by that tiny
            // OmegaK.
            if (Math.Abs(OmegaK) < 1e-12)
                OmegaK = 0.0;
            // With h_0 = 0.7 this is 299792.458 / 70 = 4282.75 Mpc.
            HubbleDist0 = SpeedOfLight / (100.0 * h_0);
            // With h_0 = 0.7 this is 977.7922 / 70 = 13.97 Gyr.
            HubbleTime0 = HubbleTimeUnit / (100.0 * h_0);
            // The argument orders differ: Romberg takes the count before the tolerance, while
            // BracketingWithNeville takes the tolerance third.
            Integrator = new Romberg(N_1_Romberg, TOL_Romberg);
            RootFinder = new BracketingWithNeville(ExpansionFactor_BracketingWithNeville, NumVertices_BracketingWithNeville,
                TOL_BracketingWithNeville, MAXIT_BracketingWithNeville);
            }


        // ------------------
        // Auxiliary methods
        // ------------------

        /// <summary>
        /// E(z) = H(z)/H0.
        /// </summary>
        private double E(double z)
            {
            // a is 1+z here, not the scale factor 1/(1+z).
            double a = 1.0 + z;
            // OmegaK is one minus the other densities, so E(0) is 1 and HubbleDistance(0) equals
            // HubbleDist0. The dark energy term scales as (1+z)^(3(1+w_0)) and is constant for w_0
            // = -1. For example, OmegaM 0.3, OmegaL 0.7, w_0 -1 and z = 1 give sqrt(2.4 + 0.7) =
            // 1.761. A negative radicand gives NaN.
            return Math.Sqrt(OmegaR * Math.Pow(a, 4) + OmegaM * Math.Pow(a, 3) + OmegaK * a * a + OmegaL * Math.Pow(a, 3.0 * (1.0 + w_0)));
            }

        /// <summary>
        /// (1+z) dD_M/dz / D_M: equal to 1 where the angular diameter distance peaks.
        /// </summary>
        private double SlopeRatioComovDistTransverse(double z)
            {
            // x is 0 at z = 0, so the ratio is infinite there.
            double x = ComovDistTransverse(z) / HubbleDist0;
            // dD_M/dz is D_H sqrt(1 + OmegaK x^2) / E(z). D_A = D_M/(1+z) is stationary exactly
            // where (1+z) dD_M/dz = D_M, that is, where this ratio is 1.
            return (1.0 + z) * Math.Sqrt(1.0 + OmegaK * x * x) / (E(z) * x);
            }


        // -------------------------
        // Distances, times, volumes
        // -------------------------

        /// <summary>Hubble distance c/H(z), in Mpc.</summary>
        public double HubbleDistance(double z)
            {
            return HubbleDist0 / E(z);
            }

        /// <summary>Hubble time 1/H(z), in Gyr.</summary>
        public double HubbleTime(double z)
            {
            return HubbleTime0 / E(z);
            }

        /// <summary>Line-of-sight comoving distance between zMin and zMax, in Mpc.</summary>
        public double ComovDistLineOfSight(double zMin, double zMax)
            {
            return HubbleDist0 * Integrator.RombergClosed(zMin, zMax, delegate(double z) { return 1.0 / E(z); });
            }

        /// <summary>Transverse comoving distance D_M at redshift z, in Mpc.</summary>
        public double ComovDistTransverse(double z)
            {
            double Dc = ComovDistLineOfSight(0.0, z);
            if (OmegaK == 0.0)
                return Dc;
            // The sign of OmegaK picks sinh (open) or sin (closed). The exact zero test depends on
            // the snap in the constructor.
            double SqrtOmegaK = Math.Sqrt(Math.Abs(OmegaK));
            if (OmegaK > 0.0)
                return HubbleDist0 / SqrtOmegaK * Math.Sinh(SqrtOmegaK * Dc / HubbleDist0);
            return HubbleDist0 / SqrtOmegaK * Math.Sin(SqrtOmegaK * Dc / HubbleDist0);
            }

        /// <summary>Angular diameter distance D_M/(1+z), in Mpc.</summary>
        public double AngularDiameterDist(double z)
            {
            return ComovDistTransverse(z) / (1.0 + z);
            }

        /// <summary>Luminosity distance (1+z) D_M, in Mpc.</summary>
        public double LuminosityDistance(double z)
            {
            // Together with AngularDiameterDist this gives Dl = (1+z)^2 Da.
            return (1.0 + z) * ComovDistTransverse(z);
            }

        /// <summary>All-sky comoving volume out to redshift z, in Mpc^3 (Hogg 1999, eq. 29).</summary>
        public double ComovVolume(double z)
            {
            double Dm = ComovDistTransverse(z);
            if (OmegaK == 0.0)
                return 4.0 * Math.PI / 3.0 * Dm * Dm * Dm;
            double SqrtOmegaK = Math.Sqrt(Math.Abs(OmegaK)), x = Dm / HubbleDist0;
            // In the closed case SqrtOmegaK * x equals sin(SqrtOmegaK * Dc / D_H), so the Asin
            // argument stays within [-1, 1].
            double Angle = (OmegaK > 0.0) ? MyMathFunctions.ASinh(SqrtOmegaK * x) : Math.Asin(SqrtOmegaK * x);
            // Dividing by the signed OmegaK, not its magnitude, gives the right sign for both open
            // and closed space.
            return 2.0 * Math.PI * Math.Pow(HubbleDist0, 3) / OmegaK * (x * Math.Sqrt(1.0 + OmegaK * x * x) - Angle / SqrtOmegaK);
            }

        /// <summary>Time elapsed between redshifts zMax and zMin, in Gyr.</summary>
        public double TimeInterval(double zMin, double zMax)
            {
            // dt = dz / ((1+z) H(z)). Multiplying by HubbleTime0 gives Gyr.
            return HubbleTime0 * Integrator.RombergClosed(zMin, zMax, delegate(double z) { return 1.0 / ((1.0 + z) * E(z)); });
            }

        /// <summary>Look-back time to redshift z, in Gyr.</summary>
        public double LookBackTime(double z)
            {
            return TimeInterval(0.0, z);
            }

        /// <summary>Age of the universe at redshift z, in Gyr, integrated over x = 1+z up to infinity.</summary>
        public double AgeOfUniverse(double z)
            {
            // The variable is x = 1+z, so the lower limit is 1+z and E receives x - 1.
            // double.MaxValue stands in for infinity in the open rule.
            return HubbleTime0 * Integrator.RombergOpenInfinity(1.0 + z, double.MaxValue, delegate(double x) { return 1.0 / (x * E(x - 1.0)); });
            }

        /// <summary>Comoving distance between two objects at redshifts z1 and z2 separated by Angle (radians), in flat space, in Mpc.</summary>
        public double ComovDistBetween2objects(double z1, double z2, double Angle)
            {
            // Law of cosines on the two line-of-sight distances, with Angle in radians. For
            // example, D1 = D2 = 1000 Mpc and Angle = pi/3 give 1000 Mpc.
            double D1 = ComovDistLineOfSight(0.0, z1), D2 = ComovDistLineOfSight(0.0, z2);
            return Math.Sqrt(D1 * D1 + D2 * D2 - 2.0 * D1 * D2 * Math.Cos(Angle));
            }

        /// <summary>Comoving distance between two objects given by redshift, RA and DEC (degrees), in Mpc.</summary>
        public double ComovDistBetween2objectsRaDec(double z1, double RA1, double DEC1, double z2, double RA2, double DEC2)
            {
            return ComovDistBetween2objects(z1, z2, MyMathFunctions.AngularSeparationRaDec(RA1, DEC1, RA2, DEC2));
            }

        /// <summary>Comoving distance between two objects given by redshift and cartesian direction (x, y, z), in Mpc.</summary>
        public double ComovDistBetween2objectsXyz(double Redshift1, double x1, double y1, double z1, double Redshift2, double x2, double y2, double z2)
            {
            return ComovDistBetween2objects(Redshift1, Redshift2, MyMathFunctions.AngularSeparationXyz(x1, y1, z1, x2, y2, z2));
            }

        /// <summary>Absolute magnitude from apparent magnitude m, luminosity distance Dl (Mpc) and K-correction K.</summary>
        public double AbsMagFromLumDist(double m, double LuminosityDistance, double K)
            {
            // 5 log10(Dl / 10 pc) with Dl in Mpc is 5 log10 Dl + 25, because 10 pc is 1e-5 Mpc.
            // For example, Dl = 100 Mpc gives M = m - 35 - K. Dl of 0 gives -infinity inside the
            // log, and a negative Dl gives NaN.
            return m - 5.0 * Math.Log10(LuminosityDistance) - 25.0 - K;
            }

        /// <summary>Absolute magnitude from apparent magnitude m, redshift z and K-correction K.</summary>
        public double AbsMag(double m, double z, double K)
            {
            return AbsMagFromLumDist(m, LuminosityDistance(z), K);
            }

        /// <summary>Comoving volume out to the redshift of luminosity distance Dl (Mpc), in Mpc^3.</summary>
        public double ComovVolumeAtLumDist(double LuminosityDistance)
            {
            return ComovVolume(RedshiftAtLuminosityDistance(LuminosityDistance));
            }


        // ------------------------
        // Redshift at a given value
        // ------------------------

        /// <summary>Redshift at which the Hubble time equals HubbleTIME (Gyr).</summary>
        public double RedshiftAtHubbleTime(double HubbleTIME)
            {
            // 0.1 and 1.0 are the starting redshifts given to the root finder, and every inversion
            // below uses the same pair. It solves f(z) = target.
            return RootFinder.BracketingWithNevilleRootFinding(HubbleTime, HubbleTIME, 0.1, 1.0);
            }

        /// <summary>Redshift at which the Hubble distance equals HubbleDISTANCE (Mpc).</summary>
        public double RedshiftAtHubbleDistance(double HubbleDISTANCE)
            {
            return RootFinder.BracketingWithNevilleRootFinding(HubbleDistance, HubbleDISTANCE, 0.1, 1.0);
            }

        /// <summary>Redshift at luminosity distance Dl (Mpc).</summary>
        public double RedshiftAtLuminosityDistance(double LuminosityDistance)
            {
            // The this. prefix picks the method, which the parameter of the same name hides.
            return RootFinder.BracketingWithNevilleRootFinding(this.LuminosityDistance, LuminosityDistance, 0.1, 1.0);
            }

        /// <summary>Redshift at comoving volume (Mpc^3).</summary>
        public double RedshiftAtComovVolume(double ComovVolume)
            {
            return RootFinder.BracketingWithNevilleRootFinding(this.ComovVolume, ComovVolume, 0.1, 1.0);
            }

        /// <summary>Redshift at transverse comoving distance (Mpc).</summary>
        public double RedshiftAtComovDistTransverse(double ComovDistTransverse)
            {
            return RootFinder.BracketingWithNevilleRootFinding(this.ComovDistTransverse, ComovDistTransverse, 0.1, 1.0);
            }

        /// <summary>Redshift at line-of-sight comoving distance from z = 0 (Mpc).</summary>
        public double RedshiftAtComovDistLineOfSight(double ComovDistLineOfSight)
            {
            // The method takes two bounds, so the lambda fixes the lower one at z = 0.
            return RootFinder.BracketingWithNevilleRootFinding(delegate(double z) { return this.ComovDistLineOfSight(0.0, z); }, ComovDistLineOfSight, 0.1, 1.0);
            }

        /// <summary>Redshift at which the universe had the age AgeOfUniverse (Gyr).</summary>
        public double RedshiftAtAgeOfUniverse(double AgeOfUniverse)
            {
            return RootFinder.BracketingWithNevilleRootFinding(this.AgeOfUniverse, AgeOfUniverse, 0.1, 1.0);
            }

        /// <summary>Redshift at look-back time (Gyr).</summary>
        public double RedshiftAtLookBackTime(double LookBackTime)
            {
            return RootFinder.BracketingWithNevilleRootFinding(this.LookBackTime, LookBackTime, 0.1, 1.0);
            }

        /// <summary>
        /// The two redshifts {z1, z2} at angular diameter distance Da (Mpc): D_A rises to a peak and falls again,
        /// so z1 lies before the peak and z2 after it. A value above the peak throws ApplicationException.
        /// </summary>
        public double[] RedshiftAtAngularDiamDist(double AngularDiamDist)
            {
            // The peak of D_A is where the slope ratio equals 1.
            double zPeak = RootFinder.BracketingWithNevilleRootFinding(SlopeRatioComovDistTransverse, 1.0, 0.1, 1.0);
            double DaPeak = AngularDiameterDist(zPeak);
            // Above the peak no redshift matches, and this check stops the two searches from
            // running without a root.
            if (AngularDiamDist > DaPeak)
                throw new ApplicationException("The angular diameter distance " + AngularDiamDist.ToString() +
                    " Mpc exceeds its maximum in this cosmology, " + DaPeak.ToString() + " Mpc at z = " + zPeak.ToString() + ".");
            // The lower root starts from [zPeak/2, zPeak] and the upper from [zPeak, 2 zPeak]. A
            // target equal to DaPeak returns zPeak twice.
            return new double[2] { RootFinder.BracketingWithNevilleRootFinding(AngularDiameterDist, AngularDiamDist, zPeak / 2.0, zPeak),
                RootFinder.BracketingWithNevilleRootFinding(AngularDiameterDist, AngularDiamDist, zPeak, 2.0 * zPeak) };
            }


        // ---------------------------
        // Table of all quantities
        // ---------------------------

        /// <summary>
        /// For each z of the grid of NumCell+1 values from zMin to zMax, the record
        /// {z, Dc, Dm, Da, Dl, ComovVolume, LookBackTime, AgeOfUniverse}.
        /// </summary>
        public IEnumerable GridAllCosmoQuantities(double zMin, double zMax, int NumCell)
            {
            // The iterator is lazy: each record is computed only when enumerated. Cell[0] holds
            // the redshift.
            foreach (double[] Cell in MyMathFunctions.Grid(zMin, zMax, NumCell, true, false))
                {
                double z = Cell[0];
                // The order of these eight values must match the TableDefinition of
                // fCosmoAllQuantities and its fill-row method.
                yield return new double[8] { z, ComovDistLineOfSight(0.0, z), ComovDistTransverse(z), AngularDiameterDist(z),
                    LuminosityDistance(z), ComovVolume(z), LookBackTime(z), AgeOfUniverse(z) };
                }
            }

        } /* end class CosmologicalFunctions */

} /* end namespace Cosmology */
