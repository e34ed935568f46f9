/*
 * Exposes the engine listener's custom-resource loading and purging over HTTP POST under
 * api/v1/resources. Each action passes the request body's fields straight to the listener injected
 * from the host's container. The plain variants answer 204 with no body, while the -bool variants
 * return the listener's boolean result with 200.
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
    [Route("api/v{version:apiVersion}/resources")]
    public class ResourcesController : ControllerBase
    {
        private readonly IWorkflowEngineListener _engineListener;

        public ResourcesController(IWorkflowEngineListener engineListener)
        {
            _engineListener = engineListener;
        }

        /// <summary>
        /// With [ApiController], the complex parameter is read from the JSON body, and a body that
        /// fails model validation is answered with 400 before this runs.
        /// </summary>
        [HttpPost("custom")]
        [ProducesResponseType(204)]
        public IActionResult LoadCustomResources(LoadCustomResourcesRequest request)
        {
            _engineListener.LoadCustomResources(request.ResName, request.Culture, request.ResxPath, request.LogErrors, request.Scope);
            return NoContent();
        }

        [HttpPost("custom-bool")]
        [ProducesResponseType(typeof(bool), 200)]
        public ActionResult<bool> LoadCustomResourcesBool(LoadCustomResourcesRequest request)
        {
            return Ok(_engineListener.LoadCustomResourcesBool(request.ResName, request.Culture, request.ResxPath, request.LogErrors, request.Scope));
        }

        [HttpPost("purge")]
        [ProducesResponseType(204)]
        public IActionResult PurgeResources(PurgeResourcesRequest request)
        {
            // The argument order here puts culture before name, unlike the load calls.
            _engineListener.PurgeResources(request.Culture, request.ResName, request.Scope);
            return NoContent();
        }

        [HttpPost("purge-bool")]
        [ProducesResponseType(typeof(bool), 200)]
        public ActionResult<bool> PurgeResourcesBool(PurgeResourcesRequest request)
        {
            return Ok(_engineListener.PurgeResourcesBool(request.Culture, request.ResName, request.Scope));
        }
    }
}
