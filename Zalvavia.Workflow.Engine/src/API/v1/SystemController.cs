/*
 * Exposes engine-level system operations under api/v1/system: a readiness check, logging
 * configuration, application setup and report snapshot creation. Each action only forwards its
 * inputs to the injected engine listener. Setup and logging answer 204, while the readiness flag
 * and the snapshot string come back with 200.
 */
using Zalvavia.Workflow.Engine.API.v1.Models;

using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

// ReSharper disable RouteTemplates.ActionRouteTemplateCanBeUpdated

// ReSharper disable once CheckNamespace
namespace Zalvavia.Workflow.Engine.API.v1
{
    [ApiVersion("1")]
    [ApiController]
    [Route("api/v{version:apiVersion}/system")]
    public class SystemController : ControllerBase
    {
        private readonly IWorkflowEngineListener _engineListener;

        public SystemController(IWorkflowEngineListener engineListener)
        {
            _engineListener = engineListener;
        }

        [HttpGet("adam-ready")]
        [ProducesResponseType(typeof(bool), 200)]
        public ActionResult<bool> IsReadyForAdam()
        {
            return Ok(_engineListener.IsReadyForAdam());
        }

        [HttpPost("logging")]
        [ProducesResponseType(204)]
        public ActionResult ConfigureLogging(ConfigureLoggingRequest request)
        {
            // The four request fields go to the listener as they are; nothing is checked here
            // beyond model binding.
            _engineListener.ConfigureLogging(request.LogFile, request.IsEnabled, request.IsDebug, request.LogLevel);

            return NoContent();
        }

        [HttpPost("setup")]
        [ProducesResponseType(204)]
        public ActionResult SetupApplication(SetupApplicationRequest request)
        {
            _engineListener.SetupApplication(request.PathOrDescription, request.Sequence, request.ReportPath);
            return NoContent();
        }

        [HttpPost("reports/snapshot")]
        [ProducesResponseType(200)]
        public ActionResult<string> CreateReportSnapshot(bool isAbort = false)
        {
            return Ok(_engineListener.CreateReportSnapshot(isAbort));
        }
    }
}
