/*
 * Runs the SQL entry points two ways, with the fixed cosmology and with the same cosmology passed
 * in as free parameters, and compares them with reference figures that mostly sit at z = 1.
 * Forward results are fed back into the inverse functions, which must return z = 1. The
 * table-valued results are enumerated in full and unpacked through the fill-row methods into
 * SqlDouble arrays. Other tests cover null arguments, a bad cell count and a distance above the
 * peak.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using Xunit;
using Fixed = SQLCosmology.SQLCosmologicalFunctionsFixedParameters;
using Free = SQLCosmology.SQLCosmologicalFunctionsFreeParameters;

namespace SQLCosmology.Tests
{
    /// <summary>
    /// The SQL functions called as SQL Server calls them, against figures computed independently (scipy quad).
    /// Free-parameter calls use the fixed cosmology unless they say otherwise.
    /// </summary>
    public class CosmologyTests
    {
        /// <summary>
        /// M + L + R = 0.2739 + 0.7260 + 0.0001 = 1.0, so the free calls get a flat cosmology. Each
        /// Fixed/Free pair of assertions expects the same figure from these parameters.
        /// </summary>
        const double M = 0.2739, L = 0.7260, R = 0.0001, W = -1.0, H = 0.705;
        static readonly SqlDouble One = new SqlDouble(1.0), Null = SqlDouble.Null;

        /// <summary>
        /// The tolerance is relative: with the default 1e-5, an expected 3332.437 accepts any value
        /// within ±0.0333. An expected 0 would need an exact match.
        /// </summary>
        static void Near(double expected, SqlDouble actual, double relative = 1e-5)
        {
            Assert.False(actual.IsNull);
            Assert.True(Math.Abs(actual.Value - expected) <= relative * Math.Abs(expected), $"expected {expected}, got {actual.Value}");
        }

        /// <summary>
        /// Walking the whole table here means errors raised while rows are produced surface inside
        /// this call. The Throws tests rely on that.
        /// </summary>
        static List<SqlDouble[]> Rows(IEnumerable table, Func<object, SqlDouble[]> fillRow)
        {
            var rows = new List<SqlDouble[]>();
            foreach (object item in table) rows.Add(fillRow(item));
            return rows;
        }

        /// <summary>
        /// Unpacks one row in the order z, Dc, Dm, Da, Dl, volume, look-back time, age. The
        /// expected array in TableOfAllQuantities uses the same order.
        /// </summary>
        static SqlDouble[] FixedQuantities(object item)
        {
            Fixed.FillRowGridAllCosmoQuantitiesIEnumerable(item, out var z, out var dc, out var dm, out var da, out var dl, out var v, out var lbt, out var age);
            return new[] { z, dc, dm, da, dl, v, lbt, age };
        }

        static SqlDouble[] FreeQuantities(object item)
        {
            Free.FillRowGridAllCosmoQuantitiesIEnumerable(item, out var z, out var dc, out var dm, out var da, out var dl, out var v, out var lbt, out var age);
            return new[] { z, dc, dm, da, dl, v, lbt, age };
        }

        static SqlDouble[] FixedRedshifts(object item)
        {
            Fixed.FillRowRedshiftAtAngularDiamDist(item, out var z1, out var z2);
            return new[] { z1, z2 };
        }

        static SqlDouble[] FreeRedshifts(object item)
        {
            Free.FillRowRedshiftAtAngularDiamDist(item, out var z1, out var z2);
            return new[] { z1, z2 };
        }

        [Fact]
        public void DistancesAtRedshiftOne()
        {
            // The cosmology is flat, so Dm equals Dc. From that, Da = 3332.437 / 2 ≈ 1666.218 and
            // Dl = 2 × 3332.437 ≈ 6664.874.
            Near(3332.437, Fixed.ComovDistLineOfSight(One));
            Near(3332.437, Free.ComovDistLineOfSight(One, M, L, R, W, H));
            Near(3332.437, Fixed.ComovDistLineOfSightInterval(0.0, One));
            Near(3332.437, Free.ComovDistLineOfSightInterval(0.0, One, M, L, R, W, H));
            Near(3332.437, Fixed.ComovDistTransverse(One));
            Near(3332.437, Free.ComovDistTransverse(One, M, L, R, W, H));
            Near(1666.218, Fixed.AngularDiameterDist(One));
            Near(1666.218, Free.AngularDiameterDist(One, M, L, R, W, H));
            Near(6664.874, Fixed.LuminosityDistance(One));
            Near(6664.874, Free.LuminosityDistance(One, M, L, R, W, H));
            Near(2489.026, Fixed.HubbleDistance(One));
            Near(2489.026, Free.HubbleDistance(One, M, L, R, W, H));
        }

        [Fact]
        public void TimesAtRedshiftOne()
        {
            // The figures fit together: look-back time to z = 1 plus age at z = 1 is 7.768442 +
            // 5.938334 = 13.706776, the age at z = 0 checked below.
            Near(8.118117, Fixed.HubbleTime(One));
            Near(8.118117, Free.HubbleTime(One, M, L, R, W, H));
            Near(7.768442, Fixed.LookBackTime(One));
            Near(7.768442, Free.LookBackTime(One, M, L, R, W, H));
            Near(5.938334, Fixed.AgeOfUniverse(One));
            Near(13.706776, Free.AgeOfUniverse(0.0, M, L, R, W, H));
            Near(5.317654, Fixed.TimeInterval(0.5, 2.0));
            Near(5.317654, Free.TimeInterval(0.5, 2.0, M, L, R, W, H));
        }

        [Fact]
        public void ComovingVolumeFlatAndOpen()
        {
            // Flat volume is 4π/3 Dm³: 4.18879 × 3332.437³ ≈ 1.550e11. ComovVolumeAtLumDist first
            // inverts Dl = 6664.874 back to z = 1.
            Near(1.550152e11, Fixed.ComovVolume(One));
            Near(1.550152e11, Free.ComovVolume(One, M, L, R, W, H));
            Near(1.550152e11, Fixed.ComovVolumeAtLumDist(6664.874));
            Near(1.550152e11, Free.ComovVolumeAtLumDist(6664.874, M, L, R, W, H));
            // open universe: the curved formulas of D_M and the volume
            Near(2936.147, Free.ComovDistTransverse(One, 0.3, 0.0, 0.0, -1.0, 0.7));
            // OmegaM = 0.3 with no dark energy or radiation gives OmegaK = 0.7, so the sinh and
            // asinh branches are used.
            Near(9.708851e10, Free.ComovVolume(One, 0.3, 0.0, 0.0, -1.0, 0.7));
        }

        [Fact]
        public void RedshiftBackFromEachKindOfValue()
        {
            // Each inverse takes a forward value from the tests above and must land back on z = 1.
            // The open-universe line uses the open Dm figure.
            Near(1.0, Fixed.RedshiftAtHubbleTime(8.118117));
            Near(1.0, Free.RedshiftAtHubbleTime(8.118117, M, L, R, W, H));
            Near(1.0, Fixed.RedshiftAtHubbleDistance(2489.026));
            Near(1.0, Free.RedshiftAtHubbleDistance(2489.026, M, L, R, W, H));
            Near(1.0, Fixed.RedshiftAtLuminosityDistance(6664.874));
            Near(1.0, Free.RedshiftAtLuminosityDistance(6664.874, M, L, R, W, H));
            Near(1.0, Fixed.RedshiftAtComovVolume(1.550152e11));
            Near(1.0, Free.RedshiftAtComovVolume(1.550152e11, M, L, R, W, H));
            Near(1.0, Fixed.RedshiftAtComovDistTransverse(3332.437));
            Near(1.0, Free.RedshiftAtComovDistTransverse(2936.147, 0.3, 0.0, 0.0, -1.0, 0.7));
            Near(1.0, Fixed.RedshiftAtComovDistLineOfSight(3332.437));
            Near(1.0, Free.RedshiftAtComovDistLineOfSight(3332.437, M, L, R, W, H));
            Near(1.0, Fixed.RedshiftAtAgeOfUniverse(5.938334));
            Near(1.0, Free.RedshiftAtAgeOfUniverse(5.938334, M, L, R, W, H));
            Near(1.0, Fixed.RedshiftAtLookBackTime(7.768442));
            Near(1.0, Free.RedshiftAtLookBackTime(7.768442, M, L, R, W, H));
        }

        [Fact]
        public void TwoRedshiftsFromAngularDiameterDistance()
        {
            // A single row is expected, holding z1 and z2. z1 must be 1, and z2 must lie above
            // 1.6382 and give back the same Da.
            foreach (var row in new[] { Rows(Fixed.RedshiftAtAngularDiamDist(1666.218), FixedRedshifts),
                                        Rows(Free.RedshiftAtAngularDiamDist(1666.218, M, L, R, W, H), FreeRedshifts) })
            {
                Assert.Single(row);
                Near(1.0, row[0][0]);
                Assert.True(row[0][1].Value > 1.6382);
                Near(1666.218, Fixed.AngularDiameterDist(row[0][1]));
            }
            // the second redshift lies on the falling side of Da, where the bracket must keep its lower value
            var falling = Rows(Fixed.RedshiftAtAngularDiamDist(1600.0), FixedRedshifts);
            Near(1600.0, Fixed.AngularDiameterDist(falling[0][1]));
            Assert.True(falling[0][1].Value > 1.6382);
        }

        [Fact]
        public void AngularDiameterDistanceAboveThePeakThrows()
        {
            // 1800 Mpc is above the peak, so the exception is expected, and its message must
            // include the peak distance, which begins 1771.77.
            var e = Assert.Throws<ApplicationException>(() => Rows(Fixed.RedshiftAtAngularDiamDist(1800.0), FixedRedshifts));
            Assert.Contains("1771.77", e.Message);
            Assert.Throws<ApplicationException>(() => Rows(Free.RedshiftAtAngularDiamDist(1800.0, M, L, R, W, H), FreeRedshifts));
        }

        [Fact]
        public void DistanceBetweenTwoObjectsAtRightAngles()
        {
            // Two objects at the same distance D and 90° apart are √2 D apart: √2 × 3332.437 ≈
            // 4712.8 Mpc.
            double expected = Math.Sqrt(2.0) * 3332.437;
            Near(expected, Fixed.ComovDistBetween2objects(One, One, Math.PI / 2));
            Near(expected, Free.ComovDistBetween2objects(One, One, Math.PI / 2, M, L, R, W, H));
            Near(expected, Fixed.ComovDistBetween2objectsRaDec(One, 0.0, 0.0, One, 90.0, 0.0));
            // The pairs run from the equator to the pole at the same RA, and use non-unit vectors
            // (0,0,2) and (0,3,0). In both, only the direction counts toward the right angle.
            Near(expected, Free.ComovDistBetween2objectsRaDec(One, 10.0, 0.0, One, 10.0, 90.0, M, L, R, W, H));
            Near(expected, Fixed.ComovDistBetween2objectsXyz(One, 1.0, 0.0, 0.0, One, 0.0, 1.0, 0.0));
            Near(expected, Free.ComovDistBetween2objectsXyz(One, 0.0, 0.0, 2.0, One, 0.0, 3.0, 0.0, M, L, R, W, H));
            Near(Math.PI / 2, Fixed.AngularSeparationRaDec(0.0, 0.0, 90.0, 0.0));
            Near(Math.PI / 2, Free.AngularSeparationXyz(1.0, 0.0, 0.0, 0.0, 0.0, 5.0));
        }

        [Fact]
        public void AbsoluteMagnitude()
        {
            // 5 log10(6664.874) ≈ 19.119, so the expected value is 20 − 19.119 − 25 ≈ −24.119,
            // with no K term.
            double expected = 20.0 - 5.0 * Math.Log10(6664.874) - 25.0;
            Near(expected, Fixed.AbsMagFromLumDist(20.0, 6664.874));
            Near(expected, Free.AbsMagFromLumDist(20.0, 6664.874));
            Near(expected, Fixed.AbsMag(20.0, One));
            Near(expected, Free.AbsMag(20.0, One, M, L, R, W, H));
        }

        [Fact]
        public void TableOfAllQuantities()
        {
            var expected = new[] { 1.0, 3332.437, 3332.437, 1666.218, 6664.874, 1.550152e11, 7.768442, 5.938334 };
            var culture = CultureInfo.CurrentCulture;
            // Switching culture checks that the numbers do not change with the decimal separator.
            // The finally block restores it so other tests see the original culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");   // a server whose decimal separator is a comma
            try
            {
                foreach (var rows in new[] { Rows(Fixed.GridAllCosmoQuantitiesIEnumerable(0.0, 2.0, 2), FixedQuantities),
                                             Rows(Free.GridAllCosmoQuantitiesIEnumerable(0.0, 2.0, 2, M, L, R, W, H), FreeQuantities) })
                {
                    // Two cells from 0 to 2 give three rows, at z = 0, 1 and 2. The middle row
                    // must repeat the z = 1 figures, and the first row's age is the present age.
                    Assert.Equal(3, rows.Count);
                    Assert.Equal(0.0, rows[0][0].Value);
                    Near(13.706776, rows[0][7]);
                    Assert.Equal(2.0, rows[2][0].Value);
                    for (int i = 0; i < 8; i++) Near(expected[i], rows[1][i]);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void NullArgumentGivesNull()
        {
            // Scalars given a null argument return null. The table functions instead yield one row
            // whose every column is null.
            Assert.True(Fixed.LuminosityDistance(Null).IsNull);
            Assert.True(Fixed.TimeInterval(One, Null).IsNull);
            Assert.True(Free.RedshiftAtAgeOfUniverse(Null, M, L, R, W, H).IsNull);
            Assert.True(Free.AbsMagFromLumDist(20.0, Null).IsNull);
            foreach (var row in new[] { Rows(Fixed.RedshiftAtAngularDiamDist(Null), FixedRedshifts)[0],
                                        Rows(Free.RedshiftAtAngularDiamDist(Null, M, L, R, W, H), FreeRedshifts)[0],
                                        Rows(Fixed.GridAllCosmoQuantitiesIEnumerable(Null, 2.0, 2), FixedQuantities)[0],
                                        Rows(Free.GridAllCosmoQuantitiesIEnumerable(0.0, Null, 2, M, L, R, W, H), FreeQuantities)[0] })
                Assert.All(row, value => Assert.True(value.IsNull));
        }

        [Fact]
        public void GridWithNoCellThrows()
        {
            // Assert.Throws matches the exact type, so these pass only when the thrown exception
            // is System.Exception itself, not a subclass.
            Assert.Throws<Exception>(() => Rows(Fixed.GridAllCosmoQuantitiesIEnumerable(0.0, 2.0, 0), FixedQuantities));
            Assert.Throws<Exception>(() => Rows(Free.GridAllCosmoQuantitiesIEnumerable(0.0, 2.0, 0, M, L, R, W, H), FreeQuantities));
        }
    }
}
