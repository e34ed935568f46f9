/*
 * An exception type that adds no members to those it inherits from Exception.
 */
using System;

namespace Zalvavia.PDFiumCore;

public class PdfBitmapException : Exception
{
}
