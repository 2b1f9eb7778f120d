/*
 * Describes one component that a routed message is delivered to: its identity, type, assembly and
 * delivery options, plus extra user attributes and inner XML. Most setters check their values and
 * throw RoutingCatalogParseException when a check fails. The XmlElement constructor runs every
 * catalog attribute through those setters, so one bad or missing attribute aborts the whole
 * target. Xml writes the target back as a TargetComponent element, with the fixed attributes
 * first, then the user ones, then any inner XML. XmlExtenderImpl stores the user extensions.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using Sage.Activation;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.Guid("093E8C0F-7502-33CC-A617-D64DC1EDFC29")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ProgId("Solvinor.PlatformServices.Messaging.RoutingCatalog.RoutingCatalogTarget")]
	public class RoutingCatalogTarget : MarshalByRefObject, IRoutingCatalogTarget, IXmlExtender
	{
		private string _TargetId;
		private string _ExecutionEnvironment;
		private string _QualifiedTypeName;
		private string _Assembly;
		private string _XPathExpression;
		private string _FactoryId;
		private string _Codebase;
		private string _ExpandedCodebase;

		/// <summary>
		/// These defaults apply only to the parameterless constructor. The XmlElement constructor
		/// overwrites them with the element's values.
		/// </summary>
		private string _Location = "local";
		private string _URI = "none";		
		private string _HasReturnParams = "false";
		private string _CacheTarget = "false";

		private XmlExtenderImpl _xmlExtender = new XmlExtenderImpl();		


		/// <summary>
		/// Without a catalog entry, the id is the decimal text of this object's hash code, so it is
		/// not guaranteed to be unique.
		/// </summary>
		public RoutingCatalogTarget()
		{
			TargetId = Convert.ToString(GetHashCode());
		}

				
		public RoutingCatalogTarget(XmlElement msgTargetNode)
		{
			// GetAttribute returns an empty string for a missing attribute. A missing TargetId,
			// ExecutionEnvironment, QualifiedTypeName, Assembly, Location, HasReturnParams or
			// CacheTarget therefore throws at its setter, and the first failure in this order is
			// the one reported.
			TargetId = msgTargetNode.GetAttribute("TargetId");

			ExecutionEnvironment = msgTargetNode.GetAttribute("ExecutionEnvironment");
			QualifiedTypeName = msgTargetNode.GetAttribute("QualifiedTypeName");
			Assembly = msgTargetNode.GetAttribute("Assembly");
			Location = msgTargetNode.GetAttribute("Location");
			URI = msgTargetNode.GetAttribute("URI");
			HasReturnParams = msgTargetNode.GetAttribute("HasReturnParams");
			XPathExpression = msgTargetNode.GetAttribute("XPathExpression");
			CacheTarget = msgTargetNode.GetAttribute("CacheTarget");
			FactoryId = msgTargetNode.GetAttribute("FactoryId");
			CodebaseKey = msgTargetNode.GetAttribute("Codebase");
			
			// Runs after the fixed setters, so it only sees elements that passed validation. It
			// copies every attribute that is not in the fixed set.
			InitUserDefinedAttributes(msgTargetNode);
			InitUserDefinedInnerXml(msgTargetNode);
		}


		public override object InitializeLifetimeService()
		{
			return null;
		}


		#region IRoutingCatalogTarget Members

		public string TargetId
		{
			get
			{
				if(!IsValidString(_TargetId))
					throw new RoutingCatalogParseException("Error:  TargetId is null or Empty in RoutingCatalogTarget");

				return _TargetId;
			}
			set
			{
				// Checks run on the raw value, which is then stored escaped, so a later read
				// returns escaped text.
				if(!IsValidString(value))			
					throw new RoutingCatalogParseException("Error:  TargetId is null or Empty in RoutingCatalogTarget");
				
				_TargetId = Sage.Xml.XmlStringEscape.Escape(value);
			}
		}


		public string ExecutionEnvironment
		{
			get
			{
				// The getter re-checks the value, so a target that was never given an environment
				// throws when read instead of returning null.
				if(_ExecutionEnvironment != "managed" && _ExecutionEnvironment != "unmanaged")
					throw new RoutingCatalogParseException("Error:  ExecutionEnvironment must be 'managed' or 'unmanaged' in RoutingCatalogTarget");

				return _ExecutionEnvironment;
			}
			set
			{
				if(value != "managed" && value != "unmanaged")
					throw new RoutingCatalogParseException("Error:  ExecutionEnvironment must be 'managed' or 'unmanaged' in RoutingCatalogTarget");

				_ExecutionEnvironment = value;				
			}
		}
				

		public string QualifiedTypeName
		{
			get
			{
				if(!IsValidString(_QualifiedTypeName))
					throw new RoutingCatalogParseException("Error:  QualifiedTypeName is null or Empty in RoutingCatalogTarget");

				return _QualifiedTypeName;
			}
			set
			{
				if(!IsValidString(value))
					throw new RoutingCatalogParseException("Error:  QualifiedTypeName is null or Empty in RoutingCatalogTarget");
				
				_QualifiedTypeName = value;
			}
		}


		public string Assembly
		{
			get
			{
				if(!IsValidString(_Assembly))
					throw new RoutingCatalogParseException("Error:  Assembly is null or Empty in RoutingCatalogTarget");

				return _Assembly;
			}
			set
			{
				if(!IsValidString(value))
					throw new RoutingCatalogParseException("Error:  Assembly is null or Empty in RoutingCatalogTarget");
				
				_Assembly = value;
			}
		}

		
		public string Location
		{
			get
			{
				// Only the exact lowercase words pass; "Local" throws.
				if(_Location != "local" && _Location != "remote")
					throw new RoutingCatalogParseException("Error:  Location must be 'local' or 'remote' in RoutingCatalogTarget");
				
				return _Location;
			}
			set
			{
				if(value != "local" && value != "remote")
					throw new RoutingCatalogParseException("Error:  Location must be 'local' or 'remote' in RoutingCatalogTarget");
				
				_Location = value;
			}
		}


		public string URI
		{
			// No check is made. A catalog element without a URI stores an empty string, which Xml
			// then leaves out.
			get{ return _URI; }
			set{ _URI = value; }
		}

			
		public string HasReturnParams
		{
			get
			{		
				if(_HasReturnParams != "true" && _HasReturnParams != "false")
					throw new RoutingCatalogParseException("Error:  HasReturnParams must be 'true' or 'false' in RoutingCatalogTarget");

				return _HasReturnParams;
			}

			set
			{
				if(value != "true" && value != "false")
					throw new RoutingCatalogParseException("Error:  HasReturnParams must be 'true' or 'false' in RoutingCatalogTarget");

				_HasReturnParams = value;
			}
		}
		

		public string XPathExpression
		{
			get{ return _XPathExpression; }

			set{ _XPathExpression = value; }
		}


		public bool HasXPathExpression
		{
			// True only for a non-null, non-empty expression.
			get{ return IsValidString(_XPathExpression); }
		}


		public string CacheTarget
		{
			get
			{
				if(_CacheTarget != "false" && _CacheTarget != "true")
					throw new RoutingCatalogParseException("Error:  CacheTarget must be 'true' or 'false' in RoutingCatalogTarget");

				return _CacheTarget;
			}

			set
			{
				if(value != "false" && value != "true")
					throw new RoutingCatalogParseException("Error:  CacheTarget must be 'true' or 'false' in RoutingCatalogTarget");

				_CacheTarget = value;
			}
		}


		public string FactoryId
		{
			get{ return _FactoryId; }
			set{ _FactoryId = value; }
		}


		public string CodebaseKey
		{
			get{ return _Codebase; }

			// Keeps the key as given and also caches its expansion from AssemblyLoader, so
			// ExpandedCodebasePath stays in step with it.
			set
			{
				_Codebase = value;
				_ExpandedCodebase = AssemblyLoader.ExpandCodebaseKey(value);
			}
		}


		public string ExpandedCodebasePath
		{
			get{ return _ExpandedCodebase; }	
		}

		
		public string Xml
		{
			get
			{					 
				StringBuilder sb = new StringBuilder();
				// Reads the fields directly, skipping the getters' checks. Null fields are
				// formatted as empty text, and TargetId is written as stored, since it was already
				// escaped when set.
				sb.AppendFormat("<TargetComponent TargetId='{0}' ExecutionEnvironment='{1}' QualifiedTypeName='{2}' Assembly='{3}' ", 
									_TargetId, 
									_ExecutionEnvironment, 
									_QualifiedTypeName, 
									_Assembly);

				// append each valid non-user defined attribute
				FormatIfValid("Location='{0}' ", _Location, ref sb);
				FormatIfValid("URI='{0}' ", _URI, ref sb);				
				FormatIfValid("HasReturnParams='{0}' ", _HasReturnParams, ref sb);
				FormatIfValid("XPathExpression='{0}' ", _XPathExpression, ref sb);
				FormatIfValid("CacheTarget='{0}' ", _CacheTarget, ref sb);
				FormatIfValid("FactoryId='{0}' ", _FactoryId, ref sb);
				FormatIfValid("Codebase='{0}' ", _Codebase, ref sb);

				// append user defined attributes
				FormatUserDefinedXmlExtensions(ref sb);

				return sb.ToString();
			}
		}

		#endregion


		#region IXmlExtender Members

		/// <summary>
		/// Refuses the eleven catalog names. The value is stored raw and escaped only when Xml
		/// writes it.
		/// </summary>
		public string this[string attrName] 
		{
			get{ return _xmlExtender[attrName]; }
			set
			{
				ValidateUserAttribute(attrName);
				_xmlExtender[attrName] = value;
			}
		}

		public string InnerXml
		{
			get{ return _xmlExtender.InnerXml; }
			set{ _xmlExtender.InnerXml = value; }
		}

		#endregion


		private void InitUserDefinedAttributes(XmlElement targetNode)
		{
			// Writes straight to the extender, bypassing ValidateUserAttribute, because the schema
			// names are already filtered here. Values come back from the DOM unescaped.
			foreach(XmlAttribute attr in targetNode.Attributes)
			{				
				if(!IsSchemaAttribute(attr.Name)) // save off user-defined attributes
					_xmlExtender[attr.Name] = attr.Value;				
			}
		}
	

		private void InitUserDefinedInnerXml(XmlElement targetNode)
		{
			// Inner markup is kept as raw XML and later written back verbatim.
			_xmlExtender.InnerXml = targetNode.InnerXml;
		}
			
	
		private bool IsSchemaAttribute(string attrName)
		{
			switch(attrName)
			{
				case "TargetId":
				case "ExecutionEnvironment":
				case "QualifiedTypeName":
				case "Assembly":
				case "Location":
				case "URI":
				case "HasReturnParams":
				case "XPathExpression":
				case "CacheTarget":
				case "FactoryId":
				// The XML name is "Codebase", although the property that holds it is CodebaseKey.
				case "Codebase":
					return true;			
			}

			return false;
		}


		private void ValidateUserAttribute(string attrName)
		{
			if(IsSchemaAttribute(attrName))
				throw new RoutingCatalogParseException(String.Format("Cannot use pre-defined attribute {0} as a user-defined attribute.", attrName));
		}
				

		private void FormatIfValid(string format, string s, ref StringBuilder sb)
		{
			if(IsValidString(s))
				sb.AppendFormat(format, Sage.Xml.XmlStringEscape.Escape(s));
		}		


		private bool IsValidString(string s)
		{
			return (null != s) && (s.Length > 0);
		}


		private void FormatUserDefinedXmlExtensions(ref StringBuilder sb)
		{
			// The four branches reduce to: write the user attributes if there are any, then "/>"
			// when there is no inner XML, or ">inner</TargetComponent>" when there is. Example:
			// with Priority=2 and no inner XML, this appends Priority='2' />.
			if(!_xmlExtender.HasAttributes && !_xmlExtender.HasInnerXml)			
				sb.Append("/>");							
			else if(_xmlExtender.HasAttributes && !_xmlExtender.HasInnerXml)
			{
				FormatUserDefinedAttributes(ref sb);
				sb.Append("/>");
			}
			else if(!_xmlExtender.HasAttributes && _xmlExtender.HasInnerXml)
				sb.AppendFormat(">{0}</TargetComponent>", _xmlExtender.InnerXml);
			else if(_xmlExtender.HasAttributes && _xmlExtender.HasInnerXml)
			{
				FormatUserDefinedAttributes(ref sb);						
				sb.AppendFormat(">{0}</TargetComponent>", _xmlExtender.InnerXml);
			}
		}


		private void FormatUserDefinedAttributes(ref StringBuilder sb)
		{
			// make a copy of the attributes collection
			// must go forward through collection in order to follow
			// specified order
			StringCollection attrList = new StringCollection();

			// Keys come out in insertion order, so user attributes are written in the order they
			// were first added. Setting a key again keeps its first position.
			foreach(string attrName in _xmlExtender.Attributes.Keys)
				attrList.Add(attrName);

			for(int i=0; i<attrList.Count; ++i)
			{
				string attrName = attrList[i];
				string attrVal = _xmlExtender.Attributes[attrName];

				// Names are written as they are; only values are escaped.
				sb.AppendFormat("{0}='{1}' ", attrName, Sage.Xml.XmlStringEscape.Escape(attrVal));
			}
		}
	}	


	#region XmlExtenderImpl class

	/// <summary>
	/// Lazily creates its attribute collection, so a target without user attributes allocates none
	/// until Attributes or the indexer is touched.
	/// </summary>
	internal class XmlExtenderImpl
	{
		private NameValueCollection _attributes;
		private string _innerXml;


		internal bool HasInnerXml
		{
			get{ return (null != _innerXml) && _innerXml.Length > 0; }
		}

		internal string InnerXml
		{
			get{ return _innerXml; }
			set{ _innerXml = value; }
		}


		internal bool HasAttributes
		{
			// Checks the field rather than the Attributes property, so asking does not create the
			// collection.
			get{ return (null != _attributes) && _attributes.Count > 0; }
		}

		internal string this[string attrName]
		{
			get{ return Attributes[attrName]; }			 
			
			set{ Attributes[attrName] = value; }
		}

		internal NameValueCollection Attributes
		{
			get
			{
				if(null == _attributes)
					_attributes = new NameValueCollection();

				return _attributes;
			}
		}
	}

	#endregion
}
