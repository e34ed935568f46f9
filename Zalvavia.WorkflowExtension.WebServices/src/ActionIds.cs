/*
 * Fixed GUIDs identifying the web-service actions; the SOAP action exposes CallWebService2 as its
 * Id.
 */
using System;

namespace Zalvavia.Workflow.Extension.WebServices
{
    public static class ActionIds
    {
        public static readonly Guid CallWebService2 = new("{4F6A303E-7F03-408D-9ACA-70AF5E763CC4}");
        public static readonly Guid CallWebServiceREST = new("{E59D1FC8-A9E6-435F-89C6-7C479A02C9F0}");
    }
}
