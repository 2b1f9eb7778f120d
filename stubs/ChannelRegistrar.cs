// Stand-in for the maker's framework: Sage.Remoting.ChannelRegistrar, which registers
// the .NET remoting client channel that a remote message target's URI needs.
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace Sage.Remoting
{
	public class ChannelRegistrar
	{
		/// <summary>
		/// Registers a client channel for the scheme of the URI, once.
		/// </summary>
		public void RegisterClient(string uri)
		{
			if (uri.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase))
			{
				lock (typeof(ChannelRegistrar))
				{
					if (ChannelServices.GetChannel("tcp") == null)
					{
						ChannelServices.RegisterChannel(new TcpClientChannel(), false);
					}
				}
			}
		}
	}
}
