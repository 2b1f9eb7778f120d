using System;
using System.IO;                        // for Directory
using System.Runtime.InteropServices;   // for COM interop attributes

namespace Sage.Messaging
{
    /// <summary>
    /// Factory for creating MessageBoards.
	/// Equivalent to Factory Method pattern.
    /// </summary>
    [Guid("722B0E6B-B010-3BD4-AD30-A7FD534B4598")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Solvinor.PlatformServices.Messaging.MessageBoardFactory")]
    public class MessageBoardFactory : MarshalByRefObject, IMessageBoardFactory, IMessageBoardFactory2
    {
        /// <summary>
        /// Creates a MessageBoard using default routing catalog location.
        /// </summary>
        /// <returns>A new MessageBoard object reference.</returns>
        public static IMessageBoard CreateMessageBoardFromDefaultCatalogFile()
        {
            // Same result as Make.
            return Make();
        }

        /// <summary>
        /// Creates a MessageBoard using default routing catalog location.
        /// </summary>
        /// <returns>A new MessageBoard object reference.</returns>
        public static IMessageBoard Make()
        {
            return new MessageBoard();
        }

        /// <summary>
        /// Creates a MessageBoard loading the supplied routing catalog.
        /// </summary>
        /// <param name="routingCatalogFileName">Full path and file name to routing catalog file.</param>
        /// <returns>A new MessageBoard object reference.</returns>
        public static IMessageBoard CreateMessageBoardFromCatalogFile(string routingCatalogFileName)
		{
			return new MessageBoard(routingCatalogFileName);
		}

        /// <summary>
        /// Creates a MessageBoard. The parameter is the directory where a collection of 
        /// routing catalogs exist. Each routing catalog is read and at the end they are 
        /// all combined into one routing catalog.
        /// </summary>
        /// <param name="pathToCatalogFolder">the directory to where routing catalogs exist.</param>
        /// <returns>A MessageBoard object reference.</returns>
        public static IMessageBoard CreateMessageBoardFromCatalogFolder(string pathToCatalogFolder)
        {
            // Checked up front, so a missing folder raises RoutingCatalogParseException wrapping
            // DirectoryNotFoundException.
            if (!Directory.Exists(pathToCatalogFolder))
            {
                throw new RoutingCatalogParseException("Catalog Folder not found.",
                                                        new DirectoryNotFoundException(pathToCatalogFolder + " Does not exist."));
            }

            // Get all xml files in a directory and combine into one.
            IRoutingCatalog cat = CombineAllCatalogs(pathToCatalogFolder);

            // The board gets the merged catalog's messages, not the merged catalog itself, so it
            // builds its own catalog from them.
            return new MessageBoard(cat.RoutingCatalogMessages);
        }

        private static IRoutingCatalog CombineAllCatalogs(string pathToCatalogFolder)
        {
            // Starts empty, so a folder with no xml files yields a board with an empty catalog.
            IRoutingCatalog combinedCatalog = new MessageRoutingCatalog();
            // Only files directly in the folder are read. Catalogs are merged in the order
            // GetFiles returns them.
            string [] filenames = Directory.GetFiles(pathToCatalogFolder,"*.xml");
            IRoutingCatalog catalog;

            foreach (string filename in filenames)
            {
                catalog = new MessageRoutingCatalog(filename);
                combinedCatalog.MergeCatalog(catalog);
            }

            return combinedCatalog;
        }

        /// <summary>
        /// Creates a MessageBoard using IRoutingCatalogMessages and create the routing catalog file.
        /// </summary>
        /// <param name="routingCatalogMsgs">Full path and file name to routing catalog file.</param>
        /// <returns>A new MessageBoard object reference.</returns>
        public static IMessageBoard CreateMessageBoardFromRoutingCatalogMessages(IRoutingCatalogMessages routingCatalogMsgs)
        {
            return new MessageBoard(routingCatalogMsgs);
        }

        /// <summary>
        /// Attempt to keep clients alive to avoid the lease expiration problem.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            // Allow infinite lease time
            return null;
        }

        #region IMessageBoardFactory Members

        /// <summary>
        /// These explicit interface members forward to the static methods, so interface callers and
        /// static callers get the same behaviour.
        /// </summary>
        IMessageBoard IMessageBoardFactory.CreateMessageBoardFromDefaultCatalogFile()
        {
            return Make();
        }

        IMessageBoard IMessageBoardFactory.CreateMessageBoardFromCatalogFile(string routingCatalogFileName)
        {
            return MessageBoardFactory.CreateMessageBoardFromCatalogFile(routingCatalogFileName);
        }

        IMessageBoard IMessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(IRoutingCatalogMessages routingCatalogMsgs)
        {
            return MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(routingCatalogMsgs);
        }

        #endregion

        #region IMessageBoardFactory2 Members


        IMessageBoard IMessageBoardFactory2.Make()
        {
            return MessageBoardFactory.Make();
        }

        IMessageBoard IMessageBoardFactory2.CreateMessageBoardFromCatalogFolder(string pathToCatalogFolder)
        {
            return MessageBoardFactory.CreateMessageBoardFromCatalogFolder(pathToCatalogFolder);
        }

        #endregion
    }
}
