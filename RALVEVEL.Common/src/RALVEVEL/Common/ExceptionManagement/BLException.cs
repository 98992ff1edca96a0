using System;

namespace RALVEVEL.Common.ExceptionManagement
{
    /// <summary>
    /// A business rule that failed; its message is meant for the user.
    /// </summary>
    public class BLException : Exception
    {
        public BLException(string message) : base(message)
        {
        }
    }
}
