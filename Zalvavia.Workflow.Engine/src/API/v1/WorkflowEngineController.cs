/*
 * Exposes the workflow engine over versioned HTTP routes, and each action forwards its arguments
 * to the injected IWorkflowEngineListener and shapes the reply. Reads wrap the listener's string
 * in a 200 response, and commands return 204 with no body. Only two actions catch exceptions:
 * variable lookup turns any failure into 404, and action-parameter changes turn it into 400 with
 * the exception message. Elsewhere exceptions propagate to the framework. The controller keeps no
 * state beyond the listener reference.
 */
using Zalvavia.Workflow.Engine.API.v1.Models;
using Asp.Versioning;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Zalvavia.Workflow.Engine.API.v1
{
    /// <summary>
    /// With version 1 the template resolves to api/v1/workflow-engine, so the status action is
    /// served at api/v1/workflow-engine/status.
    /// </summary>
    [ApiVersion("1")]
    [ApiController]    
    [Route("api/v{version:apiVersion}/workflow-engine")]
    public class WorkflowEngineController : ControllerBase
    {
        /// <summary>
        /// Set once by dependency injection; every action delegates to it, so behaviour depends
        /// entirely on the registered implementation.
        /// </summary>
        private readonly IWorkflowEngineListener _engineListener;

        public WorkflowEngineController(IWorkflowEngineListener engineListener)
        {
            _engineListener = engineListener;
        }

        [HttpGet]
        [Route("status")]
        [ProducesResponseType(typeof(string), 200)]
        public ActionResult<string> GetEngineStatus()
        {
            return Ok(_engineListener.GetEngineStatus());
        }


        [HttpPost]
        [Route("log")]
        [ProducesResponseType(204)]
        public IActionResult Log([FromBody] LogRequest message)
        {
            _engineListener.Log(message.Text, message.IsError);

            return this.NoContent();
        }

        [HttpGet]
        [Route("signal")]
        [ProducesResponseType(typeof(string), 200)]
        public ActionResult<string> SendSignal(string signal)
        {
            // signal is not in the route template, so [ApiController] binds this simple parameter
            // from the query string.
            return Ok(_engineListener.SendSignal(signal));
        }

        [HttpGet]
        [Route("report")]
        [ProducesResponseType(typeof(string), 200)]
        public ActionResult<string> GetXmlReport(string reportName)
        {
            return Ok(_engineListener.GetXmlReport(reportName));
        }

        [HttpPut]
        [Route("abort")]
        [ProducesResponseType(204)]
        public IActionResult Abort(bool keepReports)
        {
            // keepReports is read from the query string and stays false when the caller omits it.
            _engineListener.Abort(keepReports);
            return this.NoContent();
        }


        /// <summary>
        /// Uses POST so the key and default value can travel in a JSON body, which [ApiController]
        /// infers for this complex parameter.
        /// </summary>
        [HttpPost]
        [Route("variables")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(404)]
        public ActionResult<string> Get(GetVariableRequest request)
        {
            try
            {
                return Ok(_engineListener.Get(request.Key, request.DefaultValue));
            }
            catch (Exception)
            {
                // Any exception, not only a missing key, is reported as 404, and its message is
                // dropped.
                return NotFound();
            }
        }

        [HttpPut]
        [Route("variables")]
        [ProducesResponseType(204)]
        public IActionResult Set(SetVariableRequest variableRequest)
        {
            _engineListener.Set(variableRequest.Key, variableRequest.Value);
            return this.NoContent();
        }

        [HttpPost]
        [Route("action")]
        [ProducesResponseType(204)]
        [ProducesResponseType(400)]
        public IActionResult SetActionParam(SetActionParamRequest request)
        {
            try
            {
                _engineListener.SetActionParam(request.ActivityGuid, request.ActionIndex, request.ParamName, request.Value, request.IsAdvancedMode);
                return this.NoContent();
            }
            catch (Exception e) 
            {
                // Unlike the other commands, a failure here comes back as 400 carrying the
                // exception's message text.
                return BadRequest(e.Message);
            }
        }

        [HttpPost]
        [Route("reset")]
        [ProducesResponseType(204)]
        public IActionResult Reset(ResetRequest request)
        {
            // The flags go positionally: extensions, profile variables, runtime variables, then
            // engine initialisation.
            _engineListener.Reset(request.IsResetExtensions, request.IsResetProfileVariables, request.IsResetRuntimeVariables, request.IsInitEngine);
            return this.NoContent();
        }

        [HttpPost]
        [Route("run-all")]
        [ProducesResponseType(204)]
        public IActionResult RunAll()
        {
            _engineListener.RunAll();
            return this.NoContent();
        }

        [HttpPost]
        [Route("items/{itemGuid}/run")]
        [ProducesResponseType(204)]
        public IActionResult RunItem(string itemGuid)
        {
            // itemGuid comes from the URL segment, so items/abc/run passes "abc".
            _engineListener.RunItem(itemGuid);
            return this.NoContent();
        }

        [HttpPost]
        [Route("items/{itemGuid}/run-from")]
        [ProducesResponseType(204)]
        public IActionResult RunFromItem(string itemGuid)
        {
            _engineListener.RunFromItem(itemGuid);
            return this.NoContent();
        }

        [HttpPost]
        [Route("modules/run")]
        [ProducesResponseType(204)]
        public IActionResult RunModule(RunModuleRequest request)
        {
            _engineListener.RunModule(request.ModuleFile, request.IsLoopContext);
            return this.NoContent();
        }

        [HttpPost]
        [Route("resume")]
        [ProducesResponseType(204)]
        public IActionResult Resume(ResumeRequest request)
        {
            // When the body omits ValuesToSet, the model's initializer keeps it as an empty
            // dictionary, so the listener gets an empty map rather than null.
            _engineListener.Resume(request.ItemGuid, request.ValuesToSet);
            return this.NoContent();
        }

        [HttpPost]
        [Route("profiles")]
        [ProducesResponseType(204)]
        public IActionResult LoadProfile(LoadProfileRequest request)
        {
            _engineListener.LoadProfile(request.Profile, request.Culture);
            return this.NoContent();
        }
    }
}
