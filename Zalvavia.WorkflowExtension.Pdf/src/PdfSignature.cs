using System;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Zalvavia.Workflow.Extension.Pdf
{
	/// <summary>
	/// The default constructor means valid with no error; the string constructor always marks the
	/// result as invalid.
	/// </summary>
	public class PdfSignatureValidationResult
	{
		/// <summary>
		/// signature is valid
		/// </summary>
		public bool SignatureValid { get; set; }
		
		/// <summary>
		/// error text, null if no error occurred
		/// </summary>
		public string Error { get; set; }

        public PdfSignatureValidationResult()
        {
			SignatureValid = true;
			Error = null;
        }
        public PdfSignatureValidationResult(string error)
        {
            SignatureValid = false;
			Error = error;
        }
    }

	public class PdfSigner
	{
		public int Version { get; set; }

        /// <summary>
        /// Gets the date in UTC on which this certificate becomes valid.
        /// </summary>
        public DateTimeOffset? NotBefore { get; set; }

        /// <summary>
        /// Gets the date in UTC after which this certificate is no longer valid.
        /// </summary>
        public DateTimeOffset? NotAfter { get; set; }

        public string SubjectName { get; set; }

        public string IssuerName { get; set; }

        public string SignatureAlgorithm { get; set; }

        public string Thumbprint { get; set; }

		public PdfSignatureValidationResult ValidationResult { get; set; }

		public PdfSigner()
		{

		}

        /// <summary>
        /// With a null certificate only ValidationResult is set, and all certificate fields stay
        /// null or 0.
        /// </summary>
        public PdfSigner(X509Certificate2 cert, PdfSignatureValidationResult validationResult = null)
        {
			if (cert != null)
			{
                Version = cert.Version;

                // NotBefore and NotAfter come back as local time; they are converted to UTC so
                // that serialised values do not depend on the machine's time zone.
                NotBefore = new DateTimeOffset(cert.NotBefore).ToUniversalTime();
                NotAfter = new DateTimeOffset(cert.NotAfter).ToUniversalTime();

                SubjectName = cert.SubjectName.Name;
                IssuerName = cert.IssuerName.Name;

				SignatureAlgorithm = cert.SignatureAlgorithm.FriendlyName;
				Thumbprint = cert.Thumbprint;
            }

			ValidationResult = validationResult;
        }
    }

	/// <summary>
	/// PdfSignature
	/// </summary>
	public class PdfSignature
	{
		/// <summary>
		/// SubFilter
		/// </summary>
		public string SubFilter { get; set; }

		/// <summary>
		/// Time/Date of last modify at signature
		/// </summary>
		public DateTimeOffset? Time { get; set; }

		/// <summary>
		/// Reason of signature
		/// </summary>
		public string Reason { get; set; }

		/// <summary>
		/// Signer's certificates
		/// </summary>
		[XmlArray("Signers")]
		[XmlArrayItem("Signer")]
		public PdfSigner[] Signers { get; set; }


		/// <summary>
		/// A parameterless constructor is needed for XmlSerializer.
		/// </summary>
		public PdfSignature()
		{

		}
	}

	/// <summary>
	/// Class for carryout signatures from Pdf document.
	/// </summary>
	[XmlRoot("SignatureInformation")]
	public class PdfSignatureInformation
	{
		/// <summary>
		/// Signatures
		/// </summary>
		[XmlArray("Signatures")]
		[XmlArrayItem("Signature")]
		public PdfSignature[] Signatures { get; set; }

		/// <summary>
		/// A parameterless constructor is needed for XmlSerializer; the signatures are serialised
		/// under the root element SignatureInformation.
		/// </summary>
		public PdfSignatureInformation()
		{

		}
	}
}
