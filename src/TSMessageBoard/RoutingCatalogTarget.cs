/*
 * Represents one Target element of the message routing catalog, read from an XPath node and
 * checked attribute by attribute through property setters that throw RoutingCatalogParseException
 * on bad values. Once parsed, a target can be written back out as a TargetComponent XML element or
 * turned into a live .NET object. That object is created either locally from a probed assembly or
 * as a TCP remoting proxy to the configured URI.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.XPath;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Solvinor.PlatformServices.Messaging.RoutingCatalog
{
	/// <summary>
	/// Represents a parsed Target element and its attributes
	/// from the Message Routing Catalog
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public class RoutingCatalogTarget : IRoutingCatalogTarget
	{
		#region Private Vars
		private string _TargetId = null;
		private string _ExecutionEnvironment = null;
		private string _QualifiedTypeName = null;
		private string _Assembly = null;
		/// <summary>
		/// Location, HasReturnParams and CacheTarget start with these defaults, and their setters
		/// ignore empty input, so an attribute missing from the catalog keeps the default instead
		/// of failing validation.
		/// </summary>
		private string _Location = "local";
		private string _URI = null;
		private string _HasReturnParams = "false";
		private string _XPathExpression = null;
		private string _CacheTarget = "false";
		#endregion
		#region Constructors
		/// <summary>
		/// Uses the object's hash code as a fallback TargetId. The other required fields stay null,
		/// so their getters throw until they are assigned.
		/// </summary>
		public RoutingCatalogTarget()
		{
			this.TargetId = Convert.ToString(this.GetHashCode());
		}
		/// <summary>
		/// GetAttribute returns an empty string for a missing attribute. A missing TargetId,
		/// ExecutionEnvironment, QualifiedTypeName or Assembly therefore throws a parse error, in
		/// this order, while a missing URI or XPathExpression is stored as empty.
		/// </summary>
		public RoutingCatalogTarget(XPathNodeIterator iter)
		{	 
			this.TargetId = iter.Current.GetAttribute("TargetId","");
			this.ExecutionEnvironment = iter.Current.GetAttribute("ExecutionEnvironment","");
			this.QualifiedTypeName = iter.Current.GetAttribute("QualifiedTypeName","");
			this.Assembly = iter.Current.GetAttribute("Assembly","");
			this.Location = iter.Current.GetAttribute("Location","");
			this.URI = iter.Current.GetAttribute("URI","");
			this.HasReturnParams = iter.Current.GetAttribute("HasReturnParams","");
			this.XPathExpression = iter.Current.GetAttribute("XPathExpression","");
			this.CacheTarget = iter.Current.GetAttribute("CacheTarget","");
		}
		#endregion
		#region Properties
		public string TargetId {
			get { 
				if(this._TargetId == null || this._TargetId == string.Empty)
					throw new RoutingCatalogParseException("Error:  TargetId is null or Empty in RoutingCatalogTarget");
				return this._TargetId; 
			}
			set { 
				if(value == null || value == string.Empty)
					throw new RoutingCatalogParseException("Error:  TargetId is null or Empty in RoutingCatalogTarget");
				// The validated value is stored after passing through XmlNodeValue.ReplaceTokens,
				// not as given.
				this._TargetId = XmlNodeValue.ReplaceTokens(value); }
		}
		public string ExecutionEnvironment {
			get { 
				// Values are compared case-sensitively, so "Managed" is rejected. A null field,
				// which is the default-constructor case, also throws here.
				if(this._ExecutionEnvironment != "managed" && this._ExecutionEnvironment != "unmanaged" )
					throw new RoutingCatalogParseException("Error:  ExecutionEnvironment must be 'managed' or 'unmanaged' in RoutingCatalogTarget");
				return this._ExecutionEnvironment; 
			}
			set { 
				if(value != "managed" && value != "unmanaged" )
					throw new RoutingCatalogParseException("Error:  ExecutionEnvironment must be 'managed' or 'unmanaged' in RoutingCatalogTarget");
				this._ExecutionEnvironment = value; 
			}
		}
		public string QualifiedTypeName {
			get { 
				if(this._QualifiedTypeName == null || this._QualifiedTypeName == string.Empty)
					throw new RoutingCatalogParseException("Error:  QualifiedTypeName is null or Empty in RoutingCatalogTarget");
				return this._QualifiedTypeName; 
			}
			set { 
				if(value == null || value == string.Empty)
					throw new RoutingCatalogParseException("Error:  QualifiedTypeName is null or Empty in RoutingCatalogTarget");
				this._QualifiedTypeName = value; 
			}
		}
		public string Assembly {
			get { 
				if(this._Assembly == null || this._Assembly == string.Empty)
					throw new RoutingCatalogParseException("Error:  Assembly is null or Empty in RoutingCatalogTarget");
				return this._Assembly; 
			}
			set { 
				if(value == null || value == string.Empty)
					throw new RoutingCatalogParseException("Error:  Assembly is null or Empty in RoutingCatalogTarget");
				this._Assembly = value; 
			}
		}
		public string Location {
			get { 
				if(this._Location != "local" && this._Location != "remote")
					throw new RoutingCatalogParseException("Error:  Location must be 'local' or 'remote' in RoutingCatalogTarget");
				return this._Location; 
			}
			set { 
				// Null or empty input keeps the current value, which is "local" on a new instance.
				// Any other value must be exactly "local" or "remote". Otherwise the invalid value
				// is already stored when the exception is thrown.
				if(value != null && value != string.Empty)
					this._Location = value; 
				if(this._Location != "local" && this._Location != "remote")
					throw new RoutingCatalogParseException("Error:  Location must be 'local' or 'remote' in RoutingCatalogTarget");
			}
		}
		public string URI {
			get { return this._URI; }
			set { this._URI = value; }
		}
		public string HasReturnParams {
			get { 
				if(this._HasReturnParams != "true" && this._HasReturnParams != "false")
					throw new RoutingCatalogParseException("Error:  HasReturnParams must be 'true' or 'false' in RoutingCatalogTarget");
				return this._HasReturnParams; 
			}
			set { 
				if(value != null && value != string.Empty)
					this._HasReturnParams = value; 
				if(this._HasReturnParams != "true" && this._HasReturnParams != "false")
					throw new RoutingCatalogParseException("Error:  HasReturnParams must be 'true' or 'false' in RoutingCatalogTarget");
			}
		}
		public string XPathExpression {
			get { return this._XPathExpression; }
			set { this._XPathExpression = value; }
		}
		public bool HasXPathExpression {
			// An empty XPathExpression, which comes from a missing catalog attribute, counts as no
			// expression.
			get { return ( this._XPathExpression != null && this._XPathExpression != string.Empty ); }
		}
		public string CacheTarget {
			get { 
				if(this._CacheTarget != "false" && this._CacheTarget != "true")
					throw new RoutingCatalogParseException("Error:  CacheTarget must be 'true' or 'false' in RoutingCatalogTarget");
				return this._CacheTarget; 
			}
			set { 
				if(value != null && value != string.Empty)
					this._CacheTarget = value; 
				if(this._CacheTarget != "false" && this._CacheTarget != "true")
					throw new RoutingCatalogParseException("Error:  CacheTarget must be 'true' or 'false' in RoutingCatalogTarget");
			}
		}
		/// <summary>
		/// Reads the fields directly, so it never throws the validation errors the getters do.
		/// Required fields that were never set are written as empty quotes.
		/// </summary>
		public string Xml {get
		{
		    StringBuilder xml = new StringBuilder();
		    xml.AppendFormat("<TargetComponent TargetId='{0}' ExecutionEnvironment='{1}' QualifiedTypeName='{2}' Assembly='{3}' ", this._TargetId, this._ExecutionEnvironment, this._QualifiedTypeName, this._Assembly );
		    // The setters never store null or empty here, so Location, HasReturnParams and
		    // CacheTarget are always written once the object exists.
		    if(this._Location != null && this._Location != string.Empty)
		        xml.AppendFormat("Location='{0}' ",this._Location);
		    if(this._URI != null && this._URI != string.Empty)
		        xml.AppendFormat("URI='{0}' ",this._URI);
		    if(this._HasReturnParams != null && this._HasReturnParams != string.Empty)
		        xml.AppendFormat("HasReturnParams='{0}' ",this._HasReturnParams);
		    if(this._XPathExpression != null && this._XPathExpression != string.Empty)
		        xml.AppendFormat("XPathExpression='{0}' ",XmlNodeValue.ReplaceTokens(this._XPathExpression));
		    if(this._CacheTarget != null && this._CacheTarget != string.Empty)
		        xml.AppendFormat  ("CacheTarget='{0}' ",   this._CacheTarget);
		    xml.Append("/>");
		    return xml.ToString();
		}}	//returns xml string
		#endregion
		#region Public Methods
		public object CreateManagedTargetInstance()
		{
		    try
		    {
		        Assembly proxy = ProbeForAssembly();
                        // For a local target, the type is created with its default constructor.
                        // Assembly.CreateInstance returns null instead of throwing if the type
                        // name is not found.
                        if ("local" == Location) return proxy.CreateInstance(QualifiedTypeName);
                       // A TCP client channel is registered only when none named "tcp" exists, so
                       // repeated remote creations do not register a second channel.
                       if (ChannelServices.GetChannel("tcp") == null) ChannelServices.RegisterChannel(new TcpClientChannel()); 
                        Type remoteType = proxy.GetType(QualifiedTypeName);
                        // Activator.GetObject returns a proxy for the object at URI without
                        // contacting it, so connection errors show up on the first call through
                        // the proxy rather than here.
                        return Activator.GetObject(remoteType, URI); 
                    }
            	catch(Exception e) 
			{
			    StringBuilder msg = new StringBuilder();
				msg.AppendFormat("ERROR creating .NET Message Target: {0}.  Error Message: {1}",this.TargetId,e.Message);
			    throw new MessageTargetInvokeException(msg.ToString(), e); 
			}
		}
		#endregion
		#region Private Methods
	    /// <summary>
	    /// The assembly is looked for first in the application base directory, then in the
	    /// directory of the executing assembly. If neither has it, the raw Assembly value is passed
	    /// to LoadFrom as a path. For example, with Assembly "Targets.dll", a file only beside the
	    /// executing assembly is found by the second check.
	    /// </summary>
	    private Assembly ProbeForAssembly()
	    {
	        string assemblyFileName;
	        assemblyFileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + this.Assembly;
	        if(! File.Exists(assemblyFileName))
	        {
	            assemblyFileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + this.Assembly;
	            if(!File.Exists(assemblyFileName))
	                assemblyFileName = Assembly;
	        }
	        return System.Reflection.Assembly.LoadFrom(assemblyFileName);
	    }
		#endregion
	}
}
