/*
 * Represents a successful target reply, with optional return parameters parsed from its XML. The
 * raw reply text is kept in the base class and is also split into a ReturnParams collection. When
 * that collection has items, Xml is rebuilt from the target id and those items, instead of
 * returning the stored text.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Solvinor.PlatformServices.Messaging.Utilities
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class SuccessResponse : MessageResponse, ISuccessResponse
	{
		const string _format = "<MessageResponse TargetId=\"{0}\" Status=\"succeeded\" />";
		private IReturnParams _returnParams = null;

		public SuccessResponse()
		{
		}

		public SuccessResponse(string targetId) : base (targetId)
		{
		}

		public SuccessResponse(string targetId, string response) : base (targetId, response)
		{
			BuildReturnParamsCollection (response);
		}
		#region ISuccessResponse Members

		public IReturnParams ReturnParams 
		{
			get	
			{
				// Created on demand so callers can add parameters to a response that has none.
				// Once it has items, the Xml getter switches to the rebuilt form.
				if (_returnParams == null) 
				{
					_returnParams = new ReturnParams();
				}
				return _returnParams; 
			}
			set
			{
				_returnParams = value;
			}
		}
		#endregion

		#region IMessageResponse Members
		
		public override bool IsError 
		{
			get	{ return false; }
		}

		public override string Xml 
		{
			get
			{ 
				// Example: target T with one parameter gives <MessageResponse TargetId="T"
				// Status="succeeded"><ReturnParams>…</ReturnParams></MessageResponse>. Any other
				// content of the stored text is not included.
				if (_returnParams != null && _returnParams.Count > 0)
				{
					StringBuilder sb = new StringBuilder ();
					sb.AppendFormat ("<MessageResponse TargetId=\"{0}\" Status=\"succeeded\">", TargetId);
					sb.Append(_returnParams.Xml);
					sb.Append("</MessageResponse>");
					return sb.ToString();
				}
				else
				{
					return base.Xml; 
				}
			}
			set
			{
				SetTargetId (value);
				BuildReturnParamsCollection (value);
			}
		}

		#endregion

		protected override void FormatResponse()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat (_format, TargetId);
			XmlResponse = sb.ToString();	
		}

		protected void BuildReturnParamsCollection (string response)
		{
			_returnParams = new ReturnParams();
					
			XPathDocument xDoc = new XPathDocument (XmlReader.Create (new StringReader (response)));
			XPathNavigator xNav = xDoc.CreateNavigator();
			XPathNodeIterator xNodeIter = xNav.Select ("//ReturnParam");
				
			while (xNodeIter.MoveNext ())
			{
				_returnParams.Add(new ReturnParam (xNodeIter.Current.GetAttribute("Name", ""), xNodeIter.Current.GetAttribute("Value", ""), xNodeIter.Current.GetAttribute("Type", "")));
			}
			// Calls the base setter directly, so the raw text is stored without re-entering this
			// class's Xml setter, which would parse it again.
			base.Xml = response;
		}
	}
}
