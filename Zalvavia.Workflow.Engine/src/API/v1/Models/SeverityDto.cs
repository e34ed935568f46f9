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

        public SeverityDto() {}

        public SeverityDto( Severity s )
        {
            Level = s.Level;
            I18N = s.I18N;
            Name = s.Name;
            Color = s.Color;
            Counter = s.Counter;
        }
    }
}
