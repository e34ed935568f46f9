/*
 * Two strings compare equal when they match case-insensitively after blank lines and lines
 * starting with "--" are removed. GetHashCode strips the same way, so values that compare equal
 * also hash equal. Any non-string argument becomes null, and two nulls compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalvavia.Data.Schema
{
  public class CodeBodyComparer : IEqualityComparer
  {
    public bool Equals(object x, object y)
    {
      return string.Equals(Strip(x as string), Strip(y as string), StringComparison.OrdinalIgnoreCase);
    }

    public int GetHashCode(object obj)
    {
      var stripped = Strip(obj as string);
      return stripped != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(stripped) : 0;
    }

    private string Strip(string input)
    {
      if (input == null)
      {
        return null;
      }
      StringBuilder sb = new StringBuilder();
      using (StringReader sr = new StringReader(input))
      {
        while (true)
        {
          string line = sr.ReadLine();
          if (line == null)
          {
            break;
          }
          string trimmed = line.Trim();
          if (trimmed == string.Empty)
          {
            continue;
          }
          if (trimmed.StartsWith("--"))
          {
            continue;
          }
          // Kept lines are appended untrimmed and with no separator, so indentation still counts
          // but line breaks do not: "a\r\n\r\nb" and "a\nb" both become "ab".
          sb.Append(line);
        }
      }
      return sb.ToString();
    }

  }
}
