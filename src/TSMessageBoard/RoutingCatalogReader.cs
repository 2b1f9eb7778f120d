using System.Collections;
using System.Xml.XPath;
using Solvinor.PlatformServices.Messaging;
using System.Runtime.InteropServices;

namespace Solvinor.PlatformServices.Messaging.RoutingCatalog
{

	/// <summary>
	/// Defines the methods implemented in the internal implementation
	/// class 
	/// </summary>
	[ComVisibleAttribute(false)]
	internal interface IRoutingCatalogImpl
	{
		/// <summary>
		/// Given an xml message type descriptor, return an array of 
		/// target proxies whose XPathExpressions evaluate to true.
		/// </summary>
		ArrayList GetTargetProxies(string xmlMtd);
	}

}
