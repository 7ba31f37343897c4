/*
 * An exception type that only carries a message.
 */
using System;

namespace DRAVALIN.CommonUtility
{
    public class UtException : Exception
    {
        public UtException(string aMessage)
            : base(aMessage)
        {
        }
    }
}
