/*
 * Schema object for objects defined by code: functions, procedures, triggers, type definitions and
 * views. Each one is stored as a header of leading comments plus a body. Setting Code parses full
 * DDL text into CodeHeader and CodeBody, and reading Code rebuilds a CREATE statement from those
 * two parts. CodeBody is returned after TranslateCode has substituted {schema} and
 * {%table.column%} placeholders, so its value depends on the owning schema's tables. GetDdlAlter
 * expresses a change as a drop followed by a create.
 */
namespace Zalvavia.Data.Schema
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;

  [ObjectType(DbSchemaObjectType.Function)]
  [ObjectType(DbSchemaObjectType.Procedure)]
  [ObjectType(DbSchemaObjectType.Trigger)]
  [ObjectType(DbSchemaObjectType.TypeDef)]
  [ObjectType(DbSchemaObjectType.View)]
  public class DbSchemaCodeObject : DbSchemaBase
  {
    private string _CodeBody;

    [ObjectProperty(false)]
    public string CodeHeader { get; protected set; }

    /// <summary>
    /// Only the body takes part in equality, through CodeBodyComparer. The comparison sees the
    /// translated text, not the stored raw text.
    /// </summary>
    [ObjectProperty(CustomComparerType = typeof(CodeBodyComparer))]
    public virtual string CodeBody
    {
      get
      {
        if (_CodeBody == null)
        {
          return null;
        }
        return TranslateCode(_CodeBody);
      }
      protected set
      {
        _CodeBody = value;
      }
    }

    [ObjectProperty(false)]
    public virtual string Code
    {
      get
      {
        // GetDdlCreate yields a single statement here, so Code is that whole CREATE text.
        return GetDdlCreate().First();
      }
      set
      {
        ParseCode(value);
      }
    }

    public virtual string DdlTypeName
    {
      get { return ObjectType.ToString().ToUpper(); }
    }

    protected DbSchemaCodeObject() { }

    public virtual IEnumerable<string> GetDdlCreate()
    {
      StringBuilder sb = new StringBuilder();
      // The header is emitted only when the schema enables code comments and a header exists.
      if (Schema.ScriptIncludeCodeComments && !string.IsNullOrEmpty(CodeHeader))
      {
        sb.AppendLine(CodeHeader);
        sb.AppendLine();
      }
      sb.AppendFormat("CREATE {0} {1}.{2}", DdlTypeName, Schema.QuotedName, QuotedName);
      sb.AppendLine();
      sb.Append(CodeBody);
      yield return sb.ToString();
    }

    public virtual IEnumerable<string> GetDdlDrop()
    {
      yield return string.Format("DROP {0} {1}.{2}", DdlTypeName, Schema.QuotedName, QuotedName);
    }

    public virtual IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
    {
      // Equals goes through GetDiff, so any differing equality property, which here means the
      // body, triggers drop plus create.
      if (!Equals(oldObject))
      {
        return GetDdlDrop().Concat(GetDdlCreate());
      }
      return Enumerable.Empty<string>();
    }

    private void ParseCode(string code)
    {
      using (var sr = new StringReader(code))
      {
        var headerBuilder = new StringBuilder();
        var bodyBuilder = new StringBuilder();
        // Stays true while leading comment or blank lines are read. The first other line is
        // treated as the CREATE line.
        bool ddlHeader = true;
        var line = sr.ReadLine();
        while (line != null)
        {
          if (ddlHeader)
          {
            if (line.Trim().StartsWith("/*"))
            {
              while (line != null && !line.Trim().EndsWith("*/"))
              {
                headerBuilder.AppendLine(line);
                line = sr.ReadLine();
              }
              if (line != null)
              {
                headerBuilder.AppendLine(line);
              }
            }
            else if (line.Trim().StartsWith("--") || line.Trim() == string.Empty)
            {
              headerBuilder.AppendLine(line);
            }
            else
            {
              // Drops everything up to and including the object name. For name Orders whose quoted
              // form is absent, "CREATE PROCEDURE dbo.Orders (@x int)" leaves "(@x int)".
              ddlHeader = false;
              var objectFragment = ToQE(Name).ToUpper();
              int i = line.ToUpper().IndexOf(objectFragment);
              if (i < 0)
              {
                objectFragment = Name.ToUpper();
                i = line.ToUpper().IndexOf(objectFragment);
              }
              if (i > -1)
              {
                bodyBuilder.AppendLine(line.Substring(i + objectFragment.Length).Trim());
              }
              else
              {
                // If neither form of the name appears, the whole line is kept.
                bodyBuilder.AppendLine(line.TrimEnd());
              }
            }
          }
          else
          {
            bodyBuilder.AppendLine(line.TrimEnd());
          }
          line = sr.ReadLine();
        }
        // Only spaces and line breaks at both ends are trimmed, so tabs survive.
        CodeHeader = headerBuilder.ToString().Trim(' ', '\r', '\n');
        CodeBody = bodyBuilder.ToString().Trim(' ', '\r', '\n');
      }
    }

    /// <summary>
    /// Translates abstract language elements in the CODE BODY to concrete implementation details.
    /// </summary>
    protected virtual string TranslateCode(string code)
    {
      // Translate Schema references to the current
      var replacements = new Dictionary<string, string>();
      replacements["{schema}"] = Schema.Name;

      // Translate datatype references
      // {%table.column%}
      int i = code.IndexOf("{%");
      int end = -1;
      // Each "{%...%}" occurrence is resolved in turn, and scanning stops at an opening marker
      // with no closing "%}".
      while (i >= 0 && i < (code.Length - 2))
      {
        end = code.IndexOf("%}", i + 2);
        if (end < 0)
        {
          break;
        }

        // The reference must split into exactly two dot-separated parts, table and column,
        // otherwise it throws.
        string[] items = code.Substring(i + 2, end - i - 2).Split('.');
        if (items.Length != 2)
        {
          throw new Exception($"Invalid datatype reference {code.Substring(i + 2, end - i - 2)}.");
        }
        string replacement;
        try
        {
          // Table and column are matched case-insensitively. A missing match makes First throw,
          // which is rethrown as an unresolved reference.
          replacement = Schema.Tables.Values
            .Where(t => t.Name.Equals(items[0], StringComparison.OrdinalIgnoreCase)).First()
            .Columns.Values
            .Where(c => c.Name.Equals(items[1], StringComparison.OrdinalIgnoreCase))
            .Select(c => c.DataTypeDdl).First();
        }
        catch
        {
          throw new Exception($"Unable to resolve datatype reference {items[0]}.{items[1]}");
        }
        replacements["{%" + items[0] + "." + items[1] + "%}"] = replacement;
        // Scanning resumes after the closing marker, so each placeholder is read once.
        i = code.IndexOf("{%", end + 2);
      }

      // PERFORM ACTUAL REPLACEMENTS
      string s = code;
      // Keys reuse the placeholder's own text and casing, so each found occurrence is replaced
      // exactly as it was written.
      foreach (string key in replacements.Keys)
      {
        s = s.Replace(key, replacements[key]);
      }

      return s;
    }
  }
}
