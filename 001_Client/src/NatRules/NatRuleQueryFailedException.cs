/*
 * Exception type for a failed NAT rule query, carrying a message and optionally an inner
 * exception.
 */
using System;

namespace NatRules
{
    class NatRuleQueryFailedException : Exception
    {
        public NatRuleQueryFailedException(String message) : base(message)
        {
        }

        public NatRuleQueryFailedException(String message, Exception inner) : base(message, inner)
        {
        }
    }
}
