/*
 * Shared base for the agent's API controllers. It hands the settings service, the view renderer,
 * the machine name, the environment and version from the current settings, the agent type JMX and
 * the TimedHostedService type to AgentBaseController. It also adds GenerateTemplateApiCollection
 * for rendering a view into a collection-JSON response. The two constructors differ only in
 * whether an IHttpContextAccessor is passed on, and each creates its own CachingService for
 * _cache.
 */
using IBSS.Models.Generic.Api.Collection_Json;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using MonitoringAgent.JMX.App.WorkerItems;
using Nodinite.Agent.Core.Controllers;
using Nodinite.Agent.Core.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.ApiControllers
{
    [Authorize]
    public class BaseController : AgentBaseController<SettingsModel>
    {
        private static string agentType = "JMX";
        internal readonly IAppCache _cache;
        private IViewRenderService _viewRenderService;
        private IHttpContextAccessor _httpContextAccessor;

        public BaseController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService) : base(settingsService, viewRenderService, Environment.MachineName, settingsService.CurrentValue.Environment, settingsService.CurrentValue.Version, agentType, typeof(TimedHostedService))
        {
            this._viewRenderService = viewRenderService;
            _settingsService = settingsService;
            _cache = new CachingService();
        }

        public BaseController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService, IHttpContextAccessor httpContextAccessor) : base(settingsService, viewRenderService, httpContextAccessor, Environment.MachineName, settingsService.CurrentValue.Environment, settingsService.CurrentValue.Version, agentType, typeof(TimedHostedService))
        {
            this._viewRenderService = viewRenderService;
            _settingsService = settingsService;
            _httpContextAccessor = httpContextAccessor;
            _cache = new CachingService();
        }

        /// <summary>
        /// Returns one collection holding the model twice: unrendered as the Data of its single
        /// Item, and rendered by the view renderer as the only entry of Template.data, so a caller
        /// gets both the raw values and the rendered string.
        /// </summary>
        internal async Task<ApiCollection> GenerateTemplateApiCollection(string template, object model)
        {
            Collection collection = new()
            {
                Version = "1.0.0",
                Items = new List<Item>()
            };

            collection.Items.Add(new Item()
            {
                Data = model
            });

            var result = await _viewRenderService.RenderToStringAsync(template, model);

            List<object> templateDataList = new()
            {
                result
            };
            collection.Template = new Template()
            {
                data = templateDataList
            };

            return new ApiCollection()
            {
                Collection = collection
            };
        }
    }
}
