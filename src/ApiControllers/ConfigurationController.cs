/*
 * Lets the agent's settings be read and replaced remotely. Get serializes the current
 * SettingsModel to a compact JSON string and returns it with a schema from
 * RemoteConfigSchemaJsonHelper as one RemoteConfiguration item. SaveConfiguration parses posted
 * JSON into a SettingsModel, validates it, writes it, removes the api/Source cache entry and
 * answers with a fresh Get.
 */
using IBSS.Models.Generic;
using IBSS.Models.Generic.Api.Collection_Json;
using IBSS.Models.Generic.AutoFields;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using Nodinite.Agent.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.ApiControllers
{
    [ApiController]
    [Authorize]
    public class ConfigurationController : BaseController
    {
        private readonly IViewRenderService _viewRenderService;

        private readonly IHttpContextAccessor _httpContextAccessor;

        public ConfigurationController(
            ISettingsService<SettingsModel> settingsService,
            IViewRenderService viewRenderService,
            IHttpContextAccessor httpContextAccessor) : base(settingsService, viewRenderService, httpContextAccessor)
        {
            _settingsService = settingsService;
            _httpContextAccessor = httpContextAccessor;
        }

        [HttpGet]
        [Route("api/configuration")]
        public async Task<ApiCollection> Get()
        {
            RemoteConfiguration remoteConfiguration = new RemoteConfiguration();

            SettingsModel sm = _settingsService.CurrentValue;

            JObject jo = JObject.FromObject(sm);

            // Formatting.None gives single-line JSON, which travels as a string value inside the
            // response rather than as nested objects.
            remoteConfiguration.Settings = jo.ToString(Formatting.None);

            remoteConfiguration.Schema = RemoteConfigSchemaJsonHelper.GetSchema();

            Collection collection = new()
            {
                Version = "1.0.0",
                Items = new List<Item>()
                {
                    new Item
                    {
                        Data = remoteConfiguration
                    }
                }
            };

            // Task.FromResult wraps an already built value; no asynchronous work happens here.
            ApiCollection apiCollection = await Task.FromResult(new ApiCollection
            {
                Collection = collection
            });

            return apiCollection;
        }

        [HttpPut]
        [Route("api/configuration")]
        [Route("api/saveconfiguration")]
        public async Task<ApiCollection> SaveConfiguration([FromBody] string settings)
        {
            try
            {
                SettingsModel newSettings = JsonConvert.DeserializeObject<SettingsModel>(settings);

                // Invalid settings get a 400 response listing the errors, and neither the write
                // nor the cache removal happens.
                if (!newSettings.IsValidConfiguration(out List<Error> errors))
                {
                    return base.Response_BadRequest("400", "Error in configuration detected", "The configuration contains errors and was not saved update configuration and save again", errors);
                }

                _settingsService.WriteTo(newSettings);

                _cache.Remove("api/Source");

                // Get reads CurrentValue again, so the response shows what the settings service
                // holds after the write.
                ApiCollection apiCollection = await Get();

                return apiCollection;
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }
    }
}
