/*
 * Thrown to abort a save. Callers keep the failing DBResult's message instead of the exception
 * text.
 */
using System;

namespace HcUtility.Core
{
    public class ModelDbException : Exception
    {
        public ModelDbException()
            : base("exception message")
        {
        }

        public ModelDbException(string message)
            : base(message)
        {
        }

        public ModelDbException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
