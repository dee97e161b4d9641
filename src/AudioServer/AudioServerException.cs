using System;

namespace Com.VelneLia.AudioServer
{
    /// <summary>
    /// Defines the exception thrown for the errors of the Cardiac Rehab Audio
    /// Server. Other exceptions are wrapped in it.
    /// </summary>
    /// 
    internal class AudioServerException : Exception
    {
        #region Constructors

        /// <summary>
        /// Constructs an exception with the specified message.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        public AudioServerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructs an exception with the specified message and the exception
        /// that caused it.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="inner">
        /// The exception that caused this exception.
        /// </param>
        /// 
        public AudioServerException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion
    }
}
