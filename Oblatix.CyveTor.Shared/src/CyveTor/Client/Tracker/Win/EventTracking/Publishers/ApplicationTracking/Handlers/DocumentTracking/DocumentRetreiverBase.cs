using System;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.CyveTor.Shared.Logging;

namespace CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    /// <summary>
    /// A retriever that asks its application for the document only when the process is the one it knows.
    /// </summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            if (!CheckForProcess(application))
                return null;
            try
            {
                return RetrieveDocument(application);
            }
            catch (Exception e)
            {
                // An application that cannot be reached shows no document.
                Logger.Log(e);
                return null;
            }
        }

        protected abstract bool CheckForProcess(ApplicationInfo application);

        protected abstract DocumentInfo RetrieveDocument(ApplicationInfo application);

        protected string GetProcessName(ApplicationInfo application)
        {
            return application.ProcessName ?? string.Empty;
        }
    }
}
