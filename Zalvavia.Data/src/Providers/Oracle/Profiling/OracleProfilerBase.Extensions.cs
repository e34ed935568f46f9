/*
 * Accumulates per-line profiling results into coverage figures for one code object. CodeCoverage
 * keys LineCoverage entries by line number. Each LineCoverage collects visit records through
 * AddVisit and derives its totals from them on every read. A line with no records has a null
 * VisitCount and is left out of RelevantLines, so Coverage is the share of recorded lines that ran
 * at least once.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Zalvavia.Data.Providers.Oracle.Schema;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Profiling
{
	internal class CodeCoverage
	{
		public DbSchemaObjectType ObjectType { get; private set; }
		public string Name { get; private set; }
		public Dictionary<int, LineCoverage> Lines { get; private set; }
		public int TotalLines { get { return Lines.Count; } }
		public int RelevantLines { get { return Lines.Values.Count(l => l.VisitCount != null); } }
		public int VisitedLines { get { return Lines.Values.Count(l => (l.VisitCount != null) && (l.VisitCount > 0)); } }
		/// <summary>
		/// For example, 4 relevant lines of which 3 were visited give 75.0; with no relevant lines
		/// the result is 0, so there is no division by zero.
		/// </summary>
		public double Coverage { get { return RelevantLines == 0 ? 0 : (VisitedLines * 100.0) / RelevantLines; } }

		public CodeCoverage(DbSchemaObjectType objectType, string name)
		{
			ObjectType = objectType;
			Name = name;
			Lines = new Dictionary<int, LineCoverage>();
		}
	}

	internal class LineCoverage
	{
		private class LineVisit
		{
			public int Count { get; private set; }
			public long MinTime { get; private set; }
			public long MaxTime { get; private set; }
			public long TotalTime { get; private set; }

			public LineVisit(int count, long totalTime, long minTime, long maxTime)
			{
				Count = count;
				TotalTime = totalTime;
				MinTime = minTime;
				MaxTime = maxTime;
			}
		}

		private readonly List<LineVisit> _Visits;
		private readonly string _Code;

		public int? VisitCount { get { return _Visits.Count <= 0 ? (int?)null : _Visits.Sum(v => v.Count); } }
		/// <summary>
		/// Stored times are summed and then divided by 1000 on output, and integer division
		/// truncates the remainder.
		/// </summary>
		public long TotalTime { get { return _Visits.Count <= 0 ? 0 : _Visits.Sum(v => v.TotalTime) / 1000; } }
		/// <summary>
		/// Total time is divided by the total count times 1000; for example, visits totalling 6000
		/// over a count of 3 give 6000 / 3000 = 2, and a count sum of zero returns 0.
		/// </summary>
		public long AvgTime { get { return _Visits.Count <= 0 ? 0 : ((_Visits.Sum(v => v.Count) <= 0) ? 0 : _Visits.Sum(v => v.TotalTime) / (_Visits.Sum(v => v.Count) * 1000)); } }
		public long MinTime { get { return _Visits.Count <= 0 ? 0 : _Visits.Min(v => v.MinTime) / 1000; } }
		public long MaxTime { get { return _Visits.Count <= 0 ? 0 : _Visits.Max(v => v.MaxTime) / 1000; } }
		public string Code { get { return _Code; } }

		public LineCoverage(string code)
		{
			_Code = code;
			_Visits = new List<LineVisit>();
		}

		public void AddVisit(int count, long totalTime, long minTime, long maxTime)
		{
			_Visits.Add(new LineVisit(count, totalTime, minTime, maxTime));
		}
	}
}
