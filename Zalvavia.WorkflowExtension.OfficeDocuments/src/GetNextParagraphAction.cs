/*
 * Takes the next paragraph from a Word document that the word manager already holds, turns it into
 * a small XML description and stores that XML as a string in a workflow variable. Execute first
 * marks success, then stops through HandleError if the document is not loaded or no paragraph is
 * left. Building the result starts from the paragraph's plain text and can add its original XML,
 * its SPL-format text, numbering details resolved by GetCorrespondingLevel, and its table column
 * and row. Before saving, every element and attribute name is reduced to its local name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
	public class GetNextParagraphAction : IWorkflowExtensionAction
	{
		public IEnumerable<string> Parameters { get; } = new HashSet<string> {
			"save_error_to", "save_success_to", "report_error", "file_path", "save_result_to", "include_spl_text", "include_original_xml"
		};

		private readonly IWorkflowEngine _engine;
		private readonly IWordManager _wordManager;

		public GetNextParagraphAction(IWorkflowEngine engine, IWordManager wordManager)
		{
			_engine = engine;
			_wordManager = wordManager;
		}

		public string Id => ActionIds.GetNextParagraph.ToString();
		public string Category => "Office Documents";
		public string Subject => "Word documents";

		public string Name => "Get next paragraph";

		public string LicenseKey => "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string saveError = parameters.GetParameterResolved( "save_error_to" );
			string saveSuccess = parameters.GetParameterResolved( "save_success_to" );
			// The value is trimmed, so a whitespace-only name becomes empty and the
			// result-building block below is skipped.
			string saveResult = parameters.GetParameterResolved( "save_result_to" ).Trim();
			bool reportError = _engine.BoolFromString( parameters.GetParameterResolved( "report_error", false, "false" ) );
			string filePath = parameters.GetParameterResolved( "file_path" );
			bool includeSplText = _engine.BoolFromString( parameters.GetParameterResolved( "include_spl_text", false, "false" ) );
			bool includeOriginalXml = _engine.BoolFromString( parameters.GetParameterResolved( "include_original_xml", false, "false" ) );

			// Success is recorded before any work; each error path passes saveSuccess on to
			// HandleError.
			if ( !string.IsNullOrEmpty( saveSuccess ) )
				_engine.SetVariable( saveSuccess, true );

			if ( !_wordManager.TryGetWordDocument( filePath, out WordDocument wordDocument ) )
			{
				_engine.HandleError( action, saveSuccess, saveError, reportError, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_document_not_loaded", "The document has to be loaded before using this" ) );
				return;
			}

			if ( !wordDocument.TryGetNextParagraph( out Paragraph? paragraph ) )
			{
				// This branch passes false where the other branches pass reportError, so running
				// out of paragraphs is handled with reporting off whatever the report_error
				// parameter says.
				_engine.HandleError( action, saveSuccess, saveError, false, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_no_more_paragraphs", "No more paragraphs available." ) );
				return;
			}

			// Without a result variable the paragraph has still been taken by TryGetNextParagraph,
			// but nothing is stored.
			if ( !string.IsNullOrEmpty( saveResult ) && paragraph != null )
			{
				try
				{
					StringBuilder xmlBuilder = new StringBuilder();
					paragraph.AppendParagraphText( xmlBuilder );
					NumberingProperties? numberingProperties = paragraph.GetNumberingProperties();
					// The starting shape is <paragraph><text>plain text</text></paragraph>; the
					// optional parts below are appended to this root in a fixed order.
					XDocument resultDoc = new XDocument( new XElement( "paragraph", new XElement( "text", xmlBuilder.ToString() ) ) );

					if ( resultDoc.Root == null )
						throw new Exception( _engine.Localization.GetWithDefault( "i18n_office_error_xml_could_not_be_constructed", "Construction of the return XmlDocument failed!" ) );

					if ( includeOriginalXml )
						resultDoc.Root.Add( new XElement( "originalXml", XElement.Parse( paragraph.OuterXml ) ) );

					if ( includeSplText )
					{
						StringBuilder xmlSplBuilder = new StringBuilder();
						paragraph.AppendParagraphTextSplFormat( xmlSplBuilder );
						// XElement.Parse needs exactly one well-formed root element from the SPL
						// builder; anything else throws and lands in the catch below.
						resultDoc.Root.Add( XElement.Parse( xmlSplBuilder.ToString() ) );
					}

					if ( numberingProperties != null )
					{
						var level = GetCorrespondingLevel( numberingProperties, paragraph );
						// A missing numbering id gives an empty numberingId element, and a level
						// that cannot be resolved is written as the text "unknown".
						resultDoc.Root.Add( new XElement( "numbering", new object[] {
							new XElement( "numberingId", numberingProperties.NumberingId?.Val?.ToString() ),
							new XElement( "level", level == null ? "unknown" : XElement.Parse( level.OuterXml ) )
						} ) );
					}

					var tableInformation = paragraph.GetTableInformation();
					// Item1 is written as the column and Item2 as the row.
					if ( tableInformation != null )
						resultDoc.Root.Add( new XElement( "table", new object[] {
							new XElement( "column", tableInformation.Item1 ),
							new XElement( "row", tableInformation.Item2 )
						} ) );

					// Names lose their namespace, so w:p becomes p and w:val="1" becomes val="1",
					// and xmlns declarations are dropped; two attributes sharing a local name
					// would make ReplaceAttributes throw into the catch below.
					foreach ( XElement elem in resultDoc.Root.DescendantsAndSelf() )
					{
						elem.Name = elem.Name.LocalName;
						elem.ReplaceAttributes( elem.Attributes().Where( xa => !xa.IsNamespaceDeclaration ).Select( xattrib => new XAttribute( xattrib.Name.LocalName, xattrib.Value ) ) );
					}

					_engine.SetVariableWithIndirection( saveResult, resultDoc.ToString() );

				}
				catch ( Exception ex )
				{
					// Any failure while building the XML, parse errors included, is reported under
					// this one extraction message with the exception attached.
					_engine.HandleError( action, saveSuccess, saveError, reportError, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_extracting_data", "Error while extracting result data" ), ex );
				}
			}
		}

		/// <summary>
		/// Resolves numId and ilvl to the Level definition through the numbering part. Returns null
		/// if the paragraph has no Document ancestor or either lookup fails.
		/// </summary>
		internal static Level? GetCorrespondingLevel( NumberingProperties numberingProperties, Paragraph paragraph )
		{
			int? numberingId = numberingProperties.NumberingId?.Val?.Value;
			// A missing ilvl counts as level 0.
			int numberingLevel = numberingProperties.NumberingLevelReference?.Val?.Value ?? 0;

			OpenXmlElement? currentElement = paragraph;
			// Walks up to the Document root because the numbering part is reachable only from
			// there. It starts at the paragraph, since numbering taken from a style lies outside it.
			while ( currentElement != null && !( currentElement is Document ) )
				currentElement = currentElement.Parent;

			if ( currentElement == null )
				return null;

			// The loop only stops on a non-null element when that element is a Document, so this
			// cast holds.
			Document document = (Document) currentElement;

			// A missing main part or numbering part makes this null and the method returns null.
			NumberingInstance? numberingInstance = document.MainDocumentPart?.NumberingDefinitionsPart?.Numbering.Descendants<NumberingInstance>().FirstOrDefault( numberingInstanceLocal => numberingInstanceLocal.NumberID?.Value == numberingId );
			if ( numberingInstance == null )
				return null;

			AbstractNum? abstractNumber = document.MainDocumentPart?.NumberingDefinitionsPart?.Numbering.Descendants<AbstractNum>().FirstOrDefault( abstractNum => abstractNum.AbstractNumberId?.Value == numberingInstance.AbstractNumId?.Val?.Value );
			if ( abstractNumber == null )
				return null;

			// For example numId 3 points to an instance with abstractNumId 1, and ilvl 2 then
			// selects the Level with index 2 inside AbstractNum 1; if no Level matches, the result
			// is null.
			return abstractNumber.Descendants<Level>().FirstOrDefault( level => level.LevelIndex?.Value == numberingLevel );
		}
	}
}
