/*
 * Holds an ordered list of routing catalog targets behind IRoutingCatalogTargets, with every
 * member implemented explicitly so callers reach it only through that interface. Targets match on
 * TargetId, and Xml joins each target's Xml inside TargetComponents, giving
 * "<TargetComponents></TargetComponents>" when the list is empty.
 */
using System;
using System.Collections;
using System.Text;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.Guid("7486C8DB-19BA-3A42-B7FE-76C56D67D7C1")]
	[System.Runtime.InteropServices.ProgId("Solvinor.PlatformServices.Messaging.RoutingCatalog.RoutingCatalogTargets")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class RoutingCatalogTargets : MarshalByRefObject, IRoutingCatalogTargets
	{
		private ArrayList _targets = new ArrayList();

		public RoutingCatalogTargets()
		{

		}


		/// <summary>
		/// A null lease keeps the remoted instance from being disconnected when a lease would
		/// expire.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}


		#region IRoutingCatalogTargets Members
		
		IEnumerator IRoutingCatalogTargets.GetEnumerator()
		{
			return _targets.GetEnumerator();
		}		
	
		void IRoutingCatalogTargets.Add(IRoutingCatalogTarget target)
		{
			_targets.Add(target);
		}


		/// <summary>
		/// Every target sharing the id is removed, and an unknown id leaves the list unchanged.
		/// </summary>
		void IRoutingCatalogTargets.Remove(string targetId)
		{
			ArrayList list = null;

			// get list of targets to remove
			foreach(IRoutingCatalogTarget target in _targets)
				if(target.TargetId == targetId)
				{
					if(null == list)
						list = new ArrayList();
					
					list.Add(target);
				}

			// remove targets from main list
			if(null != list)
			{
				if(list.Count > 0)
				{
					foreach(object o in list)
						_targets.Remove(o);

					list.Clear();				
				}
			}
		}


		int IRoutingCatalogTargets.Count
		{
			get{ return _targets.Count; }
		}


		/// <summary>
		/// The first target with a matching id is returned, or null when none matches.
		/// </summary>
		IRoutingCatalogTarget IRoutingCatalogTargets.Find(string targetId)
		{
			foreach(IRoutingCatalogTarget target in _targets)
				if(target.TargetId == targetId)
					return target;

			return null;
		}
		
		
		/// <summary>
		/// An index outside 0..Count-1 makes ArrayList throw ArgumentOutOfRangeException.
		/// </summary>
		IRoutingCatalogTarget IRoutingCatalogTargets.Item(int index)
		{
			return (IRoutingCatalogTarget) _targets[index];
		}


		string IRoutingCatalogTargets.Xml
		{
			get
			{
				StringBuilder xml = new StringBuilder();
				xml.Append("<TargetComponents>");

				foreach(IRoutingCatalogTarget target in _targets)
					xml.Append(target.Xml);

				xml.Append("</TargetComponents>");

				return xml.ToString();
			}
		}

		#endregion
	}
}
