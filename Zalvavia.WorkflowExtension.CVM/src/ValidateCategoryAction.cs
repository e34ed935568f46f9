/*
 * Checks whether a text belongs to an expected category. It builds a token profile of the text and
 * ranks that profile against stored category profiles. Execute reads its parameters with defaults
 * and takes the text from input_text or else from input_file. It then picks a tokenizer, profiler
 * and ranker for the chosen algorithm and passes them to Compare. It walks the ranking to find the
 * expected category's rank and score, and decides validity from min_confidence and min_difference.
 * Results go to engine variables. Category profiles come from XML files under the engine's config
 * path, loaded on first use into static lazy dictionaries keyed by sub-directory path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiler;
using Zalvavia.Workflow.Extension.CVM.Categorization.Profiles;
using Zalvavia.Workflow.Extension.CVM.Categorization.Rankers;
using Zalvavia.Workflow.Extension.CVM.Categorization.Tokenizers;
using Zalvavia.Workflow.Extension.CVM.Categorization.Utils;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.CVM;

public class ValidateCategoryAction:IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly ILogger<ValidateCategoryAction> _logger;

	/// <summary>
	/// These are static, so loaded profiles are shared by all instances. Each constructor replaces
	/// both Lazy objects, so loading happens on the first access after the most recent
	/// construction.
	/// </summary>
	private static Lazy<Dictionary<string, List<TokenProbabilityProfile>>> _ngramProfilesLazy;
	private static Lazy<Dictionary<string, List<TokenCountProfile>>> _shortWordsProfilesLazy;

	/// <summary>
	/// Each name is a directory under Profiles. The ngram name is also the algorithm value that
	/// selects the n-gram branch in Execute.
	/// </summary>
	private const string ProfilesDirNgram = "ngram";
	private const string ProfilesDirShortWords = "shortWords";

	private static Dictionary<string, List<TokenProbabilityProfile>> NgramProfiles
		=> _ngramProfilesLazy.Value;

	private static Dictionary<string, List<TokenCountProfile>> ShortWordsProfiles
		=> _shortWordsProfilesLazy.Value;

	public IEnumerable<string> Parameters
	{
		get;
	} = new HashSet<string>
	{
		"expected_category",
		"input_file",
		"input_text",
		"algorithm",
		"parent_category",
		"max_token_length",
		"token_count",
		"min_confidence",
		"min_difference",
		"report_error",
		"save_confidence_to",
		"save_valid_to",
		"save_error_to",
		"save_ranking_to",
		"save_rank_to",
		"create_finding_if_invalid"
	};

	public ValidateCategoryAction(IWorkflowEngine engine, ILogger<ValidateCategoryAction> logger)
	{
		_engine = engine;
		_logger = logger;

		// The factory runs only when NgramProfiles is first read in Execute. A missing profile
		// directory therefore surfaces there, as the loader's ArgumentException, and not in this
		// constructor.
		_ngramProfilesLazy = new Lazy<Dictionary<string, List<TokenProbabilityProfile>>>(()
			=> LoadCategoryProfiles<TokenProbabilityProfile>(
				Path.Combine(_engine.Config.ConfigPath, "Repositories", "CVM", "Profiles", ProfilesDirNgram)));

		_shortWordsProfilesLazy = new Lazy<Dictionary<string, List<TokenCountProfile>>>(()
			=> LoadCategoryProfiles<TokenCountProfile>(
				Path.Combine(_engine.Config.ConfigPath, "Repositories", "CVM", "Profiles", ProfilesDirShortWords)));
	}

	public string Id => ActionIds.ValidateCategory.ToString();
	public string Category => "Content Validation Module";
	public string Subject => "Language/Category validation";
	public string Name => "Validate Category";
	public string LicenseKey => "eCTD";

	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		// Parameters (limits) for profiling
		if(!int.TryParse(parameters.GetParameterResolved("max_token_length"), out var maxTokenLength))
			maxTokenLength = 4;

		// A missing or non-numeric value falls back to the default: 4 for max_token_length and 300
		// for token_count.
		if (!int.TryParse(parameters.GetParameterResolved("token_count"), out var tokenCount))
			tokenCount = 300;

		// Parameters for scoring
		if (!double.TryParse(parameters.GetParameterResolved("min_confidence"), out var minConfidence))
			minConfidence = 20;

		// Both thresholds are compared with scores multiplied by 100, so the default 20 means a 20
		// percent score.
		if (!double.TryParse(parameters.GetParameterResolved("min_difference"), out var minDifference))
			minDifference = 5;

		// Parameters for result placement
		var expectedCategory = parameters.GetParameterResolved("expected_category");
		// Only the validity and confidence targets have default variable names. The other save_*
		// targets are written only when they are given and not blank.
		var validTargetName = parameters.GetParameterResolved("save_valid_to", false, "CVM.valid");
		var confidenceTargetName = parameters.GetParameterResolved("save_confidence_to", 
			false, "CVM.probability");

		// Misc parameters
		var documentText = parameters.GetParameterResolved("input_text");
		var documentFile = parameters.GetParameterResolved("input_file");

		var errorTargetName = parameters.GetParameterResolved("save_error_to");
		var rankingTargetName = parameters.GetParameterResolved("save_ranking_to");
		var rankTargetName= parameters.GetParameterResolved("save_rank_to");

		var findingOnError = _engine.BoolFromString(
			parameters.GetParameterResolved("create_finding_if_invalid", false, "true"));

		var errorOnError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", 
			false, "false"));

		// input_text takes precedence. The file is read only when the text is blank and the file
		// exists, and File.Exists is false for a null or empty path.
		if (string.IsNullOrWhiteSpace(documentText) && File.Exists(documentFile)) 
			documentText = File.ReadAllText(documentFile);

		// With no text from either source the error is handled and the method returns before any
		// result variable is set.
		if (string.IsNullOrWhiteSpace(documentText))
		{
			_engine.HandleError(action, validTargetName, errorTargetName, errorOnError, string.Empty,
				_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_cvm_no_text_input",
					"No text to validate. {0}", string.IsNullOrWhiteSpace(documentFile) ? "" : documentFile));

			return;
		}

		var parentCategory = parameters.GetParameterResolved("parent_category");

		// Lower-casing makes the choice case-insensitive, so "NGram" selects the ngram branch.
		var algorithm = parameters.GetParameterResolved("algorithm", false,
			"shortwords").ToLowerInvariant();

		_logger.LogInformation("CVM Starting validation for \"{0}\"", documentFile);
		var sw = new Stopwatch();
		sw.Start();

		List<Tuple<string, double>> ranks;

		switch (algorithm)
		{
			case ProfilesDirNgram:

				// Enumerable.Range(2, maxTokenLength) yields maxTokenLength consecutive lengths
				// starting at 2. The default 4 gives the n-gram lengths 2, 3, 4 and 5.
				var ngramTokenizer = new NGramUnderscoreFillTokenizer(
					Enumerable.Range(2, maxTokenLength));

				var profiler = new TokenProbabilityProfiler(tokenCount);
				var ranker = new TokenPercentageRanker();

				// parent_category must equal a key produced by the loader: the empty string for
				// the profile root, otherwise a directory path with a trailing separator such as
				// "a/" or "a/b/". Any other value makes the indexer throw KeyNotFoundException,
				// and null makes it throw ArgumentNullException.
				ranks = Compare(NgramProfiles[parentCategory], documentText, ngramTokenizer, profiler, ranker);
				break;

			case "shortwords":

				// With both arrays empty, only whitespace ends a word. Other non-letters inside a
				// word are dropped, so "it's" becomes the token "its".
				var bindingCharsToKeep = Array.Empty<char>();
				var additionalBreakingChars = Array.Empty<char>();

				// Here maxTokenLength is the longest word kept. With the default 4, "house" is
				// discarded, and a value of 0 or less removes the limit.
				var shortWordsTokenizer = new WordTokenizer(maxTokenLength, bindingCharsToKeep,
					additionalBreakingChars);

				var shortWordsProfiler = new TokenCountProfiler(tokenCount);
				var shortWordsRanker = new PercentageContainedRanker();

				ranks = Compare(ShortWordsProfiles[parentCategory], documentText, shortWordsTokenizer,
					shortWordsProfiler, shortWordsRanker);
				break;

			default:
				// An unknown algorithm is handled as an error before any result variable is set.
				_engine.HandleError(action, validTargetName, errorTargetName, errorOnError, string.Empty,
					_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_cvm_invalid_algorithm",
						"\"{0}\" is not a valid algorithm", algorithm));
				return;
		}

		// data for output
		var ranking = new StringBuilder();
		// rank is the 1-based position in the ranker's order. A rankExpectedCategory of 0
		// afterwards means the expected category never matched.
		var rank = 1;
		var rankExpectedCategory = 0;
		var probExpectedCategory = 0d;

		foreach (var ranked in ranks)
		{
			// Each entry is written as "rank;category;score;" with invariant formatting, so two
			// categories give, for example, "1;A;0.42;2;B;0.3;".
			ranking.Append(rank) // 1.
				.Append(';')
				.Append(ranked.Item1) // category
				.Append(';')
				.Append(ranked.Item2.ToString(CultureInfo.InvariantCulture)) // probability
				.Append(';');

			// expected category
			if (ranked.Item1.Equals(expectedCategory, StringComparison.InvariantCultureIgnoreCase))
			{
				// The match is case-insensitive, and a null expected category never matches. If
				// several names match, the last one wins and the rank variable is written once for
				// each match.
				rankExpectedCategory = rank;
				// Scaling by 100 puts the score on the thresholds' percentage scale, so 0.15
				// becomes 15.
				probExpectedCategory = ranked.Item2 * 100;

				if (!string.IsNullOrWhiteSpace(rankTargetName))
					_engine.SetVariable(rankTargetName, rankExpectedCategory);
			}

			rank++;
		}

		// no profile for expected category
		if (rankExpectedCategory == 0)
		{
			// An expected category that has no profile under the parent is handled as an error,
			// and no ranking, confidence or validity is written.
			_engine.HandleError(action, validTargetName, errorTargetName, errorOnError, string.Empty,
				_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_cvm_invalid_category",
					"The expected category \"{0}\" is unknown", expectedCategory));

			return;
		}

		// The result is invalid when the expected score is below min_confidence. It is also
		// invalid when the expected category is not first and the first-ranked score exceeds it by
		// more than min_difference. With the defaults, 0.15 gives 15 < 20, which is invalid. Rank
		// 2 at 0.30 against a first-ranked 0.40 differs by 10 > 5, which is also invalid. At rank
		// 1 only the confidence check applies.
		var rankingString = ranking.ToString();

		// validity is determined by context
		var invalid = probExpectedCategory < minConfidence || (rankExpectedCategory != 1 &&
		                                                 ((ranks[0].Item2 * 100) - probExpectedCategory) > minDifference);

		// set returns
		if (!string.IsNullOrWhiteSpace(rankingTargetName))
			_engine.SetVariable(rankingTargetName, rankingString);

		// The confidence is written whether or not the category is judged valid.
		if (!string.IsNullOrWhiteSpace(confidenceTargetName))
			_engine.SetVariable(confidenceTargetName, probExpectedCategory);

		if (!string.IsNullOrWhiteSpace(validTargetName))
		{
			// Stores the negation of invalid, so true means the text passed both checks.
			_engine.SetVariable(validTargetName, !invalid);
		}

		// create finding
		if (invalid && findingOnError)
			_engine.Reporting.AddFindingPdf(action, documentFile, null, false, "Please check the language of the file \"" +
				documentFile + "\" manually.");

		sw.Stop();

		_logger.LogInformation("CVM Finished validation for \"{0}\" with a certainty of {1} after a time of {2}",
			documentFile, probExpectedCategory, sw.Elapsed);

		_logger.LogInformation("CVM Ranking for \"{0}\": {1}", documentFile, rankingString);
	}

	/// <summary>
	///     Gets the probabilities of document profile corresponds to a single category
	/// </summary>
	/// <param name="categoryProfiles">The possible categories</param>
	/// <param name="documentText">The document text to compare</param>
	/// <param name="tokenizer">Tokenizer strategy</param>
	/// <param name="profiler">Profiling Strategy</param>
	/// <param name="ranker">Document profile comparison algorithm</param>
	/// <typeparam name="TProfile">Used profile type</typeparam>
	/// <returns>The probabilities of document profile corresponds to a single category</returns>
	private List<Tuple<string, double>> Compare<TProfile>(List<TProfile> categoryProfiles, string documentText, 
		ITokenizer tokenizer, IProfiler<TProfile> profiler, IRanker<TProfile> ranker) where TProfile : Categorization.Interfaces.IProfile
	{
		// The document is profiled with the same tokenizer and profiler type as the stored
		// profiles, and the ranker orders the category profiles against it. Only each profile's
		// name and score are kept, in the ranker's order, which Execute treats as rank order.
		var documentProfile = profiler.CreateProfile("DocumentProfile", tokenizer, documentText);
		return ranker.Rank(categoryProfiles, documentProfile).Select(rank => Tuple.Create(rank.Item1.Name, rank.Item2)).ToList();
	}

	/// <summary>
	///     Loads the profiles saved in the given directory and its subdirectories, grouped by category
	/// </summary>
	/// <param name="storagePath">The directory to use</param>
	/// <typeparam name="TProfile">The profile type to use</typeparam>
	private static Dictionary<string, List<TProfile>> LoadCategoryProfiles<TProfile>(string storagePath,
		ILogger logger = null)
	{
		// The recursive walk starts at the root with an empty key. A message is logged only when a
		// logger is given.
		var profilesPerCategory = new Dictionary<string, List<TProfile>>();
		LoadCategoryProfiles(profilesPerCategory, storagePath, string.Empty, logger);

		if(logger != null)
			logger.LogInformation("CVM Successfully loaded Profiles");

		return profilesPerCategory;
	}

	// recursion
	private static void LoadCategoryProfiles<TProfile>(Dictionary<string, List<TProfile>> allProfiles, 
		string storagePath, string parentCategory, ILogger logger = null)
	{
		// rootPath is kept so that every level combines the root with the full accumulated key
		// instead of nesting the path twice.
		var rootPath = storagePath;

		if (!string.IsNullOrWhiteSpace(parentCategory))
			storagePath = Path.Combine(storagePath, parentCategory);
		else
			parentCategory = string.Empty;

		// A missing directory throws, which aborts the entire load.
		if (!Directory.Exists(storagePath))
			throw new ArgumentException();

		var categoryDir = new DirectoryInfo(storagePath);
		// Only *.profile files directly in this directory belong to this key. Files in
		// subdirectories go under their own keys.
		var profileFiles = categoryDir.EnumerateFiles("*.profile", SearchOption.TopDirectoryOnly).ToArray();
		var profiles = new List<TProfile>(profileFiles.Length);

		var deserializer = new XmlSerializer(typeof(TProfile));

		// A single try wraps the loop, so the first file that fails stops the rest of this
		// directory. Profiles read before it are kept, and the list is still stored.
		try
		{
			foreach (var profileFile in profileFiles)
				using (var fs = profileFile.OpenRead())
					profiles.Add((TProfile)deserializer.Deserialize(fs));
		}
		catch (Exception e)
		{
			if (logger != null)
				logger.LogError(e, "CVM Unable to load Profiles from {0}.", storagePath);
		}

		// Dictionary.Add throws on a duplicate key, but each key here is a distinct directory
		// path.
		allProfiles.Add(parentCategory, profiles);

		// Each subdirectory is loaded under the key parent + name + separator, giving "a/" and
		// then "a/b/".
		foreach (var directory in categoryDir.EnumerateDirectories())
			LoadCategoryProfiles(allProfiles, rootPath, parentCategory + directory.Name + Path.DirectorySeparatorChar);
	}
}
