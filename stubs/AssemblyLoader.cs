// Stand-in for the maker's framework: Sage.Activation.AssemblyLoader, which loads
// the assembly of a message target and expands the Codebase key of a routing catalog.
using System;
using System.IO;
using System.Reflection;
using Sage.Configuration;

namespace Sage.Activation
{
	public class AssemblyLoader
	{
		/// <summary>
		/// Loads the assembly from the codebase folder when one is given, else from
		/// the application base directory, else by name.
		/// </summary>
		public static Assembly Load(string assembly, string codebasePath)
		{
			if (codebasePath != null && codebasePath.Length > 0)
			{
				return Assembly.LoadFrom(Path.Combine(codebasePath, assembly));
			}

			string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly);
			if (File.Exists(basePath))
			{
				return Assembly.LoadFrom(basePath);
			}

			return Assembly.Load(assembly);
		}

		/// <summary>
		/// Turns a catalog's Codebase attribute into the folder it names.
		/// </summary>
		public static string ExpandCodebaseKey(string key)
		{
			if (key == null)
			{
				return null;
			}

			return PathRegistrar.ResolveUrl(key);
		}
	}
}
