using System;

namespace Zalvavia.SubmissionRepository.API.Client.v7
{
    /// <summary>
    /// Request type names for the submission store. The string values, not the member names, are
    /// what is sent, so changing a value breaks matching; Update's value differs from its name.
    /// </summary>
    public static class ActionTypes
    {
        /// <summary>
        /// Every constant here is listed in All; a new one must be added there too.
        /// </summary>
        public const string Scan                = "SCAN";
        public const string Validation          = "VALIDATE";
        public const string HistoricValidation  = "VALIDATE_HIST";
        public const string Import              = "IMPORT";
        public const string Send                = "SEND";
        public const string HistoricSend        = "SEND_HIST";
        public const string Generic             = "GENERIC";
        public const string Update              = "APPLY_UPDATE_XML";
        /// <summary>
        /// All supported ActionTypes
        /// </summary>
        public static readonly String[] All     = new String[] { Scan, Validation, HistoricValidation, Import, Send, HistoricSend, Generic, Update };
        /// <summary>
        /// Current ActionTypes i.e. the ones found to be in use at the time of release
        /// </summary>
        public static readonly String[] Current = new String[] { Validation, Send };
    }
}
