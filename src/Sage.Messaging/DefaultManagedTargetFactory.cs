using System.Runtime.InteropServices;

using Sage.Remoting;
using Sage.Activation;

namespace Sage.Messaging
{
    [ClassInterface(ClassInterfaceType.None)]
    internal class DefaultManagedTargetFactory : IMessageTargetFactory
    {
        #region IMessageTargetFactory Members

        /// <summary>
        /// catTarget must be a RoutingCatalogTarget; the as-cast hands ProbeForAssembly null for
        /// any other implementation.
        /// </summary>
        public object Create(IRoutingCatalogTarget catTarget, string msgTypeDescriptor, object arg)
        {
            // Load the Assembly needed by MessageTarget.
            System.Reflection.Assembly assembly = ProbeForAssembly(catTarget as RoutingCatalogTarget);

            // Only the exact, case-sensitive string "local" creates in-process; any other
            // Location, including null, goes through URI.
            if ("local" == catTarget.Location)
            {
                // Create the MessageTarget in the target's AppDomain.
                return assembly.CreateInstance(catTarget.QualifiedTypeName);
            }
            else
            {
                // Setup remoting stuff
                ChannelRegistrar cr = new ChannelRegistrar();
                // The client channel is registered before GetObject so the returned proxy can
                // reach URI.
                cr.RegisterClient(catTarget.URI);

                // Create the MessageTarget in the target's AppDomain.
                // Get a remote object ref to the MessageTarget.
                System.Type messageTargetType = assembly.GetType(catTarget.QualifiedTypeName);
                return System.Activator.GetObject(messageTargetType, catTarget.URI);
            }
        }

        #endregion

        private System.Reflection.Assembly ProbeForAssembly(RoutingCatalogTarget catTarget)
        {
            return AssemblyLoader.Load(catTarget.Assembly, catTarget.ExpandedCodebasePath);
        }
    }
}
