namespace Sage.Messaging
{
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Threading;
  
  ///Implemented as a singleton. Only a single instance of this
  ///class should exist in the process.
  [ComVisible(false)]
  internal class TargetFactories : IDisposable
  {
    internal static readonly string DEF_MANAGED_TARGET_FACTORY_KEY   = "DefaultManagedTargetFactory";
    internal static readonly string DEF_UNMANAGED_TARGET_FACTORY_KEY    = "DefaultUnmanagedTargetFactory";

    /// <summary>
    /// One factory per key, kept for the life of this object and created on first request.
    /// </summary>
    private Hashtable _factories = new Hashtable();

    internal TargetFactories() {}

    /// <summary>
    /// Deallocate all allocations.
    /// </summary>
    public void Dispose()
    {
      // Disposes only factories that implement IDisposable. The table itself is not cleared.
      foreach (IMessageTargetFactory factory in _factories.Values)
      {
        IDisposable d = factory as IDisposable;
        if(d != null)
          d.Dispose();
      }
    }

    internal IMessageTargetFactory this[IRoutingCatalogTarget target]
    {
      get
      {
        string key = GenerateKey(target);
        IMessageTargetFactory factory = (IMessageTargetFactory)_factories[key];
        
        if(factory == null)
        {
          // A missing key reads as null from the Hashtable, so the factory is created once through
          // configuration. Add throws if the key is already present.
          factory = MessagingConfigLocator.CreateMessageTargetFactory(key);
          _factories.Add(key, factory);
        }
        return factory;
      }
      set
      {
        string key = GenerateKey(target);
        // Never replaces a registered factory, so the first registration for a key wins.
        if(!_factories.ContainsKey(key))
        {
          _factories[key] = value;
        }
      }
    }
    private string GenerateKey(IRoutingCatalogTarget target)
    {
      string key = string.Empty;
      // A null or empty FactoryId falls back to a default by environment. Only the exact string
      // "managed" picks the managed default; "Managed", null or anything else picks the unmanaged
      // one.
      if(target.FactoryId == null || target.FactoryId == string.Empty)
      {
        if(target.ExecutionEnvironment == "managed")
          key = TargetFactories.DEF_MANAGED_TARGET_FACTORY_KEY;
        else
          key = TargetFactories.DEF_UNMANAGED_TARGET_FACTORY_KEY;
      }
      else
      {
        key = target.FactoryId;
      }
      return key;
    }
  }//End Class

  /// <summary>
  /// A factory which generates a target proxy.
  /// This allows the caller to not worry about the details of whether
  /// an cachable proxy is required, in keeping with the 'don't call us' philosophy of the
  /// Message System.
  /// </summary>
  [ComVisible(false)]
  internal class TargetProxyFactory
  {
    internal static TargetProxy CreateProxy(TargetFactories targetFactories, RoutingCatalogTarget catalogTarget)
    {
      TargetProxy proxy;
      Type type = typeof(TargetProxy);    // Used by the thread safe lock feature
      // Locks the TargetProxy Type object, so creation is serialized with any other code that
      // locks the same Type. Invocation happens outside this lock.
      Monitor.Enter(type);                // only allow one active instance at a time with thread safety
      try
      {
        // Make sure that target location supported for this version of the Message System
        if(catalogTarget.ExecutionEnvironment == "managed" || catalogTarget.ExecutionEnvironment == "unmanaged")
        {
          // If the target is cacheable, need to support additional functionality over a non-cachable target,
          // but only for this instance of the Message System.  Receipt of the next message destined for this target
          // will generate a new instance of the Message System and a new instance of the proxy
          if(catalogTarget.CacheTarget == "true")
            proxy = new CachedTargetProxy(targetFactories, catalogTarget);
          else
            proxy = new TargetProxy(targetFactories, catalogTarget);
        }
        else
          throw new RoutingCatalogParseException("ExecutionEnvironment attribute must be 'managed' or 'unmanaged'");
      }
      finally
      {
        Monitor.Exit(type);
      }
      return proxy;
    }

    internal static TargetProxy CreateProxy(object realTarget)
    {
      TargetProxy proxy;
      Type type = typeof(TargetProxy);    // used by the thread-safe lock feature
      Monitor.Enter(type);                // only allow one instance at a time with thread safety
      try
      {
        // Always a caching proxy, so the given object is reused and no factory is ever asked for
        // one.
        proxy = new CachedTargetProxy(realTarget);
      }
      finally
      {
        Monitor.Exit(type);
      }
      return proxy;
    }
  }
}
