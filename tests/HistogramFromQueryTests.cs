/*
 * Builds a throwaway SQLite file of five weighted 2-D points and serves it through
 * SqlServerStandIn so System.Data.SqlClient can query it. It then checks the tables MathFunctions
 * returns for histograms over a 2x2 grid on [0, 2]². xUnit makes a new instance per test, so each
 * test gets its own database file and server from the constructor and loses both in Dispose. As
 * the assertions read the returned table, each row is one cell: columns 0 and 1 hold the cell
 * midpoints, column 2 the weight fraction and column 3 the raw count.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Mathematics;
using Microsoft.Data.Sqlite;
using Stubs;
using Xunit;

namespace SQLCosmology.Tests
{
    /// <summary>
    /// The histograms from a query, read through System.Data.SqlClient from the SQL Server stand-in over a SQLite database.
    /// </summary>
    public class HistogramFromQueryTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID name per instance keeps tests from sharing or clashing over one file.
        /// </summary>
        readonly string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        readonly SqlServerStandIn server;
        readonly string connectionString;
        readonly MathFunctions math = new MathFunctions();

        public HistogramFromQueryTests()
        {
            // The using block closes this SQLite connection before the server opens the same file.
            using (var sqlite = new SqliteConnection("Data Source=" + database))
            {
                sqlite.Open();
                // The point (2, 2) sits on the upper edge of the grid, so it shows whether the
                // last cell's upper bound is open or closed; w becomes the weight whenever a query
                // returns it.
                using var command = new SqliteCommand(
                    "CREATE TABLE points (x REAL, y REAL, w REAL);" +
                    "INSERT INTO points VALUES (0.5, 0.5, 2), (0.5, 1.5, 1), (1.5, 1.5, 1), (1.5, 1.5, 1), (2, 2, 5);", sqlite);
                command.ExecuteNonQuery();
            }
            // The connection string below takes the port from server.Port rather than from a fixed
            // number.
            server = new SqlServerStandIn(0, database);
            connectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=test;Password=test;";
        }

        public void Dispose()
        {
            server.Dispose();
            // Pooled SQLite connections can keep the file open, so the pools are cleared before
            // the delete, and the server is disposed first so it stops using the file.
            SqliteConnection.ClearAllPools();
            File.Delete(database);
        }

        static double[] Column(double[,] table, int column)
        {
            // Rounding to 12 decimals lets sums such as 2/5 compare exactly with the literals.
            return Enumerable.Range(0, table.GetLength(0)).Select(i => Math.Round(table[i, column], 12)).ToArray();
        }

        [Fact]
        public void HistogramFromQueryWithoutAndWithWeights()
        {
            // With the last argument true, (2, 2) falls outside and four points count: the cells
            // get 1, 1, 0 and 2, so the fractions are 1/4, 1/4, 0 and 2/4. The rows run with y
            // varying fastest.
            double[,] counted = math.HistogramNDimFromQuery(connectionString, "SELECT x, y FROM points", 2, "0 0", "2 2", "2 2", true);
            Assert.Equal(new[] { 0.5, 0.5, 1.5, 1.5 }, Column(counted, 0));
            Assert.Equal(new[] { 0.5, 1.5, 0.5, 1.5 }, Column(counted, 1));
            Assert.Equal(new[] { 0.25, 0.25, 0.0, 0.5 }, Column(counted, 2));
            Assert.Equal(new[] { 1.0, 1.0, 0.0, 2.0 }, Column(counted, 3));

            // The third column becomes the weight: cell weights 2, 1, 0 and 1 + 1 over a total of
            // 5 give 0.4, 0.2, 0 and 0.4, while column 3 still counts points.
            double[,] weighted = math.HistogramNDimFromQuery(connectionString, "SELECT x, y, w FROM points", 2, "0 0", "2 2", "2 2", true);
            Assert.Equal(new[] { 0.4, 0.2, 0.0, 0.4 }, Column(weighted, 2));
            Assert.Equal(new[] { 1.0, 1.0, 0.0, 2.0 }, Column(weighted, 3));

            // A query with no rows still yields all four cells, each with count zero.
            double[,] none = math.HistogramNDimFromQuery(connectionString, "SELECT x, y, w FROM points WHERE x > 9", 2, "0 0", "2 2", "2 2", true);
            Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, Column(none, 3));
        }

        [Fact]
        public void HistogramFromAConnectionAndCommand()
        {
            using var connection = new SqlConnection(connectionString);
            using var command = new SqlCommand("SELECT x, y, w FROM points", connection);
            // With false the upper edge is closed, so (2, 2) joins the last cell: weights 2, 1, 0
            // and 1 + 1 + 5 over 10 give 0.2, 0.1, 0 and 0.7, with three points there.
            double[,] table = math.HistogramNDim(2, connection, command, "0 0", "2 2", "2 2", false, 4);
            Assert.Equal(new[] { 0.2, 0.1, 0.0, 0.7 }, Column(table, 2));
            Assert.Equal(new[] { 1.0, 1.0, 0.0, 3.0 }, Column(table, 3));

            using var empty = new SqlConnection(connectionString);
            // This query returns only x and y, so the points go unweighted; it still yields four
            // cells with zero counts.
            using var noRows = new SqlCommand("SELECT x, y FROM points WHERE x > 9", empty);
            Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, Column(math.HistogramNDim(2, empty, noRows, "0 0", "2 2", "2 2", false, 4), 3));
        }

        [Fact]
        public void MoreColumnsThanDimensionPlusOneThrows()
        {
            // With dimension 2 the query may return the two coordinates plus one weight, so a
            // fourth column throws.
            var e = Assert.Throws<Exception>(() => math.HistogramNDimFromQuery(connectionString, "SELECT x, y, w, w FROM points", 2, "0 0", "2 2", "2 2", true));
            Assert.Contains("Incorrect number of columns", e.Message);
        }
    }
}
