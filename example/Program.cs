/*
 * Finds the public static method on the two function classes whose SqlFunction attribute name
 * equals the first argument, converts the other arguments to its parameter types and invokes it. A
 * scalar result is printed as is. For a table-valued result, the column names are printed first,
 * then each enumerated item is passed through the fill-row method and its outputs are printed as
 * one line. Exit code 1 means an unknown name or an exception.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.SqlServer.Server;

namespace SQLCosmology.Example
{
    /// <summary>
    /// Stands in for SQL Server: calls one of the library's SQL functions by its SQL name, as <c>SELECT dbo.NAME(...)</c> would,
    /// and prints its value, or for a table-valued function one line per row under the column names.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// <c>dotnet run --project example -- NAME ARGUMENT...</c>; the word NULL passes a SQL NULL.
        /// </summary>
        public static int Main(string[] args)
        {
            // With the invariant culture, double.Parse and the printed values use a dot as the
            // decimal separator on any machine locale.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            MethodInfo function = new[] { typeof(SQLCosmologicalFunctionsFixedParameters), typeof(SQLCosmologicalFunctionsFreeParameters) }
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(method => args.Length > 0 && method.GetCustomAttribute<SqlFunctionAttribute>()?.Name == args[0]);
            if (function == null)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <SQL function name, e.g. fCosmfDl> <argument>... (NULL for a SQL NULL)");
                return 1;
            }
            ParameterInfo[] parameters = function.GetParameters();
            object[] arguments = new object[parameters.Length];
            // Missing trailing arguments stay null and extra ones are ignored.
            for (int i = 0; i < parameters.Length && i + 1 < args.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (type == typeof(SqlDouble))
                    arguments[i] = args[i + 1] == "NULL" ? SqlDouble.Null : new SqlDouble(double.Parse(args[i + 1]));
                else
                    arguments[i] = Convert.ChangeType(args[i + 1], type);
            }
            try
            {
                // DoNotWrapExceptions lets the function's own exception reach the catch, so its
                // message is printed instead of a TargetInvocationException's.
                object result = function.Invoke(null, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                SqlFunctionAttribute attribute = function.GetCustomAttribute<SqlFunctionAttribute>();
                if (attribute.FillRowMethodName == null)
                {
                    Console.WriteLine(result);
                    return 0;
                }
                // Takes the first word of each comma-separated column, so "z float, d float"
                // prints "z" and "d" separated by a tab.
                Console.WriteLine(string.Join("\t", attribute.TableDefinition.Split(',').Select(column => column.Trim().Split(' ')[0])));
                MethodInfo fillRow = function.DeclaringType.GetMethod(attribute.FillRowMethodName);
                foreach (object item in (IEnumerable)result)
                {
                    // Slot 0 holds the item. The other slots are filled by the fill-row method's
                    // out parameters during Invoke.
                    object[] row = new object[fillRow.GetParameters().Length];
                    row[0] = item;
                    fillRow.Invoke(null, row);
                    Console.WriteLine(string.Join("\t", row.Skip(1)));
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
