using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Oblatix.CyveTor.Shared.DocumentTracking;

namespace Plugins.AutoCAD
{
	[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheTitle)]
	public class RobotStructuralAnalysisRetriever : DocumentRetreiverBase
	{

		private readonly Dictionary<string, DocumentInfo> mDocumentInfos = new Dictionary<string, DocumentInfo>();

		private const uint RPC_E_SERVERCALL_RETRYLATER = 0x8001010AU;

		public RobotStructuralAnalysisRetriever()
		{
		}

		protected override bool CheckForProcess(ApplicationInfo application)
		{
			// Matches only a process named RobotStructProgram, in any letter case.
			return string.Equals(application.ProcessName, "RobotStructProgram", StringComparison.OrdinalIgnoreCase);
		}

		protected override DocumentInfo RetrieveDocument(ApplicationInfo application) => GetDocumentFromRobot();

		private DocumentInfo GetDocumentFromRobot()
		{
			dynamic activeObject = null;
			dynamic projetInfo = null;
			try
			{
				activeObject = Marshal.GetActiveObject("Robot.Application");
				// A hidden instance counts as unavailable and throws, as when no instance is
				// running.
				if (activeObject == null || activeObject.Visible == 0)
				{
					throw new Exception("Robot application is not available.");
				}
				projetInfo = activeObject?.Project;
				string projetPath = projetInfo?.FullName;
				// With no project open, the path is empty and no document is reported.
				if (string.IsNullOrEmpty(projetPath))
				{
					return null;
				}
				DocumentInfo document = new DocumentInfo();
				document.DocumentIdentifier = projetPath;
				// Title is the file name only, e.g. "C:\x\beam.rtd" gives "beam.rtd".
				document.Description = Path.GetFileName(projetPath);
				document.DocumentType = DocumentTypes.File;
				return document;
			}
			finally
			{
				// Runs even when an exception is thrown. It releases the project before the
				// application that owns it.
				if (projetInfo != null)
				{
					Marshal.FinalReleaseComObject(projetInfo);
				}
				if (activeObject != null)
				{
					Marshal.FinalReleaseComObject(activeObject);
				}
			}
		}
	}
}
