/*
 * Contract for finding target proxies for a message descriptor and evicting one from the running
 * cache.
 */
namespace Sage.Messaging
{
  using System.Collections;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  internal interface IRoutingCatalogImpl
  {
    ArrayList GetTargetProxies(string xmlMtd);

    void RemoveTargetProxyFromRunningCache(TargetProxy targetProxy);
  }
}
