/*
 * Keeps EPPlus packages open in a dictionary keyed by file path and turns workflow parameters into
 * a cell range inside one of them. Open builds a package from a file, optionally adding a first
 * worksheet and calculating formulas, then hands it to Add, which drops and disposes any package
 * already under that key. GetAddressedCells looks its package up through GetPackageFromCache, so
 * the document must be opened first and the file_path parameter must match the cached key exactly.
 * Clear disposes every package before emptying the cache.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Keeps one EPPlus package per file path. The cache owns each package: Remove (unless told not
    /// to) and Add dispose the one being dropped or replaced.
    /// </summary>
    public class DocumentManager : IDocumentManager
    {
        private readonly IWorkflowEngine _engine;
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, so "C:\a.xlsx" and
        /// "c:\a.xlsx" are separate entries.
        /// </summary>
        private readonly Dictionary<string, ExcelPackage> _openDocuments = new Dictionary<string, ExcelPackage>();

        public DocumentManager(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public ExcelRange GetAddressedCells(IParameters parameters)
        {
            // Every parameter defaults to an empty string, which the IsNullOrEmpty checks below
            // treat as not given.
            var filePath = parameters.GetParameterResolved("file_path", false, string.Empty);
            var row = parameters.GetParameterResolved("row", false, string.Empty);
            var column = parameters.GetParameterResolved("column", false, string.Empty);
            var address = parameters.GetParameterResolved("address", false, string.Empty);
            var worksheetName = parameters.GetParameterResolved("worksheet", false, string.Empty);
            var rowFrom = parameters.GetParameterResolved("row_from", false, string.Empty);
            var columnFrom = parameters.GetParameterResolved("column_from", false, string.Empty);
            var rowTo = parameters.GetParameterResolved("row_to", false, string.Empty);
            var columnTo = parameters.GetParameterResolved("column_to", false, string.Empty);

            var package = GetPackageFromCache(filePath);
            ExcelWorksheet worksheet;

            try
            {
                // The name must match exactly, case included; when no sheet matches, First throws
                // and the catch rewraps it as an ArgumentException for the "worksheet" parameter.
                worksheet = package.Workbook.Worksheets.First(sheet => sheet.Name.Equals(worksheetName));
            }
            catch (Exception exception)
            {
                throw new ArgumentException(
                    string.Format(
                        _engine.Localization.GetWithDefault("i18n_office_error_worksheet_not_found", "The document does not contain a worksheet with the name \"{0}\""),
                        worksheetName),
                    "worksheet",
                    exception);
            }

            // Address wins over row/column, which wins over the from/to rectangle; with address
            // "B2:C3" and row 1, column 1 both set, the result is B2:C3.
            if (!string.IsNullOrEmpty(address))
            {
                return worksheet.Cells[address];
            }

            // Both row and column are needed; either one alone falls through to the rectangle
            // check. Row "3" and column "2" give the 1-based cell B3.
            if (!string.IsNullOrEmpty(row) && !string.IsNullOrEmpty(column))
            {
                int rowAsInt;
                int columnAsInt;

                try
                {
                    rowAsInt = int.Parse(row);
                    columnAsInt = int.Parse(column);
                }
                catch (Exception exception)
                {
                    throw new FormatException("Unable to convert the row and column to an integer.", exception);
                }

                return worksheet.Cells[rowAsInt, columnAsInt];
            }

            // All four bounds are required; row_from 1, column_from 1, row_to 2, column_to 3 give
            // A1:C2.
            if (!string.IsNullOrEmpty(rowFrom) && !string.IsNullOrEmpty(columnFrom) && !string.IsNullOrEmpty(rowTo) && !string.IsNullOrEmpty(columnTo))
            {
                int rowFromAsInt;
                int columnFromAsInt;
                int rowToAsInt;
                int columnToAsInt;

                try
                {
                    rowFromAsInt = int.Parse(rowFrom);
                    columnFromAsInt = int.Parse(columnFrom);
                    rowToAsInt = int.Parse(rowTo);
                    columnToAsInt = int.Parse(columnTo);
                }
                catch (Exception exception)
                {
                    throw new FormatException("Unable to convert the from and to row and column parameters to an integer.", exception);
                }

                return worksheet.Cells[rowFromAsInt, columnFromAsInt, rowToAsInt, columnToAsInt];
            }

            // Reached when no address is set and neither the single-cell pair nor the four-bound
            // rectangle is complete.
            throw new Exception("No valid address for cells specified.");
        }

        public virtual ExcelPackage GetPackageFromCache(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(
                    string.Format(
                        _engine.Localization.GetWithDefault("i18n_office_error_missing_file_path", "You have to specify a {0}"),
                        "file_path"),
                    "file_path");
            }

            // Opening must come first; a path that was never added, or was removed or cleared,
            // ends here.
            if (!_openDocuments.ContainsKey(filePath))
            {
                throw new Exception(_engine.Localization.GetWithDefault("i18n_office_error_document_not_loaded", "The document has to be loaded before using this."));
            }

            return _openDocuments[filePath];
        }

        public virtual void Add(string filePath, ExcelPackage package)
        {
            // Frees and disposes the previous package under this path before the new one takes its
            // place.
            Remove(filePath);
            _openDocuments.Add(filePath, package);
        }

        /// <summary>
        /// Passing dispose false hands the package back to the caller undisposed; an unknown path
        /// returns false and touches nothing.
        /// </summary>
        public virtual bool Remove(string filePath, bool dispose = true)
        {
            if (!_openDocuments.Remove(filePath, out var package))
            {
                return false;
            }

            if (dispose)
                package.Dispose();
            return true;
        }

        public virtual void Open(System.IO.FileInfo fileInfo, string initialWorksheet, bool calculateFormulas)
        {
            var package = new ExcelPackage(fileInfo);

            // The initial worksheet is added only for a file that does not exist yet; existing
            // files keep their own sheets.
            if (!fileInfo.Exists && !string.IsNullOrEmpty(initialWorksheet))
            {
                package.Workbook.Worksheets.Add(initialWorksheet);
            }

            if (calculateFormulas)
            {
                package.Workbook.Calculate();
            }

            // The full path from FileInfo is the cache key, so later lookups must use that same
            // string.
            Add(fileInfo.FullName, package);
        }

        public IEnumerable<string> GetAllExcelDocumentPaths()
        {
            // ToArray takes a snapshot, so callers can Remove entries while iterating the result.
            return _openDocuments.Keys.ToArray();
        }

        public void Clear()
        {
            // Packages are disposed before the dictionary is emptied so none stays open after
            // losing its last reference here.
            foreach (var package in _openDocuments.Values)
            {
                package.Dispose();
            }

            _openDocuments.Clear();
        }
    }
}
