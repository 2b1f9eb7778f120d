/*
 * Finds the Sage.Messaging configuration folders and builds objects from the XML files in them.
 * Every folder path starts from VersionFolderPath, which resolves a special path ending in
 * "Version" followed by the executing assembly's major.minor version. Each sub-folder property
 * adds a fixed folder name to that path and throws MessagingBaseException when the folder is
 * missing. GetSupportedMessageBoardProxies reads every XML file in SupportedProxies, and
 * CreateMessageTargetFactory searches TargetFactories for a matching lookup key. No path is
 * cached, so every property read repeats the resolution and the existence checks.
 */
using System;
using System.Xml.XPath;
using System.Collections;
using System.Reflection;
using System.IO;
using Sage.Activation;
using Sage.Configuration;

namespace Sage.Messaging
{
	/// <summary>
	/// Locates Sage.Messaging configuration files.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class MessagingConfigLocator
	{
		public MessagingConfigLocator()
		{

		}

		/// <summary>
		/// Returns full path to version folder where configuration files are located.
		/// </summary>
		public static string VersionFolderPath
		{
			get
			{
				string versionFolderPath = PathRegistrar.ResolveUrl(
					String.Format("specialpath://system.CommonApplicationData\\Sage\\Messaging\\Version {0}", AssemblyVersion));
				
				// The resolved path is checked on every read, so a folder that disappears after
				// startup is reported at the next access rather than when first used.
				if(!Directory.Exists(versionFolderPath))
				{
					string msg = String.Format("Version directory: {0} not found at: specialpath://system.CommonApplicationData\\Sage\\Messaging", versionFolderPath);
					throw new MessagingBaseException(msg);
				}

				return versionFolderPath;
			}
		}


		/// <summary>
		/// Returns full path to RoutingCatalogFolders folder where RoutingCatalogs can be found.
		/// </summary>
		public static string RoutingCatalogFoldersPath
		{
			get
			{
				string routingCatalogFoldersPath = Path.Combine(VersionFolderPath, "RoutingCatalogFolders");

				if(!Directory.Exists(routingCatalogFoldersPath))
				{
					string msg = String.Format("RoutingCatalogFolders sub folder not found at: {0}", routingCatalogFoldersPath);
					throw new MessagingBaseException(msg);
				}

				return routingCatalogFoldersPath;
			}
		}

		
		public static ISupportMessageBoardProxy[] GetSupportedMessageBoardProxies()
		{
			ISupportMessageBoardProxy[] proxies = null;
			ArrayList list = new ArrayList();
			
			// Every *.xml file in SupportedProxies is read, and every ISupportMessageBoardProxy
			// implementor it lists is instantiated and collected; when none are found the method
			// returns null, not an empty array.
			string[] xmlFiles = Directory.GetFiles(SupportedProxyFolderPath, "*.xml");

			foreach(string xmlFile in xmlFiles)
			{
				TypeFactoryReader reader = new TypeFactoryReader(xmlFile);
				TypeFactory[] supportedProxies = reader.GetInterfaceImplementors("ISupportMessageBoardProxy");

				foreach(TypeFactory tf in supportedProxies)
				{
					ISupportMessageBoardProxy proxy = (ISupportMessageBoardProxy) tf.GetLocalObject();
					list.Add(proxy);
				}
			}

			if(list.Count > 0)
			{
				proxies = new ISupportMessageBoardProxy[list.Count];
				list.CopyTo(proxies);
			}

			return proxies;
		}


		public static IMessageTargetFactory CreateMessageTargetFactory(string key)
		{
			IMessageTargetFactory factory = null;
			
			string[] xmlFiles = Directory.GetFiles(TargetFactoriesFolderPath, "*.xml");

			foreach(string xmlFile in xmlFiles)
			{
				XPathDocument doc = new XPathDocument(xmlFile);
				XPathNavigator nav = doc.CreateNavigator();

				// The key is matched against the TypeLookup attribute of a TypeInstance under an
				// Implements element for IMessageTargetFactory; for example, key "X" matches
				// TypeLookup='X'.
				string xpath = String.Format("//Implements[@interface='IMessageTargetFactory']/TypeInstance[@TypeLookup='{0}']",
					key
					);

				XPathNodeIterator iter = nav.Select(xpath);

				if(iter.Count > 0)
				{
					TypeReader reader = new TypeReader(nav);
					TypeFactory tf = new TypeFactory(reader);
				
					factory = (IMessageTargetFactory) tf.GetLocalObject(key);
					// The search stops at the first matching file in the order Directory.GetFiles
					// returns them; if no file matches, null is returned.
					break;
				}
			}

			return factory;
		}


		private static string TargetFactoriesFolderPath
		{
			get
			{
				string folderPath = Path.Combine(VersionFolderPath, "TargetFactories");

				if(!Directory.Exists(folderPath))
				{
					string msg = String.Format("TargetFactories sub folder not found at: {0}", folderPath);
					throw new MessagingBaseException(msg);
				}

				return folderPath;
			}
		}


		private static string SupportedProxyFolderPath
		{
			get
			{
				string folderPath = Path.Combine(VersionFolderPath, "SupportedProxies");

				if(!Directory.Exists(folderPath))
				{
					string msg = String.Format("SupportedProxies sub folder not found at: {0}", folderPath);
					throw new MessagingBaseException(msg);
				}

				return folderPath;
			}
		}

		private static string AssemblyVersion
		{
			get
			{				
				Assembly a = Assembly.GetExecutingAssembly();
				System.Version vers = a.GetName().Version;

				return String.Format("{0}.{1}", vers.Major, vers.Minor);
			}
		}
	}
}
