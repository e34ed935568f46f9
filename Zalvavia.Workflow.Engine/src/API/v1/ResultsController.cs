/*
 * Serves the engine listener's validation results as read-only GET endpoints under api/v1/results.
 * Overall results and their details come back as strings. The group and activity lookups take a
 * guid from the route and turn any exception thrown inside their try block into 404 rather than a
 * server error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.API.v1.Models;

using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;

// ReSharper disable RouteTemplates.ActionRouteTemplateCanBeUpdated

// ReSharper disable once CheckNamespace
namespace Zalvavia.Workflow.Engine.API.v1
{
    [ApiVersion("1")]
    [ApiController]
    [Route("api/v{version:apiVersion}/results")]
    public class ResultsController : ControllerBase
    {
        private readonly IWorkflowEngineListener _engineListener;

        public ResultsController(IWorkflowEngineListener engineListener)
        {
            _engineListener = engineListener;
        }

        [HttpGet("")]
        [ProducesResponseType(typeof(string), 200)]
        public ActionResult<string> GetResults()
        {
            return Ok(_engineListener.GetResults());
        }

        [HttpGet("details")]
        [ProducesResponseType(typeof(string), 200)]
        public ActionResult<string> GetResultDetails()
        {
            return Ok(_engineListener.GetResultDetails());
        }

        [HttpGet("groups/{guid}")]
        [ProducesResponseType(typeof(IEnumerable<SeverityDto>), 200)]
        [ProducesResponseType(404)]
        public ActionResult<IEnumerable<SeverityDto>> GetGroupResults(string guid)
        {
            try
            {
                // Each severity from the listener is mapped to a SeverityDto for serialization.
                return Ok(_engineListener.GetGroupResults(guid).Select(severity => new SeverityDto(severity)));
            }
            catch (Exception)
            {
                return NotFound();
            }
        }

        [HttpGet("activities/{guid}/details")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(404)]
        public ActionResult<string> GetActivityResultDetails(string guid, bool returnFullDetails)
        {
            try
            {
                return Ok(_engineListener.GetActivityResultDetails(guid, returnFullDetails));

            }
            catch (Exception)
            {
                return NotFound();
            }
        }
    }
}
