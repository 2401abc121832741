using System;

namespace Usgen
{
    /// <summary>
    /// A custom class for command line arguments exceptions
    /// </summary>
    class InvalidArgumentException : Exception
    {
        /// <summary>
        /// The parameter holds the message text passed to Exception.
        /// </summary>
        public InvalidArgumentException(string message) : base(message) { }
    }
}
