/*
 * Builds proxies that deliver a message to a target described by a routing catalog entry, either
 * an in-process managed object or an unmanaged COM target reached through a shim. CreateProxy
 * picks one of four subclasses from the entry's ExecutionEnvironment and CacheTarget strings,
 * while CreateRunningCached wraps an object that already exists. Managed proxies either create the
 * target on each call or keep one instance in a field, then call ReceiveMessage through one of two
 * interfaces. Unmanaged proxies pass the qualified type name and the return flag to the shim, and
 * the cached variant also passes a key of the form messageId:targetId, the same form the running
 * cached proxy uses when it registers an object with the shim.
 */
using System;
using System.Runtime.InteropServices;
using TSMessageTargetShimAssem;
using Solvinor.PlatformServices.Messaging.RoutingCatalog;
using Solvinor.PlatformServices.Messaging.Utilities;
using System.Text;



namespace Solvinor.PlatformServices.Messaging
{
	#region TargetProxy abstact class

	[ComVisibleAttribute(false)]
	public abstract class TargetProxy : MarshalByRefObject
	{
		#region Abstract Methods 
		public abstract string InvokeTarget (string xmlMsgTypeDescriptor, object argForTarget);
		#endregion

		#region Private variables
		/// <summary>
		/// Subclasses built without a catalog entry keep this default, so TargetTypeInfo gives an
		/// empty entry rather than null for them.
		/// </summary>
		private RoutingCatalogTarget _targetTypeInfo = new RoutingCatalogTarget();
		#endregion

		#region Constructors
		
		protected TargetProxy()
		{
		}
		
		protected TargetProxy(RoutingCatalogTarget catalogTarget)
		{
			_targetTypeInfo = catalogTarget;
		}

		#endregion
	
	    #region Static Methods
		/// <summary>
		/// The shim is used only for unmanaged targets. The matches are exact and case-sensitive:
		/// "Managed" or a null ExecutionEnvironment falls through to the exception, and any
		/// CacheTarget other than exactly "true" selects the non-caching proxy.
		/// </summary>
		public static TargetProxy CreateProxy(IMessageTargetShim shim, RoutingCatalogTarget catalogTarget)
		{
			if ("managed" == catalogTarget.ExecutionEnvironment)
				{
				if ("true" == catalogTarget.CacheTarget)
				    return new CachedManagedTargetProxy(catalogTarget);
				else
				    return new ManagedTargetProxy(catalogTarget);
				}
			else if ("unmanaged" == catalogTarget.ExecutionEnvironment)
				{
				if ("true" == catalogTarget.CacheTarget)
				    return new CachedUnmanagedTargetProxy(shim, catalogTarget);
				else
				    return new UnmanagedTargetProxy(shim, catalogTarget);
				}
			else
				{
				throw new RoutingCatalogParseException("ExecutionEnvironment attribute must be 'managed' or 'unmanaged'");
				}
		}
		
		public static TargetProxy CreateRunningCached(IMessageTargetShim shim, string messageId, object realTarget)
		{
		    // A COM object goes to the shim-backed proxy. Any other object is held directly in the
		    // managed cache field.
		    if (System.Runtime.InteropServices.Marshal.IsComObject(realTarget))
		        return new CachedUnmanagedRunningTargetProxy(shim, messageId, realTarget);
		    else
		        return new CachedManagedRunningTargetProxy(messageId, realTarget);
		}
#endregion

		#region Properties
		/// <summary>
		/// Provides access to RoutingCatalogTarget object containing target
		/// attributes.
		/// </summary>
		public RoutingCatalogTarget TargetTypeInfo
		{
			get { return this._targetTypeInfo; }
		}
		
		#endregion
	}
	#endregion

	#region ManagedTargetProxy class
	internal class ManagedTargetProxy : TargetProxy
	{
		#region Constructors
		public ManagedTargetProxy(RoutingCatalogTarget catalogTarget ) : base(catalogTarget) {}
		public ManagedTargetProxy() {}  //for serialization
		#endregion

		protected virtual object CreateManagedTarget()
		{
		    return TargetTypeInfo.CreateManagedTargetInstance();
		}

		#region Base class abstract method implementations
		public override string InvokeTarget(string xmlMsgTypeDescriptor, object argForTarget)
		{
			return ManagedTargetInvoker(CreateManagedTarget(), xmlMsgTypeDescriptor, argForTarget);
		}
		#endregion

		#region Internal implementations
		/// <summary>
		/// HasReturnParams only decides which interface is tried first, and the other branch is a
		/// direct cast. For example, with the flag "true" and a target that implements only
		/// IMessageTarget, the result is string.Empty. With the flag unset and a target that
		/// implements both, the return value is discarded. A target that implements neither
		/// interface makes the cast throw InvalidCastException.
		/// </summary>
		protected string ManagedTargetInvoker(object realTarget, string xmlMsgTypeDescriptor, object argForTarget)
		{
			string retVal = string.Empty;
			if ( "true" == this.TargetTypeInfo.HasReturnParams )
			{
				if (realTarget is IMessageTargetWithReturn) 
				{
					IMessageTargetWithReturn target = (IMessageTargetWithReturn) realTarget;
					retVal =  target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
				} 
				else 
				{
					IMessageTarget target = (IMessageTarget) realTarget;
					target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
				}
			}
			else 
			{
				if (realTarget is IMessageTarget) 
				{
					IMessageTarget target = (IMessageTarget) realTarget;
					target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
				}	
				else 
				{
					IMessageTargetWithReturn target= (IMessageTargetWithReturn) realTarget;
					retVal = target.ReceiveMessage(xmlMsgTypeDescriptor, argForTarget);
				}
			}
			return retVal;
		}
		#endregion
	}
#endregion

