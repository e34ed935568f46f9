using System;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// Makes sure that classes depending on <see cref="IReporting"/> always get an <see cref="IReporting"/>
    /// independent if <see cref="IReporting"/> got instantiated or not.
    /// </summary>
    public class ReportingFactory : IReportingFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public ReportingFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IReporting Create(IEngineContainer engine, bool createReport)
        {
            // createReport selects a full Reporting or a NoReporting. Both receive the engine and
            // get other dependencies from the service provider.
            IReporting reporting = createReport
                ? ActivatorUtilities.CreateInstance<Reporting>(_serviceProvider, engine)
                : ActivatorUtilities.CreateInstance<NoReporting>(_serviceProvider, engine);
            return reporting;
        }
    }
}
