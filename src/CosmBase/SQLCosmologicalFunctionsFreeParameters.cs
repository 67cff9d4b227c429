using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;
using System.Collections;

namespace SQLCosmology
{
    /// <summary>
    /// SQL Server CLR entry points. Each call receives the cosmology (OmegaM, OmegaL, OmegaR, w_0,
    /// h_0) as plain doubles and builds a fresh CosmologicalFunctions with the tolerances below, so
    /// no state carries between calls or rows. A NULL SqlDouble argument returns SQL NULL. The
    /// cosmological parameters are double, so no NULL check applies to them here.
    /// </summary>
    public class SQLCosmologicalFunctionsFreeParameters 
    {
        #region User Defined Scalar Functions for SQL Database with free parameters 

		/// <summary>
		/// Every instance built in this class shares these tolerances. Changing them changes the
		/// results of all the functions, which SQL Server is told are deterministic.
		/// </summary>
		public const Double TOL_Romberg=1.0E-9;
		/// <summary>
		/// Passed to Romberg as its first constructor argument, ahead of its tolerance.
		/// </summary>
		public const int N_1_Romberg=5;
		public const Double TOL_BracketingWithNeville=1.0E-9;
		/// <summary>
		/// These three and the tolerance above go to BracketingWithNeville in the order expansion
		/// factor, vertices, tolerance, iterations.
		/// </summary>
		public const Double ExpansionFactor_BracketingWithNeville=10.0;
		public const int NumVertices_BracketingWithNeville=5;
		public const int MAXIT_BracketingWithNeville=5000;

