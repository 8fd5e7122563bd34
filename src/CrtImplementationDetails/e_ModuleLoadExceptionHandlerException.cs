/*
 * Exceptions report a C++ module that failed to load. The base type adds no state of its own. The
 * subclass also carries a second exception that was raised after the primary one. It stores that
 * exception under the serialization key "NestedException" and reads it back under the same key.
 * Its ToString prints the type, the message, the primary (inner) exception and the nested
 * exception as one framed block.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace CrtImplementationDetails
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Deserialization constructor; the base restores the message and inner exception from the
        /// serialized data.
        /// </summary>
        protected ModuleLoadException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ModuleLoadException(string message)
            : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders: {0} is the runtime type, {1} the message, {2} the inner (primary)
        /// exception and {3} the nested exception.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception mNestedException;

        public Exception NestedException
        {
            get
            {
                return this.mNestedException;
            }
            set
            {
                this.mNestedException = value;
            }
        }

        /// <summary>
        /// The key and type must match what GetObjectData writes, or GetValue cannot find the
        /// value.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            this.NestedException = nestedException;
        }

        public override string ToString()
        {
            // A missing inner or nested exception prints as an empty section between its markers
            // instead of throwing.
            string text = (this.InnerException == null) ? string.Empty : this.InnerException.ToString();
            string text2 = (this.NestedException == null) ? string.Empty : this.NestedException.ToString();
            return string.Format(formatString, new object[]
            {
                this.GetType(),
                (this.Message == null) ? string.Empty : this.Message,
                text,
                text2
            });
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base is called first so the message and inner exception are stored alongside the
            // nested one.
            base.GetObjectData(info, context);
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
    }
}
