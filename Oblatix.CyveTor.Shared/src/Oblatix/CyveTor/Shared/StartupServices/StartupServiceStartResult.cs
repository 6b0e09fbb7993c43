namespace Oblatix.CyveTor.Shared.StartupServices
{
    public enum StartupServiceStartResult
    {
        /// <summary>
        /// Started; for the controller: every service started.
        /// </summary>
        Success,

        /// <summary>
        /// Started; the controller goes on with the next service.
        /// </summary>
        Continue,

        /// <summary>
        /// Not started; the controller starts no further service.
        /// </summary>
        Failure
    }
}
