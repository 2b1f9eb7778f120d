using System.Runtime.InteropServices;
namespace Sage.Messaging
{
  /// <summary>
  /// This delegate signature
  /// matches anything which can handle
  /// a message. 
  /// </summary>
  [ComVisible(false)]
  public delegate void MessageHandler(string xmlTypeDescriptor, object arg);
  /// <summary>
  /// Same arguments as MessageHandler, but the handler returns a string result.
  /// </summary>
  [ComVisible(false)]
  public delegate string MessageWithReturnHandler(string xmlTypeDescriptor, object arg);
}
