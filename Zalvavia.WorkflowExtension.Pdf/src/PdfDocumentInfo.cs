/*
 * Plain holder of per-document PDF facts, such as security flags, link lists, page count and font
 * data, kept in mutable internal fields with no logic of its own. Most fields are nullable, so
 * "not set" stays distinct from false or empty.
 */
using System.Collections.Immutable;
using Zalvavia.PDFiumCore;

namespace Zalvavia.Workflow.Extension.Pdf;

internal class PdfDocumentInfo
{
	internal DateTimeOffset? _openTime;

	internal bool? _corrupt;

	internal bool? _isUserPasswordSet;

	internal bool? _isNonStandardSecurity;

	internal ImmutableArray<LinkInfo>? _bookmarks;

	internal bool _bookmarksDestinationsChecked;

	internal ImmutableArray<LinkInfo>? _hyperlinks;

	internal bool _hyperlinksDestinationsChecked;

	internal Dictionary<string, int>? _namedDestinations;

	internal int? _pageCount;

	internal bool? _validXref;

	internal ImmutableArray<FontInfo>? _fonts;

	internal bool? _fontsFound;
}
