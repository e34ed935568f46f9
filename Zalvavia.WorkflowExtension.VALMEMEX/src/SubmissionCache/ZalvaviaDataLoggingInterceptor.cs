/*
 * Writes every database command it is handed to the trace log, with the transaction id, entity
 * type, command info, SQL text and each parameter's name, runtime type and value. A null command
 * is skipped.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Extensions.Logging;
using Zalvavia.Data.ORMapper;

namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache
{
    public class ZalvaviaDataLoggingInterceptor : IInterceptCommand
    {
        private readonly ILogger<ZalvaviaDataLoggingInterceptor> _logger;

        public ZalvaviaDataLoggingInterceptor(ILogger<ZalvaviaDataLoggingInterceptor> logger)
        {
            _logger = logger;
        }

        public void InterceptCommand(Guid transactionId, Type entityType, CommandInfo commandInfo, IDbCommand dbCommand)
        {
            if (dbCommand != null)
            {
                var parameters = new StringBuilder();
                // Each parameter is appended followed by a space, e.g. @p_Code_0:{Type:
                // System.String Value: "A"} .
                foreach (DbParameter dbCommandParameter in dbCommand.Parameters)
                {
                    // A parameter whose Value is null is logged with an empty type
                    // here. A DBNull value is logged as System.DBNull.
                    parameters.Append(dbCommandParameter.ParameterName).Append($":{{Type: {dbCommandParameter.Value?.GetType().FullName} Value: \"{dbCommandParameter.Value}\"}} ");
                }
                // The StringBuilder is passed as a template argument, so its text is produced only
                // when the logger formats the message.
                _logger.LogTrace(@"TransactionId: {transactionId}; Type: {entityType}; CommandInfo:{commandInfo}; Query: ""{commandText}""; Parameters: {parameters}", transactionId, entityType, commandInfo, dbCommand.CommandText, parameters);
            }

        }
    }
}
