/*
 * Flags; XmlDocumentAndXpathNavigator combines both bits: 1 | 2 = 3.
 */
using System;

namespace Zalvavia.Workflow.Engine;

[Flags]
public enum XmlObjectType
{
    XmlDocument = 1,
    XpathNavigator = 2,
    XmlDocumentAndXpathNavigator = XmlDocument | XpathNavigator
}