		/// <summary>
		/// fCosmoZfromTh inverts fCosmoHubbleTime; the argument is in Gyr. IsDeterministic holds
		/// because the result depends only on the arguments, with no data access. IsPrecise is
		/// false because the result is floating point.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromTh",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtHubbleTime(SqlDouble HubbleTIME, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the Hubble Time (HubbleTIME), in a flat Universe
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
			//It is only applicable to flat universe with cosmological constant and curvature is zero.
            SqlDouble outRedshift;
			try
			{
				// The explicit (double) cast below throws SqlNullValueException on a NULL
				// SqlDouble, so this check must come first.
				if(HubbleTIME.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					// The curvature is derived inside the constructor from these densities, so
					// non-flat values are accepted.
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtHubbleTime((double)HubbleTIME);	
				}
			}
			catch
			{
				// A bare throw rethrows with the original stack trace, so the caller sees the
				// inner cause, for example a root-finder failure.
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// fCosmoZfromDh inverts fCosmoHubbleDistance; the argument is in Mpc.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromDh",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtHubbleDistance(SqlDouble HubbleDISTANCE, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the Hubble Distance (HubbleDISTANCE), in a flat Universe
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
			//It is only applicable to flat universe with cosmological constant and curvature is zero.
            SqlDouble outRedshift;
			try
			{
				if(HubbleDISTANCE.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtHubbleDistance((double)HubbleDISTANCE);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// fCosmoZfromDl inverts fCosmoDl; the argument is in Mpc.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromDl",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtLuminosityDistance(SqlDouble LuminosityDistance, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the Luminosity Distance, in a flat Universe
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
            SqlDouble outRedshift;
			try
			{
				if(LuminosityDistance.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtLuminosityDistance((double)LuminosityDistance);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// Two steps: the redshift is found from Dl (Mpc), then the comoving volume there (Mpc^3).
		/// An exception from either step reaches the caller.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoComovVolumeFromDl",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovVolumeAtLumDist(SqlDouble LuminosityDistance, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Comoving Volume at the Luminosity Distance, in a flat Universe
            SqlDouble outComovVolume;
			try
			{
				if(LuminosityDistance.IsNull)
					outComovVolume= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovVolume=cFree.ComovVolumeAtLumDist((double)LuminosityDistance);	
				}
			}
			catch
			{
				throw;
			}
			return outComovVolume;
		}

		/// <summary>
		/// fCosmoZfromComovVolume inverts fCosmoComovingVolume; the argument is in Mpc^3.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromComovVolume",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtComovVolume(SqlDouble ComovVolume, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the Comoving Volume, in a flat Universe
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
            SqlDouble outRedshift;
			try
			{
				if(ComovVolume.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtComovVolume((double)ComovVolume);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// SQL Server calls this for each element the enumerable yields. The out parameters must
		/// follow the TableDefinition column order, z1 then z2. An element is SqlDouble[] only for
		/// the NULL-input row. Otherwise it is the double[] from
		/// CosmologicalFunctions.RedshiftAtAngularDiamDist, converted implicitly.
		/// </summary>
		public static void FillRowRedshiftAtAngularDiamDist(Object item, out SqlDouble z1, out SqlDouble z2)
		{
			//This is the fill row function for RedshiftAtAngularDiamDist.
			//This function defines the column names and data types of the Table returned by RedshiftAtAngularDiamDist.
			//It is called automatically for each item in the IEnumerable returned by RedshiftAtAngularDiamDist.
			//item is an array of the same type that returned by RedshiftAtAngularDiamDist 
			if(item is SqlDouble[])
			{
				SqlDouble[] nullData=(SqlDouble[])item;
				z1=nullData[0];
				z2=nullData[1];
				return;
			}
			// Any element type other than the two handled here throws InvalidCastException at this
			// cast.
			double[] data=(double[])item;
			//Convert each element into a SqlDouble
			z1=data[0];
			z2=data[1];
		}


		/// <summary>
		/// fCosmoZfromDa is table valued: one row holding the redshift below the Da peak (z1) and
		/// the one above it (z2).
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromDa",
		  FillRowMethodName="FillRowRedshiftAtAngularDiamDist",
		  TableDefinition="z1 float, z2 float",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static IEnumerable RedshiftAtAngularDiamDist(SqlDouble AngularDiamDist, double OmegaM, double OmegaL,double OmegaR, double w_0, double h_0)
		{
			//Calculates the two redshift at the Angular Diameter Distance, in a flat Universe
			//The angular diameter distance (Da) can be either maximum or minimum. 
			//The function is designed to find solution for both cases and returns an Array with two quantities
			//It is only applicable to flat universe with curvature is zero.
			ArrayList listRedshiftsAtAngularDiamDist =  new ArrayList(1);
			// The list always ends with one element, either a NULL pair or the pair of roots. A
			// distance above the peak throws ApplicationException instead, and no row is produced.
			try
			{
				if(AngularDiamDist.IsNull)
                    listRedshiftsAtAngularDiamDist.Add(new SqlDouble[] { SqlDouble.Null, SqlDouble.Null });
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					// The double[2] goes in as a single element, so it becomes one row of two
					// columns, not two rows.
					listRedshiftsAtAngularDiamDist.Add(cFree.RedshiftAtAngularDiamDist((double)AngularDiamDist));	
				}
			}
			catch
			{
				throw;
			}
			return listRedshiftsAtAngularDiamDist;
		}


		/// <summary>
		/// fCosmoZfromDm inverts fCosmoDm; the argument is in Mpc.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromDm",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtComovDistTransverse(SqlDouble ComovDistTransverse, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the Transverse Comoving Distance, in a flat Universe
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
            SqlDouble outRedshift;
			try
			{
				if(ComovDistTransverse.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtComovDistTransverse((double)ComovDistTransverse);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// fCosmoZfromDc inverts fCosmoDc. The argument is measured from z = 0, in Mpc.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoZfromDc",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtComovDistLineOfSight(SqlDouble ComovDistLineOfSight, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the Comoving Line-Of-Sight Distance, in a flat Universe
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
            SqlDouble outRedshift;
			try
			{
				if(ComovDistLineOfSight.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
							(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtComovDistLineOfSight((double)ComovDistLineOfSight);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// Inverts fCosmoAgeOfUniverse; the argument is the age in Gyr.
		/// </summary>
		[SqlFunction(
		  Name="fCosmZfromAgeOfUniverse",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtAgeOfUniverse(SqlDouble AgeOfUniverse, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the age of the universe, in a flat Universe			
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
            SqlDouble outRedshift;
			try
			{
				if(AgeOfUniverse.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtAgeOfUniverse((double)AgeOfUniverse);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}
    
    
    		/// <summary>
    		/// Inverts fCosmoLookBackTime; the argument is in Gyr back from z = 0.
    		/// </summary>
    		[SqlFunction(
		  Name="fCosmZfromLookBackTime",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble RedshiftAtLookBackTime(SqlDouble LookBackTime, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the redshift at the look-back time, in a flat Universe			
			//It employs a Bracketing Method following with a Exact numerical estimation based on Brent's algorithm
            SqlDouble outRedshift;
			try
			{
				if(LookBackTime.IsNull)
					outRedshift= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outRedshift=cFree.RedshiftAtLookBackTime((double)LookBackTime);	
				}
			}
			catch
			{
				throw;
			}
			return outRedshift;
		}


		/// <summary>
		/// fCosmoLookBackTime is the Gyr elapsed between z = 0 and z.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoLookBackTime",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble LookBackTime(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the look-back time at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outLookBackTime;
			try
			{
				if(z.IsNull)
					outLookBackTime= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outLookBackTime=cFree.LookBackTime((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outLookBackTime;
		}


		/// <summary>
		/// fCosmoTimeInterval is the Gyr elapsed between two redshifts. Either bound being NULL
		/// gives NULL.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoTimeInterval",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble TimeInterval(SqlDouble zMin, SqlDouble zMax, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the time interval between two redshift points: zMin and zMax
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outTimeInterval;
			try
			{
				if(zMin.IsNull || zMax.IsNull)
					outTimeInterval= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions 
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outTimeInterval=cFree.TimeInterval((double)zMin,(double)zMax);
				}
			}
			catch
			{
				throw;
			}
			return outTimeInterval;
		}


		/// <summary>
		/// fCosmoAgeOfUniverse is the age in Gyr at redshift z, integrated out to infinite
		/// redshift.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoAgeOfUniverse",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble AgeOfUniverse(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the age of the universe at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outAgeOfUniverse;
			try
			{
				if(z.IsNull)
					outAgeOfUniverse= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outAgeOfUniverse=cFree.AgeOfUniverse((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outAgeOfUniverse;
		}


		/// <summary>
		/// fCosmoHubbleDistance is c/H(z) in Mpc. At z = 0 it equals 299792.458 / (100 h_0).
		/// </summary>
		[SqlFunction(
		  Name="fCosmoHubbleDistance",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble HubbleDistance(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Hubble Distance at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outHubbleDist;
			try
			{
				if(z.IsNull)
					outHubbleDist= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outHubbleDist=cFree.HubbleDistance((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outHubbleDist;
		}


		/// <summary>
		/// fCosmoHubbleTime is 1/H(z) in Gyr. At z = 0 it equals 977.7922 / (100 h_0).
		/// </summary>
		[SqlFunction(
		  Name="fCosmoHubbleTime",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble HubbleTime(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Hubble Time at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outHubbleTime;
			try
			{
				if(z.IsNull)
					outHubbleTime= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outHubbleTime=cFree.HubbleTime((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outHubbleTime;
		}


		/// <summary>
		/// fCosmoDl is the luminosity distance in Mpc, (1+z) times the transverse comoving
		/// distance.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoDl",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble LuminosityDistance(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Luminosity Distance at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outLuminosityDist;
			try
			{
				if(z.IsNull)
					outLuminosityDist= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outLuminosityDist=cFree.LuminosityDistance((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outLuminosityDist;
		}
  
  
  
 		/// <summary>
 		/// fCosmoDc is the line-of-sight comoving distance from z = 0, in Mpc.
 		/// </summary>
 		[SqlFunction(
		  Name="fCosmoDc",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovDistLineOfSight(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the comoving distance between z=0 and z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovDistLineOfSight;
			try
			{
				if(z.IsNull)
					outComovDistLineOfSight= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovDistLineOfSight=cFree.ComovDistLineOfSight(0.0,(double)z);
				}
			}
			catch
			{
				throw;
			}
			return outComovDistLineOfSight;
		}

  
  
 		/// <summary>
 		/// fCosmoDcInterval is the line-of-sight comoving distance between Zmin and Zmax, in Mpc.
 		/// Either bound being NULL gives NULL.
 		/// </summary>
 		[SqlFunction(
		  Name="fCosmoDcInterval",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovDistLineOfSightInterval(SqlDouble Zmin, SqlDouble Zmax, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the comoving distance between Zmin and Zmax, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovDistLineOfSightInterval;
			try
			{
				if(Zmin.IsNull || Zmax.IsNull)
					outComovDistLineOfSightInterval= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovDistLineOfSightInterval=cFree.ComovDistLineOfSight((double)Zmin,(double)Zmax);
				}
			}
			catch
			{
				throw;
			}
			return outComovDistLineOfSightInterval;
		}

  
		/// <summary>
		/// fCosmoComovDist2ObjectsRaDec takes RA and DEC in degrees. A NULL in any of the six
		/// positional arguments gives NULL.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoComovDist2ObjectsRaDec",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovDistBetween2objectsRaDec(SqlDouble Redshift1, SqlDouble RA1, SqlDouble DEC1, SqlDouble Redshift2, SqlDouble RA2, SqlDouble DEC2, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the comoving distance between two objects, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovDistBetween2objects;
			try
			{
				if(Redshift1.IsNull || Redshift2.IsNull || RA1.IsNull || DEC1.IsNull ||
					RA2.IsNull || DEC2.IsNull)
					outComovDistBetween2objects= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovDistBetween2objects=
						cFree.ComovDistBetween2objectsRaDec
							((double)Redshift1,(double)RA1,(double)DEC1,
							(double)Redshift2,(double)RA2,(double)DEC2);
				}
			}
			catch
			{
				throw;
			}
			return outComovDistBetween2objects;
		}


		/// <summary>
		/// fCosmoComovDist2ObjectsXYZ takes the two directions as cartesian components. A NULL in
		/// any of the eight gives NULL.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoComovDist2ObjectsXYZ",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovDistBetween2objectsXyz(SqlDouble Redshift1, SqlDouble x1, SqlDouble y1, SqlDouble z1, SqlDouble Redshift2, SqlDouble x2, SqlDouble y2, SqlDouble z2, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the comoving distance between two objects, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovDistBetween2objects;
			try
			{
				if(Redshift1.IsNull || Redshift2.IsNull || x1.IsNull || y1.IsNull || z1.IsNull
					|| x2.IsNull || y2.IsNull || z2.IsNull)
					outComovDistBetween2objects= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovDistBetween2objects=
						cFree.ComovDistBetween2objectsXyz
						((double)Redshift1,(double)x1,(double)y1,(double)z1,
						(double)Redshift2,(double)x2,(double)y2,(double)z2);
				}
			}
			catch
			{
				throw;
			}
			return outComovDistBetween2objects;
		}



		/// <summary>
		/// fCosmoComovDist2Objects takes SeparationAngle in radians, as it reaches Math.Cos
		/// unchanged.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoComovDist2Objects",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovDistBetween2objects(SqlDouble Redshift1, SqlDouble Redshift2, SqlDouble SeparationAngle, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the comoving distance between two objects, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovDistBetween2objects;
			try
			{
				if(Redshift1.IsNull || Redshift2.IsNull || SeparationAngle.IsNull )
					outComovDistBetween2objects= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovDistBetween2objects=
						cFree.ComovDistBetween2objects
							((double)Redshift1,(double)Redshift2,(double)SeparationAngle);
				}
			}
			catch
			{
				throw;
			}
			return outComovDistBetween2objects;
		}


		/// <summary>
		/// fMathAngSepXYZ takes no cosmology, so only MathFunctions is needed.
		/// </summary>
		[SqlFunction(
		  Name="fMathAngSepXYZ",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false
		  )
		]
		public static SqlDouble AngularSeparationXyz(SqlDouble x1, SqlDouble y1, SqlDouble z1, SqlDouble x2, SqlDouble y2, SqlDouble z2)
		{
			//Calculates the angular separation, given the cartesian coordinates X,Y,Z of two objects
            SqlDouble outAngSep;
			try
			{
				if(x1.IsNull || y1.IsNull || z1.IsNull || x2.IsNull || y2.IsNull || z2.IsNull)
					outAngSep= SqlDouble.Null;
				else
				{
					Mathematics.MathFunctions mFree=new Mathematics.MathFunctions();
					outAngSep=mFree.AngularSeparationXyz((double)x1,(double)y1,(double)z1,
						(double)x2,(double)y2,(double)z2);
				}
			}
			catch
			{
				throw;
			}
			return outAngSep;
		}


		/// <summary>
		/// fMathAngSepRADEC takes RA and DEC in degrees, as the RaDec distance functions do.
		/// </summary>
		[SqlFunction(
		  Name="fMathAngSepRADEC",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false
		  )
		]
		public static SqlDouble AngularSeparationRaDec(SqlDouble RA_1, SqlDouble DEC_1, SqlDouble RA_2, SqlDouble DEC_2)
		{
			//Calculates the angular separation, given the RA and DEC coordinates of two objects
            SqlDouble outAngSep;
			try
			{
				if(RA_1.IsNull || DEC_1.IsNull || RA_2.IsNull || DEC_2.IsNull)
					outAngSep= SqlDouble.Null;
				else
				{
					Mathematics.MathFunctions mFree=new Mathematics.MathFunctions();
					outAngSep=mFree.AngularSeparationRaDec
						((double)RA_1,(double)DEC_1,(double)RA_2,(double)DEC_2);
				}
			}
			catch
			{
				throw;
			}
			return outAngSep;
		}

  
 		/// <summary>
 		/// fCosmoDm is the transverse comoving distance in Mpc; it equals fCosmoDc when the
 		/// curvature is zero.
 		/// </summary>
 		[SqlFunction(
		  Name="fCosmoDm",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovDistTransverse(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Transverse Comoving Distance at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovDistTransverse;
			try
			{
				if(z.IsNull)
					outComovDistTransverse= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
							(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovDistTransverse=cFree.ComovDistTransverse((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outComovDistTransverse;
		}

  
 		/// <summary>
 		/// fCosmoDa is the angular diameter distance in Mpc, D_M/(1+z).
 		/// </summary>
 		[SqlFunction(
		  Name="fCosmoDa",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble AngularDiameterDist(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Angular Diameter Distance at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outAngularDiameterDist;
			try
			{
				if(z.IsNull)
					outAngularDiameterDist= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outAngularDiameterDist=cFree.AngularDiameterDist((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outAngularDiameterDist;
		}

  
		/// <summary>
		/// fCosmoComovingVolume is the all-sky comoving volume out to z, in Mpc^3.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoComovingVolume",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble ComovVolume(SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			//Calculates the Comoving Volume at redshift z, in a flat Universe
			//Cosmological Constant and curvature could be zero in this argument list
            SqlDouble outComovVolume;
			try
			{
				if(z.IsNull)
					outComovVolume= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outComovVolume=cFree.ComovVolume((double)z);
				}
			}
			catch
			{
				throw;
			}
			return outComovVolume;
		}

    
  
  		/// <summary>
  		/// fCosmoAbsMagFromLumDist takes no cosmology arguments.
  		/// </summary>
  		[SqlFunction(
		  Name="fCosmoAbsMagFromLumDist",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble AbsMagFromLumDist(SqlDouble m, SqlDouble LuminosityDistance)
		{
			SqlDouble outAbsoluteMagnitude;
			try
			{
				if(LuminosityDistance.IsNull || m.IsNull)
					outAbsoluteMagnitude= SqlDouble.Null;
				else
				{
					// The parameterless constructor uses the fixed parameters. AbsMagFromLumDist
					// reads only m, Dl and K, so the cosmology does not affect this result.
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions();
					outAbsoluteMagnitude=
						cFree.AbsMagFromLumDist((double)m,(double)LuminosityDistance,0.0);
				}
			}
			catch
			{
				throw;
			}
			return outAbsoluteMagnitude;
		}

  
  
  		/// <summary>
  		/// fCosmoAbsMag finds Dl from z under the given cosmology, then applies the same formula
  		/// with a K-correction of 0.
  		/// </summary>
  		[SqlFunction(
		  Name="fCosmoAbsMag",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true, 
          IsPrecise=false  
		  )
		]
		public static SqlDouble AbsMag(SqlDouble m, SqlDouble z, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			SqlDouble outAbsoluteMagnitude;
			try
			{
				if(z.IsNull || m.IsNull)
					outAbsoluteMagnitude= SqlDouble.Null;
				else
				{
					Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
						(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
						TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
						NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
					outAbsoluteMagnitude=cFree.AbsMag((double)m,(double)z,0.0);
				}
			}
			catch
			{
				throw;
			}
			return outAbsoluteMagnitude;
		}


	
		/// <summary>
		/// This is the fill-row method for fCosmoAllQuantities. The out parameters must follow its
		/// TableDefinition order: z, Dc, Dm, Da, Dl, ComovingVolume, LookBackTime, AgeOfUniverse.
		/// </summary>
		public static void FillRowGridAllCosmoQuantitiesIEnumerable(
			Object item,  out SqlDouble z, out SqlDouble Dc, out SqlDouble Dm,
			out SqlDouble Da, out SqlDouble Dl, out SqlDouble ComVol,		
			out SqlDouble LookBackTime, out SqlDouble AgeOfUniverse)
		{
			//This is the fill row function for GridAllCosmoQuantitiesIEnumerable.
			//This function defines the column names and data types of the Table returned by GridAllCosmoQuantitiesIEnumerable.
			//It is called automatically for each item in the IEnumerable returned by GridAllCosmoQuantitiesIEnumerable.
			//item is an array of the same type that returned by GridAllCosmoQuantitiesIEnumerable 
			if(item is SqlDouble[])
			{
				SqlDouble[] nullData=(SqlDouble[])item;
				z=nullData[0];
				Dc=nullData[1];
				Dm=nullData[2];
				Da=nullData[3];
				Dl=nullData[4];
				ComVol=nullData[5];
				LookBackTime=nullData[6];
				AgeOfUniverse=nullData[7];
				return;
			}
			// Non-NULL rows arrive as double[8] from CosmologicalFunctions.GridAllCosmoQuantities.
			double[] data=(double[])item;
			//Convert each element into a SqlDouble
			z=data[0];
			Dc=data[1];
			Dm=data[2];
			Da=data[3];
			Dl=data[4];
			ComVol=data[5];
			LookBackTime=data[6];
			AgeOfUniverse=data[7];
		}


		/// <summary>
		/// fCosmoAllQuantities returns one row per grid point from zMin to zMax. NumCell is int,
		/// not SqlInt32, so it has no NULL check.
		/// </summary>
		[SqlFunction(
		  Name="fCosmoAllQuantities",
		  FillRowMethodName="FillRowGridAllCosmoQuantitiesIEnumerable",
		  TableDefinition="z float, Dc float, Dm float, Da float, Dl float, ComovingVolume float,"+
		  " LookBackTime float, AgeOfUniverse float",
		  DataAccess = DataAccessKind.None, 
		  SystemDataAccess = SystemDataAccessKind.None,
		  IsDeterministic=true,      
		  IsPrecise=false  
		)
		]
		public static IEnumerable GridAllCosmoQuantitiesIEnumerable(SqlDouble zMin, SqlDouble zMax, 
			int NumCell, double OmegaM, double OmegaL, double OmegaR, double w_0, double h_0)
		{
			// This is an iterator, so the construction and all the integration run only as SQL
			// Server reads rows. Errors therefore surface during the read, not at the call.
			if(!zMin.IsNull && !zMax.IsNull)
			{
				Cosmology.CosmologicalFunctions cFree=new Cosmology.CosmologicalFunctions
					(OmegaM,OmegaL,OmegaR,w_0,h_0,TOL_Romberg, N_1_Romberg,
					TOL_BracketingWithNeville, ExpansionFactor_BracketingWithNeville, 
					NumVertices_BracketingWithNeville, MAXIT_BracketingWithNeville);
				foreach(double[] cosmoData in cFree.GridAllCosmoQuantities((double)zMin,(double)zMax,NumCell))
					yield return cosmoData;
			}
			else
			{
				// A NULL bound yields a single row of eight NULLs, which the fill-row method
				// recognizes by its SqlDouble[] type.
				yield return new SqlDouble[]{					
					  SqlDouble.Null, SqlDouble.Null, SqlDouble.Null, SqlDouble.Null,
					  SqlDouble.Null, SqlDouble.Null, SqlDouble.Null, SqlDouble.Null 
					};
			}
		}


      
        #endregion User Defined Scalar Functions for SQL Database with free parameters 

		/// <summary>
		/// Returns the Subversion revision for this file.
		/// </summary>
		public static string Revision { get { return "$Revision: 1.0 $"; } }

	}
}
