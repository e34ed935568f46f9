/*
 * Defines string codes for six action types and two arrays grouping them: one with every code, one
 * without the historic variants.
 */
namespace Zalvavia.SubmissionRepository.API.Client.v4
{
    public static class ActionTypes
    {
        public const string Scan = "SCAN";
        public const string Validation = "VALIDATE";
        public const string HistoricValidation = "VALIDATE_HIST";
        public const string Import = "IMPORT";
        public const string Send = "SEND";
        public const string HistoricSend = "SEND_HIST";
        
        public static readonly string[] All = new[]{Scan, Validation, HistoricValidation, Import, Send, HistoricSend};
        /// <summary>
        /// Holds the same codes as All minus HistoricValidation and HistoricSend.
        /// </summary>
        public static readonly string[] Current = new[]{Scan, Validation, Import, Send};
    }
}
