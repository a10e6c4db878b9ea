/*
 * Exception type for a failed network adapter change, carrying a message and optionally an inner
 * exception.
 */
using System;

namespace NetworkAdapters
{
    class SetAdapterFailedException : Exception
    {
        public SetAdapterFailedException(String message) : base(message)
        {
        }

        public SetAdapterFailedException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
