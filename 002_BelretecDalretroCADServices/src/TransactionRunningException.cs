/*
 * Declares an exception type with no members of its own; each constructor forwards its arguments
 * to Exception.
 */
using System;

namespace Belretec.Dalretro.CADServices
{
    public class TransactionRunningException : Exception
    {
        public TransactionRunningException() : base() {}

        public TransactionRunningException(string message) : base(message) {}

        /// <summary>
        /// Keeps the caught cause as InnerException.
        /// </summary>
        public TransactionRunningException(string message, Exception inner) : base(message, inner) {}
    }
}
