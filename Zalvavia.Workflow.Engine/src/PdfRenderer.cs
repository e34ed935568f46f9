/*
 * Turns an XML report into a PDF in two stages: an XSL-FO stylesheet from the configured styles
 * directory transforms the report into a .fo file, then Apache FOP, called through IKVM's Java
 * bindings, renders that file to PDF. GeneratePdfReport drives the whole path and keeps its
 * temporary files beside the report. CreatePdf renders an existing .fo file with a configuration
 * file given by path. Both share CreatePdfInternal, which buffers the PDF in memory before writing
 * the target.
 */
using Zalvavia.Configuration;
using Zalvavia.Workflow.Common;
using org.apache.fop.apps;
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Engine
{
	public class PdfRenderer : IPdfRenderer
	{
		private readonly Zalvavia.Workflow.Common.Configuration.IConfiguration _configuration;

		public PdfRenderer(Zalvavia.Workflow.Common.Configuration.IConfiguration configuration)
		{
			_configuration = configuration;
		}

		public void CreatePdf(string config, string xslfo, string target)
		{
			using (FileStream configStream = File.OpenRead(config))
			{
				CreatePdfInternal(configStream, xslfo, target);
			}
		}

		private void CreatePdfInternal(Stream configStream, string xslfo, string target)
		{
			using (ikvm.io.InputStreamWrapper javaConfigStream = new ikvm.io.InputStreamWrapper(configStream))
			{
				// Relative URIs in the FOP configuration resolve against the application's base
				// directory, not the report's directory.
				var factory = FopFactory.newInstance(new java.io.File(AppDomain.CurrentDomain.BaseDirectory).toURI(), javaConfigStream);

				using (JavaOutputStream pdfOutput = new JavaOutputStream())
				{
					var fop = factory.newFop("application/pdf", pdfOutput);
					var transformer = javax.xml.transform.TransformerFactory.newInstance().newTransformer();

					var foSource = new javax.xml.transform.stream.StreamSource(new java.io.File(xslfo));
					var saxResult = new javax.xml.transform.sax.SAXResult(fop.getDefaultHandler());
					// Sending the .fo file through an identity transformer into FOP's SAX handler
					// performs the rendering, and the PDF bytes collect in pdfOutput.
					transformer.transform(foSource, saxResult);

					using (FileStream fileStream = File.Create(target))
					{
						// The target is created only after rendering finishes, and the buffer is
						// rewound because writing left it at the end.
						pdfOutput.Stream.Position = 0;
						pdfOutput.Stream.CopyTo(fileStream);
					}
				}
			}
		}

		public void GeneratePdfReport(string mainStyleSheet, string mainReportFileName, bool deleteXslfoTempFiles = true)
		{
			IConfigFileSystem configFileSystem = _configuration.ConfigFileSystem;

			//create file names
			string xslfoFileName = "XSLFO_" + mainStyleSheet;
			// The report path must contain .xml, matched ignoring case, or Substring gets -1 and
			// throws; reports/Sales.XML gives reports/Sales.fo and reports/Sales.pdf.
			string mainReportNameWithoutExtension = mainReportFileName.Substring(0, mainReportFileName.LastIndexOf(".xml", StringComparison.InvariantCultureIgnoreCase));
			string foFileName = mainReportNameWithoutExtension + ".fo";
			string pdfFileName = mainReportNameWithoutExtension + ".pdf";

			string embeddedFileName = Path.Combine(Path.GetDirectoryName(mainReportFileName), "embedded.xml");

			string xslfoTempFilePath = Path.Combine(Path.GetDirectoryName(mainReportFileName), xslfoFileName);

			//embed the subreports into a big xml document
			try
			{
				XmlDocument embeddedDocument = new XmlDocument();
				embeddedDocument.AppendChild(embeddedDocument.CreateElement("root"));

				string reportsDirectory = Path.Combine(Path.GetDirectoryName(mainReportFileName), "files");

				if (Directory.Exists(reportsDirectory))
				{
					foreach (string path in Directory.EnumerateFiles(reportsDirectory))
					{
						string fileNameOnly = Path.GetFileName(path);

						// Each .xml file in the files subfolder except profile.xml becomes a
						// subreport; the id removes .xml case-sensitively, so a.xml gives a but
						// B.XML stays B.XML.
						if (path.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) && !fileNameOnly.Equals("profile.xml", StringComparison.InvariantCultureIgnoreCase))
						{
							var subreport = XmlHelper.Child(embeddedDocument, "subreport", string.Empty, XmlHelper.Attr(embeddedDocument, "file", "files/" + fileNameOnly));
							embeddedDocument.DocumentElement.AppendChild(subreport);
							subreport.Attributes.Append(XmlHelper.Attr(embeddedDocument, "id", fileNameOnly.Replace(".xml", string.Empty)));
						}
					}
				}

				embeddedDocument.Save(embeddedFileName);

				XPathDocument xml = new XPathDocument(mainReportFileName);
				XmlUrlResolver resolver = new XmlUrlResolver { Credentials = CredentialCache.DefaultCredentials };

				//do XSLfo transformation
				var xslt = new XslCompiledTransform();
				string stylePath = Path.Combine(_configuration.StylesDirectory, xslfoFileName);

				// Without the XSLFO_ stylesheet in the styles directory, no .fo or PDF is produced
				// and no error is raised.
				if (configFileSystem.FileExists(stylePath))
				{
					// The stylesheet is loaded from its copy beside the report, so URIs resolved
					// against its own location point into the report's directory.
					configFileSystem.CopyFile(stylePath, xslfoTempFilePath, true);

					var settings = new XsltSettings { EnableDocumentFunction = true, EnableScript = true };
					xslt.Load(xslfoTempFilePath, settings, resolver);
					XmlWriter output = XmlWriter.Create(foFileName, xslt.OutputSettings);

					var documentFunctionResolver = new DocumentFunctionResolver();

					// document() calls made during the transform go through this resolver, while
					// the credentialed resolver served only imports and includes at load time.
					xslt.Transform(xml, null, output, documentFunctionResolver);
					output.Close();

					//create pdf
					using (Stream configStream = configFileSystem.OpenStream(Path.Combine(_configuration.StylesDirectory, "fop.xconf")))
					{
						CreatePdfInternal(configStream, foFileName, pdfFileName);
					}
				}
			}
            finally
            {
				// The flag decides whether embedded.xml and the .fo file are removed; the copied
				// stylesheet is always removed, and each deletion swallows its own failure.
				if (deleteXslfoTempFiles)
				{
					try
					{
						File.Delete(embeddedFileName);
					}
					catch
					{ }

					try
					{
						File.Delete(foFileName);
					}
					catch
					{ }
				}

                try
                {
					File.Delete(xslfoTempFilePath);
				}
				catch
                { }
			}
			
		}

		/// <summary>
		/// Adapts FOP's Java output stream to an in-memory .NET buffer that CreatePdfInternal
		/// copies out after rendering.
		/// </summary>
		internal class JavaOutputStream : java.io.OutputStream, IDisposable
		{
			public JavaOutputStream() : base()
			{
				Stream = new MemoryStream();
			}

			public MemoryStream Stream
			{
				get;
			}

			public override void write(int i)
			{
				Stream.WriteByte((byte)i);
			}

			public override void write(byte[] b, int off, int len)
			{
				Stream.Write(b, off, len);
			}

			public override void write(byte[] b)
			{
				Stream.Write(b, 0, b.Length);
			}

			public override void close()
			{
				Stream.Close();
			}

			public override void flush()
			{
				Stream.Flush();
			}

            public void Dispose()
            {
                Stream.Flush();
                Stream.Close();
                Stream.Dispose();
            }
        }

		internal class DocumentFunctionResolver : XmlUrlResolver
		{
			/// <summary>
			/// Whenever the base resolver throws, an empty root document is returned instead.
			/// </summary>
			public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
			{
				try
				{
					return base.GetEntity(absoluteUri, role, ofObjectToReturn);
				}
				catch
				{
					//return empty document if doc file does not exist
					return new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<root></root>"));
				}
			}
		}
	}
}
