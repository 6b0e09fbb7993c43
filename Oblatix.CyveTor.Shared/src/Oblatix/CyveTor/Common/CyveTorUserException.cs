using System;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// An error whose message is meant for the user.
    /// </summary>
    public class CyveTorUserException : Exception
    {
        public CyveTorUserException(string message) : base(message)
        {
        }
    }
}
