/*
 * Flat copy of a reporting Severity, holding only plain values for the API.
 */
using Zalvavia.Workflow.Engine.Reporting;

namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class SeverityDto
    {
        public int Level { get; set; }
        public string I18N { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Counter { get; set; }

        /// <summary>
        /// Leaves every property at its default so a serializer can fill them.
        /// </summary>
        public SeverityDto() {}

        /// <summary>
        /// Copies the five values once, so later changes to the source Severity do not show here.
        /// </summary>
        public SeverityDto( Severity severity )
        {
            Level = severity.Level;
            I18N = severity.I18N;
            Name = severity.Name;
            Color = severity.Color;
            Counter = severity.Counter;
        }
    }
}
