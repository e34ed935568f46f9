/*
 * Converts activity log DTOs into job log entities by copying each field across and translating
 * the DTO log level into the entity's log-level enum through a private extension overload.
 */
namespace Zalvavia.Workflow.ServiceAbstractions
{
    using System;
    using Zalvavia.JobManagementServices.API.Client.v5;
    using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;

    /// <summary>
    /// Helpers that translate <see cref="ActivityLogEntryDto"/> objects to
    /// <see cref="JobLogEntry"/> entities.
    /// </summary>
    public static class Assembler
    {
        /// <summary>
        /// Maps each of the four known DTO levels to the same-named LogInfoType; any other value,
        /// such as an undefined integer cast to the enum, throws ArgumentOutOfRangeException
        /// instead of falling back to a default.
        /// </summary>
        private static LogInfoType FromDto(this ActivityLogLevelDto type)
        {
            return type switch
                   {
                       ActivityLogLevelDto.Trace => LogInfoType.Trace,
                       ActivityLogLevelDto.Info => LogInfoType.Info,
                       ActivityLogLevelDto.Warning => LogInfoType.Warning,
                       ActivityLogLevelDto.Error => LogInfoType.Error,
                       _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
                   };
        }

        /// <summary>
        /// Because InfoType comes from the level mapping, an unrecognized Level makes the whole
        /// conversion throw; a null dto throws NullReferenceException on the first property read.
        /// </summary>
        public static JobLogEntry FromDto(this ActivityLogEntryDto dto)
        {
            var entry = new JobLogEntry
                   {
                       ActivityCatalog = dto.ActivityCatalog,
                       ActivityId = dto.ActivityId,
                       ActivityType = dto.ActivityType,
                       Error = dto.Error,
                       InfoType = dto.Level.FromDto(),
                       Link = dto.Link,
                       Message = dto.Message
                   };
            entry.TimeStamp = dto.TimeStamp;
            return entry;
        }
    }
}
