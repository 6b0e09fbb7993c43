using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.AutoCAD
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.Cache)]
    public class AutoCADRetriever : DocumentRetreiverBase
    {
        private readonly Dictionary<string, DocumentInfo> cache = new Dictionary<string, DocumentInfo>();

        /// 0x8001010A - RPC_E_SERVERCALL_RETRYLATER
        private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010A;

        protected override bool CheckForProcess(ApplicationInfo application)
        {
            // Matches only the process named "acad", in any letter case.
            return GetProcessName(application).Equals("acad", StringComparison.OrdinalIgnoreCase);
        }

        protected override DocumentInfo RetrieveDocument(ApplicationInfo application) => GetDocumentFromAutoCAD();

        private DocumentInfo GetDocumentFromAutoCAD()
        {
            DocumentInfo result = null;
            dynamic acadApplication = null;

            try
            {
                // Attaches to an AutoCAD instance already running and registered in the Running
                // Object Table; it throws when none is found, and the exception passes to the
                // caller.
                acadApplication = Marshal.GetActiveObject("AutoCAD.Application");
                dynamic doc = acadApplication.ActiveDocument;
                // An unsaved or absent drawing yields no document, so nothing is reported.
                if (string.IsNullOrEmpty(doc.FullName))
                    return null;

                result = new DocumentInfo();
                // Caption is the file name without folder or extension, e.g. "C:\Plans\Floor1.dwg"
                // gives "Floor1".
                result.Description = System.IO.Path.GetFileNameWithoutExtension(doc.FullName);
                result.DocumentIdentifier = doc.FullName;
                result.DocumentType = Oblatix.CyveTor.Shared.DocumentTracking.DocumentTypes.File;
            }
            finally
            {
                // Releases the application proxy on both success and exception; the document proxy
                // is not released here.
                if (acadApplication != null)
                    Marshal.ReleaseComObject(acadApplication);
            }

            return result;
        }
    }
}
