/*
 * Runs VBScript procedures from the project's resources in a new script control, passing a
 * company, credentials and four module flags, and builds an OLE DB connection string for SQL
 * Server. Both public methods take the same path. Each configures a control, hands it to
 * OnScriptControlConstructed subscribers and loads the connect and cleanup scripts. It then calls
 * a procedure with seven wrapped string arguments and calls CleanUpOptima in a finally block. Each
 * call creates its own control, so no state is shared between calls.
 */
namespace Optima.Domain
{
	using System;
	using System.Data.Common;
	using System.Diagnostics;
	using System.Text;
	using MSScriptControl;
	using Properties;
	using VBScriptEnvironment.ComObjects;

	public class OptimaTestConnection
	{
		/// <summary>
		/// Raised with each newly configured control before any script is loaded, so a subscriber
		/// can work with it before the scripts run.
		/// </summary>
		public event Action<object> OnScriptControlConstructed;

		public bool TestConnection(string company, string user, string password, bool isKasaBankAvailable, bool isKasaBankPlusAvailable, bool isHandelAvailable, bool isHandelPlusAvailable)
		{
			// Language is set before AddCode, because the control needs it to compile the code.
			// AllowUI false keeps scripts from showing dialogs, and Timeout -1 removes the
			// run-time limit.
			var sc = new ScriptControl { Language = "vbscript", AllowUI = false, Timeout = -1 };

			OnScriptControlConstructed?.Invoke(sc);

			Trace.WriteLine("Test script:" + Resources.ConnectOptimaTest);
			Trace.WriteLine("Cleanup script:" + Resources.CleanUpOptimaTest);

			// Both scripts go into the same global module, so CleanUpOptima runs in the same
			// script context as F_OPTIMA_CONNECT.
			sc.AddCode(Resources.ConnectOptimaTest);
			sc.AddCode(Resources.CleanUpOptimaTest);

			object res = null;
			object[] args;
			try
			{
				Trace.WriteLine(string.Format("isKasaBankAvailable:{0}", isKasaBankAvailable));
				Trace.WriteLine(string.Format("isKasaBankPlusAvailable:{0}", isKasaBankPlusAvailable));
				Trace.WriteLine(string.Format("isHandelAvailable:{0}", isHandelAvailable));
				Trace.WriteLine(string.Format("isHandelPlusAvailable:{0}", isHandelPlusAvailable));

				// The argument order is fixed: company, user, password, then the four flags as "1"
				// or "0". For example, KasaBank true and KasaBankPlus false give "1" and "0" in
				// slots four and five.
				args = new object[] { new ComStringWrapper(company), new ComStringWrapper(user), new ComStringWrapper(password), new ComStringWrapper(isKasaBankAvailable ? "1" : "0"), new ComStringWrapper(isKasaBankPlusAvailable ? "1" : "0"), new ComStringWrapper(isHandelAvailable ? "1" : "0"), new ComStringWrapper(isHandelPlusAvailable ? "1" : "0") };
				res = sc.Run("F_OPTIMA_CONNECT", ref args);
			}
			finally
			{
				// Cleanup runs even when the connect call throws. Its own exception is only
				// traced, so it cannot replace the original exception or the result.
				try
				{
					Trace.WriteLine("Calling cleanup");

					// Run takes the array by reference, so a new empty array is passed for the
					// parameterless cleanup.
					args = new object[0];
					object cleanUpRes = sc.Run("CleanUpOptima", ref args);

					Trace.WriteLine("cleanup called");
					Trace.WriteLine(string.Format("cleanUpRes: {0}", cleanUpRes));
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			// A script result of True or a non-zero number gives true, and a null result gives
			// false.
			return Convert.ToBoolean(res);
		}

		/// <summary>
		/// If the script call throws, the exception leaves after cleanup and no string is returned.
		/// Otherwise the string is built from the four SQL Server arguments.
		/// </summary>
		public string GetConnectionString(string company,
										  string user,
										  string password,
										  bool isKasaBankAvailable,
										  bool isKasaBankPlusAvailable,
										  bool isHandelAvailable,
										  bool isHandelPlusAvailable,
										  string sqlServerName,
										  string sqlServerUser,
										  string sqlServerPassword,
										  string sqlCfgDataBase)
		{
			var sc = new ScriptControl { Language = "vbscript", AllowUI = false, Timeout = -1 };

			OnScriptControlConstructed?.Invoke(sc);

			Trace.WriteLine("Test script:" + Resources.ConnectOptimaTest);
			Trace.WriteLine("Cleanup script:" + Resources.CleanUpOptimaTest);

			sc.AddCode(Resources.ConnectOptimaTest);
			sc.AddCode(Resources.CleanUpOptimaTest);

			object[] args;
			try
			{
				Trace.WriteLine(string.Format("isKasaBankAvailable:{0}", isKasaBankAvailable));
				Trace.WriteLine(string.Format("isKasaBankPlusAvailable:{0}", isKasaBankPlusAvailable));
				Trace.WriteLine(string.Format("isHandelAvailable:{0}", isHandelAvailable));
				Trace.WriteLine(string.Format("isHandelPlusAvailable:{0}", isHandelPlusAvailable));

                args = new object[]
                {
                    new ComStringWrapper(company),
                    new ComStringWrapper(user),
                    new ComStringWrapper(password),
                    new ComStringWrapper(isKasaBankAvailable ? "1" : "0"),
                    new ComStringWrapper(isKasaBankPlusAvailable ? "1" : "0"),
                    new ComStringWrapper(isHandelAvailable ? "1" : "0"),
                    new ComStringWrapper(isHandelPlusAvailable ? "1" : "0")
                };
                sc.Run("F_GET_CONNECTION_STRING", ref args);
            }
			finally
			{
				try
				{
					Trace.WriteLine("Calling cleanup");

					args = new object[0];
					object cleanUpRes = sc.Run("CleanUpOptima", ref args);

					Trace.WriteLine("cleanup called");
					Trace.WriteLine(string.Format("cleanUpRes: {0}", cleanUpRes));
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.ToString());
				}
			}

			// Trusted_Connection=no selects a SQL Server login with the user and password below
			// instead of Windows authentication.
			string sqlTrustedConnectionStr = "Trusted_Connection=no";
			string sqlCfgDataBaseStr = KeyValue("Database", sqlCfgDataBase);
			string sqlServerStr = KeyValue("Server", sqlServerName) + ";" + sqlCfgDataBaseStr + ";" + sqlTrustedConnectionStr;
            
            string provider = "Provider=SQLOLEDB";
			string pswStr = KeyValue("Password", sqlServerPassword);
			string userStr = KeyValue("User ID", sqlServerUser);

			string propStr = KeyValue("Extended Properties", sqlServerStr);
			string psecureStr = "Persist Security Info=True";

            // Example: server S, database D, user u, password p give
            // "Provider=SQLOLEDB;Password=p;Persist Security Info=True;User ID=u;Extended
            // Properties="Server=S;Database=D;Trusted_Connection=no";". A value holding a ';' or '"'
            // is quoted, so it stays one value.
            var conStr = provider + ";" + pswStr + ";" + psecureStr + ";" + userStr + ";" + propStr + ";";

            return conStr;
		}

		// "keyword=value", the value quoted where it holds characters such as ';' or '"'.
		static string KeyValue(string keyword, string value)
		{
			var pair = new StringBuilder();
			// AppendKeyValuePair checks the keyword and escapes the value by connection-string
			// rules. For example, Password with the value a;b gives Password="a;b".
			DbConnectionStringBuilder.AppendKeyValuePair(pair, keyword, value);
			return pair.ToString();
		}
	}
}
