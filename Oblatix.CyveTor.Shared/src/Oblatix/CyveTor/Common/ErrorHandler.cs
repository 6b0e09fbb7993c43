using System;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Common
{
    /// <summary>
    /// Takes the errors that pages show to the user and logs them.
    /// </summary>
    public static class ErrorHandler
    {
        public static void Handle(Exception exception, object context)
        {
            if (exception != null)
                Logger.Log(exception);
        }
    }
}
