/*
 * Creates a COM object for a routing catalog target by treating the target's QualifiedTypeName as
 * a ProgID and instantiating it through Activator. Any failure is rethrown as a
 * MessageBoardInteropException that carries the original exception, including a ProgID lookup that
 * throws and an instance that comes back null.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Messaging
{
    [ClassInterface(ClassInterfaceType.None)]
    internal class DefaultUnmanagedTargetFactory : IMessageTargetFactory
    {
        #region IMessageTargetFactory Members

        public object Create(IRoutingCatalogTarget catTarget, string msgTypeDescriptor, object arg)
        {
            object obj = null;
            
            try
            {
                // Passing true makes GetTypeFromProgID throw for an unregistered ProgID instead of
                // returning null.
                Type type = Type.GetTypeFromProgID(catTarget.QualifiedTypeName,true);

                if (type != null)
                {
                    obj = Activator.CreateInstance(type);
                }

				if (obj == null)
				{
					// This is thrown inside the try, so the catch below wraps it like any other
					// failure.
					throw new System.NullReferenceException(
						string.Format("Cannot create unmanaged target.  Make sure '{0}' Prog ID is registered.", 
                                            catTarget.QualifiedTypeName));
				}
            }
            catch (Exception e)
            {
                throw new MessageBoardInteropException(
                    string.Format("Cannot create unmanaged target.  Make sure '{0}' Prog ID is registered.",
                                             catTarget.QualifiedTypeName), e);
            }

            return obj;
        }

        #endregion
    }
}
