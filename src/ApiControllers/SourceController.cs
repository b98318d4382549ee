/*
 * Serves the agent's monitoring source from an authorized GET endpoint, and keeps each built
 * result in the cache for ten seconds so that frequent polls reuse one build. The build walks
 * every enabled JMX configuration and each of its enabled hosts. For each host it creates one
 * application, a host resource and, when enabled, CPU and heap resources, whose status comes from
 * state the helper syncs from settings. A failure for one host marks only that host's resources
 * unavailable, while any other failure marks the agent resource as an error. The agent resource is
 * appended after all host resources.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using Nodinite.Agent.Core.Services;
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.ApiControllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class SourceController : BaseController
    {
        private readonly ISettingsService<SettingsModel> _settingsService;
        private readonly ILogger<SourceController> _logger;
        private readonly NodiniteJmxStateHolder _stateHolder;

        public SourceController(ISettingsService<SettingsModel> settingsService, ILogger<SourceController> logger, NodiniteJmxStateHolder stateHolder, IViewRenderService viewRenderService) : base(settingsService, viewRenderService)
        {
            this._settingsService = settingsService;
            this._logger = logger;
            this._stateHolder = stateHolder;
        }

        /// <summary>
        /// Builds a resource with status None; category and application IDs are set only when
        /// supplied, so a null (as the agent resource passes for its application) leaves the
        /// resource's defaults untouched.
        /// </summary>
        private Resource CreateResource(string name, string description, int? categoryId, int? applicationId)
        {
            var resource = new Resource
            {
                Name = name,
                Description = description,
                StatusCode = ResourceStatusCode.None
            };

            if (categoryId.HasValue)
                resource.CategoryId = (int)categoryId;

            if (applicationId.HasValue)
                resource.ApplicationId = (int)applicationId;

            return resource;
        }

        [HttpGet]
        public async Task<Source> Get()
        {
            // The cache key is fixed, so every caller within the ten-second absolute expiry shares
            // one built Source, and GetSource runs again only after that time lapses.
            var result = _cache.GetOrAdd("api/Source", () => GetSource(), DateTimeOffset.Now.AddSeconds(10));

            // The value is already computed; Task.FromResult only wraps it to fit the async
            // signature.
            return await Task.FromResult(Source_Ok(result));
        }

        private Source GetSource()
        {
            var source = new Source
            {
                Categories = CategoryTypes.GetCategories(),
                Resources = new(),
            };

            // Starts as an empty resource so the outer catch can still set an error status and add
            // it even if CreateResource below throws.
            var agentResource = new Resource();

            var applications = new List<Application>();
            source.Applications = applications;

            try
            {
                agentResource = this.CreateResource(
                        name: $"Nodinite JMX Agent [{_settingsService.CurrentValue.Environment}]",
                        description: "Nodinite JMX Agent Resource",
                        categoryId: CategoryTypes.AGENT.CategoryId,
                        applicationId: null
                        );

                

                // Counter handed to the helper for each application; it starts at 1 and grows once
                // per enabled host, so three enabled hosts use 1, 2 and 3.
                var applicationCount = 1;

                if (_settingsService.CurrentValue.Jmxs.Count > 0)
                    foreach (var jmx in _settingsService.CurrentValue.Jmxs.Where(j => j.Enable))
                        foreach (var jmxMonitor in jmx.Hosts.Where(h => h.Enable))
                        {
                            var apiGateway = jmx.Name;
                            var apiHostname = jmxMonitor.Name;
                            var hostName = jmxMonitor.Host ?? "";

                            // For configuration "GW" and host "H1" this yields "GW / H1".
                            var displayName = string.Format("{0} / {1}", apiGateway, apiHostname);

                            var application = SourceHelper.CreateApplication(applicationCount, displayName);
                            var resourceHost = this.CreateResource(
                                            name: $"{apiHostname} [Application Host]",
                                            description: "JMX Host Resource",
                                            categoryId: CategoryTypes.Host.CategoryId,
                                            applicationId: application.ApplicationId
                                            );
                            // Heap and CPU resources are always created so the catch below can
                            // mark them, but they join the source only if their monitor is
                            // enabled.
                            var resourceHeap = this.CreateResource(name: "Heap Size", description: "", categoryId: CategoryTypes.JMXHEAPSIZE.CategoryId, applicationId: application.ApplicationId);
                            var resourceCpu = this.CreateResource(name: "CPU Usage", description: "", categoryId: CategoryTypes.JMXCPUUSAGE.CategoryId, applicationId: application.ApplicationId);

                            try
                            {
                                // A fresh dictionary is filled from current settings on every host
                                // iteration; entries are looked up by configuration and host name
                                // joined with a slash, for example "GW/H1".
                                var state = new Dictionary<string, NodiniteJmxState>();

                                SourceHelper.Sync(state, _settingsService);

                                // Without a matching non-null state, the three resources keep
                                // status None and are still added below.
                                if (state.TryGetValue(jmx.Name + "/" + jmxMonitor.Name, out NodiniteJmxState st) && st is not null)
                                {
                                    if (jmxMonitor.CpuUsage.Enable)
                                        SourceHelper.EvaluateCpuUsage(jmxMonitor, st, resourceCpu, _logger);

                                    if (jmxMonitor.HeapSize.Enable)
                                        SourceHelper.EvaluateHeapSize(jmxMonitor, st, resourceHeap, _logger);

                                    SourceHelper.EvaluateHost(st, resourceHost, _logger);
                                }


                            }

                            catch (Exception ex)
                            {
                                // The full exception goes to the log, while the resource text
                                // prefers the shorter Message and uses the full text only when
                                // Message is empty.
                                var message = $"Error while Sync JMX details from JMX Api. API Gateway ={jmx.Name}, Host={jmxMonitor.Name}.";
                                _logger.LogError(message + " " + ex.ToString());

                                if (!String.IsNullOrEmpty(ex.Message))
                                    message = $"{message}. Exception: {ex.Message}";
                                else
                                    message = $"{message}. Exception: {ex.ToString()}";

                                // All three resources get the same message, including any that are
                                // left out below because their monitor is disabled.
                                SourceHelper.SetResourceAsUnavailable(resourceHost, resourceHeap, resourceCpu, message);
                            }


                            #region Add Host
                            // The host resource is always added; CPU and heap are added only when
                            // their settings exist and are enabled.
                            source.Resources.Add(resourceHost);


                            if (jmxMonitor.CpuUsage != null && jmxMonitor.CpuUsage.Enable)
                                source.Resources.Add(resourceCpu);

                            if (jmxMonitor.HeapSize != null && jmxMonitor.HeapSize.Enable)
                                source.Resources.Add(resourceHeap);
                            #endregion

                            applications.Add(application);

                            applicationCount++;
                        }

                // Added here on success, while the catch adds it on failure, so the agent resource
                // is reported in both outcomes.
                source.Resources.Add(agentResource);
            }
            catch (Exception ex)
            {
                // Errors outside one host's evaluation, such as reading settings, land here;
                // resources already added stay in the list and the agent resource carries the
                // failure text.
                _logger.LogError($"Error occurs while Getting JMX Resources, Exception: {ex.ToString()}");
                agentResource.StatusCode = ResourceStatusCode.Error;
                agentResource.LogText = $"Failed to get JMX Resources. Exception: {ex.Message}";

                source.Resources.Add(agentResource);
            }

            return source;

        }
    }
}
