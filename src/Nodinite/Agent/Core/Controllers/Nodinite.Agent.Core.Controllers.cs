using IBSS.Models.Generic.Api.Collection_Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nodinite.Agent.Core.Services;
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nodinite.Agent.Core.Controllers
{
    /// <summary>
    /// Base of an agent's API controllers: answers in Collection+JSON and saves the agent's
    /// settings. Its helpers are protected, so MVC takes none of them for an action.
    /// </summary>
    public class AgentBaseController<T> : ControllerBase
    {
        protected ISettingsService<T> _settingsService;
        private readonly IViewRenderService _viewRenderService;

        public AgentBaseController(ISettingsService<T> settingsService, IViewRenderService viewRenderService, string machineName, string environment, string version, string agentType, Type hostedServiceType)
        {
            _settingsService = settingsService;
            _viewRenderService = viewRenderService;
        }

        public AgentBaseController(ISettingsService<T> settingsService, IViewRenderService viewRenderService, IHttpContextAccessor httpContextAccessor, string machineName, string environment, string version, string agentType, Type hostedServiceType)
            : this(settingsService, viewRenderService, machineName, environment, version, agentType, hostedServiceType)
        {
        }

        /// <summary>
        /// Answers with HTTP status 400, the error in the collection and each of the errors as an
        /// item.
        /// </summary>
        protected ApiCollection Response_BadRequest(string code, string title, string message, List<Error> errors)
        {
            Response.StatusCode = StatusCodes.Status400BadRequest;
            return new ApiCollection
            {
                Collection = new Collection
                {
                    Version = "1.0.0",
                    Error = new Error { Code = code, Title = title, Message = message },
                    Items = errors.Select(e => new Item { Data = e }).ToList()
                }
            };
        }

        /// <summary>
        /// Writes the current settings to their file and answers the message in the execute
        /// template; a message that reports a failure is answered with HTTP status 400.
        /// </summary>
        protected ApiCollection SaveConfigurationToSettings(Error message, bool isError)
        {
            _settingsService.WriteTo(_settingsService.CurrentValue);

            if (isError)
            {
                Response.StatusCode = StatusCodes.Status400BadRequest;
            }

            return new ApiCollection
            {
                Collection = new Collection
                {
                    Version = "1.0.0",
                    Items = new List<Item> { new Item { Data = message } },
                    Template = new Template
                    {
                        data = new List<object> { _viewRenderService.RenderToStringAsync("_templates/execute", message).GetAwaiter().GetResult() }
                    }
                }
            };
        }

        protected Source Source_Ok(Source source)
        {
            return source;
        }
    }
}
