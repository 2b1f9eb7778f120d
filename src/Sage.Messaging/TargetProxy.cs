namespace Sage.Messaging
{
  using System;
  using System.Runtime.Remoting;
  using System.Runtime.InteropServices;
  using System.Text;

  /// <summary>
  /// A proxy for a target which has not been instantiated yet.
  /// This proxy is based on the definition of the target from
  /// the message route catalog.
  /// </summary>
  [ComVisible(false)]
  internal class TargetProxy
  {
    private TargetFactories _targetFactories;
    /// <summary>
    /// The protected constructor keeps this default, so TargetTypeInfo is never null for a proxy
    /// wrapping an existing object.
    /// </summary>
    private RoutingCatalogTarget _targetTypeInfo = new RoutingCatalogTarget();

    /// <summary>
    /// Constructor.
    /// </summary>
    protected TargetProxy()
    {}

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="targetFactories"></param>
    /// <param name="catalogTarget"></param>
    internal TargetProxy(TargetFactories targetFactories, RoutingCatalogTarget catalogTarget)
    {
      _targetTypeInfo = catalogTarget;
      _targetFactories = targetFactories;
    }

    /// <summary>
    /// Called to Invoke the target this proxy represents.
    /// The role of the proxy is to create a targets instance
    /// and call its ReceiveMessage method with the input arguments.
    /// </summary>
    /// <param name="xmlMsgTypeDescriptor">
    /// An xml string describe a message type.
    /// </param>
    /// <param name="argForTarget">
    /// Additional data which perhaps may only be passed in process.
    /// </param>
    /// <returns>
    /// An xml string as a response.
    /// An empty or null string is a legal value
    /// to return.
    /// </returns>
    internal string InvokeTarget(string xmlMsgTypeDescriptor, object argForTarget)
    {
      // Rejected before any instance is created, so no factory is touched for this combination.
      if(("remote" == TargetTypeInfo.Location) && ("unmanaged" == TargetTypeInfo.ExecutionEnvironment))
      {
        throw new MessageTargetInvokeException("DCOM remote creation and invocation of message targets is not supported!");
      }

      // For a non-caching proxy, each call creates a fresh target.
      object realTarget = this.CreateTargetInstance(xmlMsgTypeDescriptor, argForTarget);

      return TargetInvoker(realTarget, xmlMsgTypeDescriptor, argForTarget);
    }    

    /// <summary>
    /// Does nothing here, because this proxy keeps no target between calls.
    /// </summary>
    internal virtual void Dispose()
    {
    }

    /// <summary>
    /// Creates an instance of the process.
    /// </summary>
    /// <param name="xmlMsgTypeDescriptor">
    /// The message type definition.
    /// </param>
    /// <param name="argForTarget">
    /// The data to be passed.
    /// </param>
    /// <returns></returns>
    protected virtual object CreateTargetInstance(string xmlMsgTypeDescriptor, object argForTarget)
    {
      IMessageTargetFactory targetFactory;

      try
      {
        // The lookup can itself create the factory. Failures from the lookup or from Create are
        // both wrapped with the target id, and the inner exception is kept.
        targetFactory = this.TargetFactories[TargetTypeInfo];

        return targetFactory.Create(TargetTypeInfo, xmlMsgTypeDescriptor, argForTarget);
      }
      catch(Exception e)
      {
        StringBuilder buff = new StringBuilder();
        buff.AppendFormat("ERROR creating .NET Message Target: {0}.  Error Message: {1}", TargetTypeInfo.TargetId, e.Message);
        throw new MessageTargetInvokeException(buff.ToString(), e);
      }
    }    

    /// <summary>
    /// The target type information for this proxy, as determined from the
    /// message route catalog.
    /// </summary>
    internal RoutingCatalogTarget TargetTypeInfo
    {
      get { return _targetTypeInfo; }
    }

    /// <summary>
    /// The object for retrieving appropriate target factories.
    /// </summary>
    protected TargetFactories TargetFactories
    {
      get { return _targetFactories; }
    }

    /// <summary>
    /// HasReturnParams only chooses which interface is tried first, and the other is the fallback.
    /// Only IMessageTargetWithReturn supplies a value; an IMessageTarget call leaves the result as
    /// an empty string.
    /// </summary>
    private string TargetInvoker(object realTarget, string xmlMsgTypeDescriptor, object argForTarget)
    {
      string rtnVal = string.Empty;

      // .NET Target
      if ( RemotingServices.IsTransparentProxy(realTarget))
      {
        // A cast on a transparent proxy can succeed even when the remote object lacks the
        // interface. A wrong guess can therefore surface as a RemotingException from the call
        // instead of at the cast.
        if(("true" == TargetTypeInfo.HasReturnParams) )
        {
          try
          {
            IMessageTargetWithReturn target = (IMessageTargetWithReturn)realTarget;
            rtnVal = target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
          catch(RemotingException)
          {
            IMessageTarget target = (IMessageTarget)realTarget;
            target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
          catch(InvalidCastException)
          {
            // If the target does implement the interface, the InvalidCastException came from
            // inside ReceiveMessage and is rethrown rather than retried.
            if(realTarget is IMessageTargetWithReturn)
              throw;
            IMessageTarget target = (IMessageTarget)realTarget;
            target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
        }
        else
        {
          try
          {
            IMessageTarget target = (IMessageTarget)realTarget;
            target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
          catch(RemotingException)
          {
            IMessageTargetWithReturn target = (IMessageTargetWithReturn)realTarget;
            rtnVal = target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
          catch(InvalidCastException)
          {
            // If the target does implement the interface, the InvalidCastException came from
            // inside ReceiveMessage and is rethrown rather than retried.
            if(realTarget is IMessageTarget)
              throw;
            IMessageTargetWithReturn target = (IMessageTargetWithReturn)realTarget;
            rtnVal = target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
        }
      }
      else // Not a .NET Target
      {
        if(TargetTypeInfo.HasReturnParams == "true")
        {
          // For local objects the type test decides. An object implementing neither interface
          // fails at the cast with an InvalidCastException that is not caught.
          if(realTarget is IMessageTargetWithReturn)
          {
            IMessageTargetWithReturn target = (IMessageTargetWithReturn)realTarget;
            rtnVal = target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
          else
          {
            IMessageTarget target = (IMessageTarget)realTarget;
            target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
        }
        else
        {
          if(realTarget is IMessageTarget)
          {
            IMessageTarget target = (IMessageTarget)realTarget;
            target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
          else
          {
            IMessageTargetWithReturn target = (IMessageTargetWithReturn)realTarget;
            rtnVal = target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
          }
        }
      }

      return rtnVal;
    }
  }

  /// <summary>
  /// A proxy for a target which has been successfully instantiated at least once
  /// by the current process. The proxy can then cache the runtime target for future
  /// messages. This caching is based on catalog settings. Not all targets can be cached.
  /// </summary>
  internal class CachedTargetProxy : TargetProxy
  {
    /// <summary>
    /// Set on the first successful creation, or at construction, and reused for every later message
    /// through this proxy.
    /// </summary>
    private object _cachedTarget;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="targetFactories"></param>
    /// <param name="catalogTarget"></param>
    internal CachedTargetProxy(TargetFactories targetFactories, RoutingCatalogTarget catalogTarget) : base (targetFactories, catalogTarget)
    {
    }
  
    /// <summary>
    /// Leaves the factories null. Passing a null target therefore makes the first call fail inside
    /// the base creation, which wraps the error in MessageTargetInvokeException.
    /// </summary>
    internal CachedTargetProxy(Object target)
    {
      _cachedTarget = target;
    }

    internal override void Dispose()
    {
      // Only the cached target is disposed, and only if it implements IDisposable.
      if(_cachedTarget != null)
      {
        IDisposable d = _cachedTarget as IDisposable;
        if(d != null)
          d.Dispose();
      }
    }

    protected override object CreateTargetInstance(string xmlMsgTypeDescriptor, object argForTarget)
    {
      if(_cachedTarget == null)
      {
        _cachedTarget = base.CreateTargetInstance(xmlMsgTypeDescriptor, argForTarget);
      }
      return _cachedTarget;
    }
  }
}