	#region CachedManagedTargetProxy
	internal class CachedManagedTargetProxy : ManagedTargetProxy
	{
	    protected object _cachedTarget;
		#region Constructors
		public CachedManagedTargetProxy(RoutingCatalogTarget catalogTarget ) : base(catalogTarget) {}
		public CachedManagedTargetProxy() {} // serialization contructor
		#endregion
		
		/// <summary>
		/// The target is created on the first call and the same instance is reused for every later
		/// call on this proxy.
		/// </summary>
		protected override object CreateManagedTarget()
		{
		    if (_cachedTarget == null)
		        _cachedTarget = base.CreateManagedTarget();
		    return _cachedTarget;
		}
	}
#endregion

	#region CachedManagedRunningTargetProxy class
	internal class CachedManagedRunningTargetProxy : CachedManagedTargetProxy
	{
		#region Constructors
	    /// <summary>
	    /// The cache is seeded with the running object, so CreateManagedTarget returns it and no
	    /// instance is created from the catalog, which here stays the default empty entry.
	    /// </summary>
	    public CachedManagedRunningTargetProxy(string messageId, object target)
		{
		    _cachedTarget = target;
		}
		public CachedManagedRunningTargetProxy() {}  //for serialization
		#endregion
	}
#endregion

	#region UnmanagedTargetProxy class
	internal class UnmanagedTargetProxy : TargetProxy
	{
		#region Constructors
		public UnmanagedTargetProxy(IMessageTargetShim shim, RoutingCatalogTarget catalogTarget) : base(catalogTarget)
		{
		    _shim = shim;
		}
		public UnmanagedTargetProxy(IMessageTargetShim shim)
		{
		    _shim = shim;
		}
		#endregion

		#region Base class abstract method implementations
		public override string InvokeTarget(string xmlMsgTypeDescriptor, object argForTarget)
		{
			// Only the exact value "remote" is rejected. Every other Location goes to the shim.
			if ("remote" == this.TargetTypeInfo.Location )
				{
				throw new MessageTargetInvokeException("DCOM remote creation and invocation of message targets is not supported!"); 
				}
			else 
				{
				try
				    {
				    // Any failure in the shim is wrapped with the target id and the original
				    // message, and the cause is kept as the inner exception.
				    bool hasParams = "true" == TargetTypeInfo.HasReturnParams;
				    return _shim.ReceiveMessage(TargetTypeInfo.QualifiedTypeName,
				                                    xmlMsgTypeDescriptor,
				                                    argForTarget,
				                                    hasParams);
				    }
				catch(Exception e) 
		        {
		        StringBuilder msg = new StringBuilder();
			    msg.AppendFormat("ERROR creating COM Message Target: {0}.  Error Message: {1}",this.TargetTypeInfo.TargetId,e.Message);
			    throw new MessageTargetInvokeException(msg.ToString(), e); 
		        }
				}
		}
		#endregion

		#region Internal implementations
		/// <summary>
		/// This field is set by both constructors, so it is assigned before InvokeTarget can run.
		/// </summary>
		protected IMessageTargetShim _shim;
		#endregion

	}
#endregion

#region CachedUnmanagedTargetProxy class
	internal class CachedUnmanagedTargetProxy : UnmanagedTargetProxy
	{
		#region Constructors
		public CachedUnmanagedTargetProxy(IMessageTargetShim shim, RoutingCatalogTarget catalogTarget)
			: base(shim, catalogTarget) {}
		public CachedUnmanagedTargetProxy(IMessageTargetShim shim) : base(shim){}
		#endregion

		#region Base class abstract method overrides
		public override string InvokeTarget(string xmlMsgTypeDescriptor, object argForTarget)
		{
			if ("remote" == this.TargetTypeInfo.Location )
				{
				throw new MessageTargetInvokeException("DCOM remote creation and invocation of message targets is not supported!"); 
				}
			else 
				{
				try
				    {
				    // The key joins the parsed message id and the target id. For example, "M1" and
				    // "T1" give "M1:T1". Parsing happens inside the try, so a descriptor that
				    // cannot be read is also reported as a MessageTargetInvokeException.
				    string descrip = new MessageTypeDescriptor(xmlMsgTypeDescriptor).MessageId + ":" + TargetTypeInfo.TargetId;
				    bool hasParams = "true" == TargetTypeInfo.HasReturnParams;
					return _shim.ReceiveCachedMessage(
						TargetTypeInfo.QualifiedTypeName,
						xmlMsgTypeDescriptor,
						argForTarget,
						hasParams, 
						descrip);
				    }
				catch(Exception e) 
		        {
		        StringBuilder msg = new StringBuilder();
			    msg.AppendFormat("ERROR creating COM Message Target: {0}.  Error Message: {1}",this.TargetTypeInfo.TargetId,e.Message);
			    throw new MessageTargetInvokeException(msg.ToString(), e); 
		        }
		        }
		}
		#endregion
	}
#endregion

#region CachedUnmanagedRunningTargetProxy class
	internal class CachedUnmanagedRunningTargetProxy : CachedUnmanagedTargetProxy
	{
		#region Constructors
	    public CachedUnmanagedRunningTargetProxy(IMessageTargetShim shim, string messageId, object target)
	        : base(shim)
		{
		    // The base(shim) chain never sets a catalog entry, so TargetId here comes from the
		    // default empty entry. The object is registered with the shim under messageId plus
		    // that id before any invocation.
		    _shim.AddCachedTarget(messageId + ":" + TargetTypeInfo.TargetId, target);
		}
		#endregion
	}
#endregion
}
