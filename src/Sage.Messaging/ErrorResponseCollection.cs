/*
 * Holds the nested errors of an ErrorResponse in insertion order. It offers indexed and target-id
 * lookup, a readable multi-line summary, and an XML fragment of flat Error elements that
 * ErrorResponse wraps in its own Errors element.
 */
using System.Collections;       // for ArrayList
using System.Text;              // for StringBuilder
using System.Runtime.InteropServices; // interop stuff

namespace Sage.Messaging
{
    ///<summary>A collection of ErrorResponses.</summary>
    [ComVisible(false)]
    internal class ErrorResponseCollection : IErrorResponses
    {
        private ArrayList _errors = new ArrayList();

        #region IErrorResponses Members

        public IEnumerator GetEnumerator()
        {
            return _errors.GetEnumerator();
        }

        /// <summary>
        /// The index is not checked here, so an index outside 0..Count-1 throws from ArrayList.
        /// </summary>
        public IErrorResponse Item(int index)
        {
            return (IErrorResponse)_errors[index];
        }

        public IErrorResponse Find(string targetId)
        {
            IErrorResponse result = null;

            // Iterate through responses for a match.
            foreach (IErrorResponse response in _errors)
            {
                // The first entry whose TargetId is string-equal wins, so later duplicates are
                // never returned. Null means nothing matched.
                if (response.TargetId == targetId)
                {
                    // Found it! Save it and break out
                    result = response;
                    break;
                }
            }

            return result;
        }

        public int Count
        {
            get
            {
                return _errors.Count;
            }
        }

        public string FormattedErrorString
        {
            get
            {
                string result = string.Empty;

                // An empty collection yields string.Empty rather than the header line alone.
                if (_errors.Count > 0)
                {
                    StringBuilder sb = new StringBuilder("The following message target returned multiple errors:\r\n");

                    foreach (IErrorResponse error in _errors)
                    {
                        // The TargetId and Code parts are left out when empty or zero. An error
                        // with only a message prints as "has message: x" on its own line.
                        if (error.TargetId != null && error.TargetId != string.Empty)
                        {
                            sb.AppendFormat("Target Id: {0} ", error.TargetId);
                        }
                        if (error.Code != 0)
                        {
                            sb.AppendFormat("with Code: {0} ", error.Code);
                        }
                        sb.AppendFormat("has message: {0}\r\n", error.Message);
                    }

                    result = sb.ToString();
                }

                return result;
            }
        }

        public string Xml
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                foreach(IErrorResponse error in _errors)
                {
                    // Attribute values are inserted as they are, without escaping. ErrorResponse
                    // escapes TargetId and Message in its setters, and an empty collection yields
                    // an empty string.
                    sb.AppendFormat("<Error TargetId='{0}' Code='{1}' Message='{2}' />",error.TargetId,error.Code,error.Message);
                }

                return sb.ToString();
            }
        }

        public void Add(IErrorResponse err)
        {
            _errors.Add(err);
        }

        #endregion
    }
}
