/*
 * Tests the parser that turns "/key:value" and "/flag" arguments into a dictionary. It also tests
 * the natural-order comparers, which sort runs of digits by their numeric value.
 */
using Xunit;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;

namespace Zalvavia.Workflow.Common.Tests;

public class CommandLineArgsTests
{
    [Fact]
    public void ParsesFlagsAndKeyValuePairsAsTheRunnerWritesThem()
    {
        // "stray" has no leading slash and is dropped, so five arguments give four entries. Values
        // are split at the first colon only, which is why C:\cfg\eValidator survives intact.
        var args = new[] { "/batch_mode", "/profile:Check eCTD.xml", "/config:C:\\cfg\\eValidator", "stray", "/Report:out" };

        var parsed = args.ParseCommandLineArgs();

        Assert.Equal(string.Empty, parsed["batch_mode"]);
        Assert.Equal("Check eCTD.xml", parsed["profile"]);
        Assert.Equal("C:\\cfg\\eValidator", parsed["config"]);
        // /Report is read back under report, so keys do not depend on case.
        Assert.Equal("out", parsed["report"]);
        Assert.Equal(4, parsed.Count);
    }

    [Fact]
    public void RepeatedKeyKeepsLastValue()
    {
        // The second argument is passed as null. /CULTURE overwrites /culture because the keys
        // match regardless of case, leaving one entry with the last value.
        var parsed = StringArrayExtensions.ParseCommandLineArgs(new[] { "/culture:de-DE", "/CULTURE:en-US" }, null);

        Assert.Equal("en-US", Assert.Single(parsed).Value);
    }
}

public class NaturalSortTests
{
    [Fact]
    public void NumbersSortByValue()
    {
        var sorted = new[] { "seq10", "seq9", "Seq2", "seq1a" }.Order(new NaturalSortComparer(StringComparison.OrdinalIgnoreCase)).ToArray();

        // seq1a comes before Seq2 because 1 < 2, and seq9 before seq10 because 9 < 10 as numbers;
        // case is ignored.
        Assert.Equal(new[] { "seq1a", "Seq2", "seq9", "seq10" }, sorted);
    }

    [Fact]
    public void GenericComparerSortsDescendingWhenAsked()
    {
        // false gives descending order. The keys are numerically 2, 10 and 1, so they come out as
        // 0010, 0002, 0001.
        var folders = new SortedDictionary<string, string>(new NaturalSortComparer<string>(false)) { ["0002"] = "", ["0010"] = "", ["0001"] = "" };

        Assert.Equal(new[] { "0010", "0002", "0001" }, folders.Keys);
    }
}
