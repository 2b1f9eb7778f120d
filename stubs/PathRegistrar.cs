// Stand-in for the maker's framework: Sage.Configuration.PathRegistrar, which resolves
// specialpath://system.<Environment.SpecialFolder name>\rest URLs to folders of this machine.
using System;
using System.IO;

namespace Sage.Configuration
{
	public class PathRegistrar
	{
		private const string SystemPrefix = "specialpath://system.";

		public static string ResolveUrl(string url)
		{
			if (!url.StartsWith(SystemPrefix, StringComparison.OrdinalIgnoreCase))
			{
				return url;
			}

			string[] parts = url.Substring(SystemPrefix.Length).Split('\\', '/');
			Environment.SpecialFolder folder = (Environment.SpecialFolder) Enum.Parse(typeof(Environment.SpecialFolder), parts[0], true);
			string path = Environment.GetFolderPath(folder);

			for (int i = 1; i < parts.Length; i++)
			{
				path = Path.Combine(path, parts[i]);
			}

			return path;
		}
	}
}
