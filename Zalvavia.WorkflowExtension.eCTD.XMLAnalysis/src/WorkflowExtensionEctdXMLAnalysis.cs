/*
 * Entry point of the eCTD XML analysis extension, together with static helpers shared by its
 * actions. Initialize builds a dependency-injection container holding the engine, the lock
 * provider, the logger factory and a BackboneManager, and returns the IWorkflowExtensionAction
 * services it resolves; Dispose releases that container. The helpers read engine variables such as
 * r_app_path and r_app_sequence to find the previous index file, to decide from a baseline cache
 * whether a file's MD5 check can be skipped, and to record which sequences a file reference points
 * into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using System.Xml;
using static Zalvavia.Workflow.Common.XmlHelper;
using static Zalvavia.Workflow.Common.WorkflowEngineExtensions;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public sealed class WorkflowExtensionEctdXMLAnalysis : IWorkflowExtension, IDisposable
	{
		private ServiceProvider _serviceProvider;


		/// <summary>
		/// Each call builds a new container, and the returned actions resolve their dependencies
		/// from it, so the provider has to stay alive until Dispose.
		/// </summary>
		public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
		{
			ServiceCollection services = new ServiceCollection();
			services.AddSingleton<IWorkflowEngine>(engine);
			services.AddSingleton<ILockProvider>(lockProvider);
			services.AddSingleton<IBackboneManager, BackboneManager>();
			services.AddSingleton<ILoggerFactory>(loggerFactory);
			services.AddLogging();

			services.AddWorkflowActions(typeof(WorkflowExtensionEctdXMLAnalysis).Assembly);

			_serviceProvider = services.BuildServiceProvider();
			return _serviceProvider.GetServices<IWorkflowExtensionAction>();
		}

		public void Cleanup()
		{	
		}

		public int GetMaxThreads()
		{
			/// -1: unlimited
			return -1;
		}

		public void InitializeThread(object param)
		{
		}

		public void FinalizeThread(object param)
		{
		}

		public void Dispose()
		{
			// The null-conditional call makes this a no-op when Initialize never ran.
			_serviceProvider?.Dispose();
		}
		/// <summary>
		/// Walks down from the base sequence (or r_app_sequence when none is given) to
		/// r_app_sequence_initial and returns the first non-empty index path. For example, with
		/// base "0005" and initial "0002" it tries 0004, 0003 and 0002. A non-numeric base returns
		/// "" at once, and an unparseable initial leaves minS at 0.
		/// </summary>
		internal static string GetPreviousIndexFile(IWorkflowEngine engine, IBackboneManager backboneManager, string currentIndexFile, string baseSequence = null)
		{
			string app_path = engine.GetVariable<string>("r_app_path");
			string firstSeq = baseSequence;
			if (string.IsNullOrEmpty(baseSequence))
			{
				firstSeq = engine.GetVariable<string>("r_app_sequence");
			}
			string minimumSeq = engine.GetVariable<string>("r_app_sequence_initial");

			if (!int.TryParse(firstSeq, out int nSeqOfCurrentFile))
			{
				return "";
			}

			int.TryParse(minimumSeq, out int minS);

			for (int j = nSeqOfCurrentFile - 1; j >= minS; j--)
			{
				string prevIndexFile = backboneManager.GetSpecifiedIndexFile(j.ToString("0000"), currentIndexFile);
				if (string.IsNullOrEmpty(prevIndexFile))
				{
					// A sequence folder that exists but has no index stops the search with ""
					// instead of going on to an older sequence.
					if (backboneManager.GetListOfAllSequenceFolders(app_path).ContainsKey(j.ToString("0000")))
					{
						// index found but empty
						return "";
					}

					// index not found
					continue;
				}

				// index found
				return prevIndexFile;
			}
			return "";
		}

		/// <summary>
		/// Returns true only when baseline optimization is on, a previous cache document exists,
		/// and the cache item keyed by file + "/MD5" holds the file's current last write time in
		/// sortable "s" form (yyyy-MM-ddTHH:mm:ss). Any exception is logged and gives false.
		/// </summary>
		internal static bool CheckPreviousMd5ValidationResults(IWorkflowEngine engine, ILogger logger, string file)
		{
			if (!engine.GetVariable<bool>("r_baseline_optimization_enabled", false))
			{
				return false;
			}
			XmlDocument previousCache = engine.GetVariable<XmlDocument>("r_baseline_optimization_previous_cache", null);
			if (previousCache == null)
			{
				return false;
			}

			bool skip = false;
			try
			{
				// The path is made XML-compliant before it is placed inside the single-quoted
				// XPath predicate.
				string xpath_file = XmlHelper.MakeStringXmlCompliant(file);
				xpath_file = XmlHelper.ReplaceNonXmlChars(xpath_file);
				XmlNode cachedItem = previousCache.SelectSingleNode("//item[@key='" + xpath_file + "/MD5']");
				if (cachedItem != null)
				{
					string cachedLastWriteTime = cachedItem.InnerText;
					if (cachedLastWriteTime.Equals(new FileInfo(file).LastWriteTime.ToString("s")))
					{
						skip = true;
					}
				}

				// On a skip, the entry is written back with the current timestamp, and
				// r_baseline_optimization_show_skipped adds a separate file + "/MD5!" entry.
				if (skip)
				{
					// output to cache if enabled
					engine.Reporting.OutBaselineOptimizationCache("overwrite", file + "/MD5", new FileInfo(file).LastWriteTime.ToString("s"));

					// also log skips if enabled
					if (engine.GetVariable<bool>("r_baseline_optimization_show_skipped", false))
					{
						engine.Reporting.OutBaselineOptimizationCache("append", file + "/MD5!", "skipped");
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Error in CheckPreviousMD5ValidationResults - file will not be skipped!");
				skip = false;
			}

			return skip;
		}



		/// <summary>
		/// Resolves a reference relative to originalFile's folder and, when the result lies inside
		/// r_app_path, records its sequence. The sequence goes into refSeqs unless it is the
		/// current r_app_sequence or already listed, and into missingSeqs when sequencesFound lacks
		/// it. Both lists are changed in place; a null, empty or out-of-context reference changes
		/// nothing.
		/// </summary>
		internal static void AllocateSequence(IBackboneManager backboneManager, IWorkflowEngine engine, string file, string originalFile, List<string> refSeqs, List<string> missingSeqs, SortedDictionary<string, string> sequencesFound)
		{
			if (!string.IsNullOrEmpty(file))
			{
				file = backboneManager.BuildFullPath(Path.GetDirectoryName(originalFile), file.Replace('/', Path.DirectorySeparatorChar), false); // returns empty if file is not in context
				if (!string.IsNullOrEmpty(file) && backboneManager.IsFileInContextFolder(file, engine.GetVariable<string>("r_app_path"), false))
				{
					string seqNr = IO.GetSequenceFromFilePath(engine, file, null, null);
					if (!refSeqs.Contains(seqNr) && !seqNr.Equals(engine.GetVariable<string>("r_app_sequence")))
					{
						refSeqs.Add(seqNr);
					}
					// Unlike the refSeqs check, this one does not exclude the current sequence, so
					// the current sequence is added here whenever sequencesFound lacks it.
					if (!sequencesFound.ContainsKey(seqNr) && !missingSeqs.Contains(seqNr))
					{
						missingSeqs.Add(seqNr);
					}
				}
			}
		}
	}
}
