/*
 * Declares what the batch main window offers its presenter and model, with rows addressed by a
 * string key. It covers clearing results, reading, refreshing and resetting grid rows, switching a
 * row between run and stop, deleting rows, adding rows from XML nodes, and the dialogs it inherits
 * from IDialogManager.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Windows.Forms;
using System.Xml;
using Zalvavia.eValidator.BatchProcessing.Model;
using Zalvavia.eValidator.BatchProcessing.Properties;
using Zalvavia.eValidator.SharedLib;

namespace Zalvavia.eValidator.BatchProcessing;

[SupportedOSPlatform("windows")]
public interface IMainForm : IForm, IDialogManager
{
	void ResetResults(bool promptUser);
	void ResetResultsByKey(string key);
	PMainForm GetPresenter();
	Dictionary<string, string> GetRowData(string key);
	Dictionary<string, object> GetRowDataTags(string key);
	void RefreshRow(string key, string setting);
	void SetRunOrStop(string key, bool isRun);
	IEnumerable<string> GetRowKeys();
	void DeleteSelectedRows(bool deleteAll = false);
	bool AddRowFromFile(XmlNode nRow);
	void AddRowFromFileWithRescan(XmlNode nRow);
	void AddRowCell(string key, string name, string text);
	void ResetRunningStatus();
	void ResetRowData(string key);
	void EnableRowResizing();
}
