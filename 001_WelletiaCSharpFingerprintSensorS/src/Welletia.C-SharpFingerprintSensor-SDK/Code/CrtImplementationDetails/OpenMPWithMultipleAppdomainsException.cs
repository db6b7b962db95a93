/*
 * Exception type with no added state; the protected constructor lets serialization rebuild it, and
 * the public one makes an empty instance.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace CrtImplementationDetails {

    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public OpenMPWithMultipleAppdomainsException() { }
    }
}
