/*
 * Parses a page-selection text such as "1, 3-5, last" into 0-based page indexes and ranges, then
 * answers whether a given page index is chosen. TryParse splits the text on commas and hands each
 * piece to TryParsePageSpec, which uses TryParsePageIndex for a single number and for each end of
 * a range. If any piece fails to parse, the whole parse fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Workflow.Extension.Pdf;

internal class PageSelection
{
    private readonly bool _allPages;
    private readonly int _pageCount;
    /// <summary>
    /// Holds boxed ints for single 0-based pages and Tuple&lt;int,int&gt; for inclusive ranges;
    /// entries of any other type never match.
    /// </summary>
    private readonly IEnumerable<object> _selectedPages;

    public PageSelection(bool allPages, int pageCount, IEnumerable<object> selectedPages = null)
    {
        _allPages = allPages;
        _pageCount = pageCount;
        _selectedPages = selectedPages ?? [];
    }

    public bool IsPageSelected(int pageIndex)
    {
        // The index must lie in 0..pageCount-1 before the selection is consulted, so out-of-range
        // numbers that parsing accepted select nothing; e.g. with 5 pages, "9" parses to 8 but
        // matches no page.
        return pageIndex >= 0 && pageIndex < _pageCount && (_allPages || _selectedPages.Any(o =>
        {
            if (o is int index && index == pageIndex) return true;
            if (o is Tuple<int, int> range && pageIndex >= range.Item1 && pageIndex <= range.Item2) return true;
            return false;
        }));
    }

    public static bool TryParsePageIndex(string s, int pageCount, out int index)
    {
        // "last" maps to pageCount - 1, e.g. 9 for a 10-page document.
        if (string.Equals("last", s, StringComparison.Ordinal))
        {
            index = pageCount - 1;
            return true;
        }

        if (!int.TryParse(s, out index))
        {
            return false;
        }

        // Converts the 1-based number in the text to a 0-based index, so "3" becomes 2.
        index = index - 1;
        return true;
    }

    public static bool TryParsePageSpec(string s, int pageCount, out object pageNumberOrRange)
    {
        pageNumberOrRange = null;
        // Any dash means a range; because empty parts are dropped, "3-" or "-3" yield one element
        // and fail, so a negative single number cannot be given.
        if (s.Contains('-'))
        {
            var rangeElems = s.Split('-', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (rangeElems.Length != 2)
            {
                return false;
            }

            if (!TryParsePageIndex(rangeElems[0], pageCount, out int from))
            {
                return false;
            }

            if (!TryParsePageIndex(rangeElems[1], pageCount, out int to))
            {
                return false;
            }

            // Reversed ranges such as "5-2" are rejected; "2-last" with 10 pages becomes (1, 9).
            if (from > to)
            {
                return false;
            }

            pageNumberOrRange = Tuple.Create(from, to);
            return true;
        }

        if (!TryParsePageIndex(s, pageCount, out int page))
        {
            return false;
        }

        pageNumberOrRange = page;
        return true;
    }

    public static bool TryParse(string s, int pageCount, out PageSelection pageSelection)
    {
        pageSelection = null;
        // Null, empty or "*" selects every page; a string made only of commas parses to an empty
        // list and selects none.
        var allPages = string.IsNullOrEmpty(s) || string.Equals("*", s, StringComparison.Ordinal);
        var pagesSpec = allPages ? Array.Empty<string>() : s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var selectedPages = new List<object>();
        foreach (var pageSpec in pagesSpec)
        {
            if (!TryParsePageSpec(pageSpec, pageCount, out object pageNumberOrRange))
            {
                return false;
            }

            selectedPages.Add(pageNumberOrRange);
        }

        pageSelection = new PageSelection(allPages, pageCount, selectedPages);
        return true;
    }
}
