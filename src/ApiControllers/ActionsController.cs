/*
 * Serves the action endpoints for JMX resources: listing the available actions, rendering an edit
 * form for a host's heap size or CPU usage threshold, saving an edited threshold into the
 * settings, and rendering host details read from a JMX API. The resource-based endpoints share one
 * lookup path. ActionsHelper.GetResourceNameDetails splits applicationName into an environment and
 * a host display name, GetJmxInstance picks the JMX configuration for them, and the host is then
 * taken from that configuration. Results go out through GenerateTemplateApiCollection, errors with
 * the _templates/execute template, and exceptions inside the main blocks are logged and returned
 * as error documents instead of being thrown.
 */
using IBSS.Libraries.Common.Generic;
using IBSS.Models.Generic.Api.Collection_Json;
using IBSS.Models.Generic.Mustache.Actions;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MonitoringAgent.JMX.App.Models.Configuration;
using Nodinite.Agent.Core.Models;
using Nodinite.Agent.Core.Services;
using Microsoft.Extensions.Logging;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.ViewModels;
using MonitoringAgent.JMX.App.Models.JMX;
using Newtonsoft.Json;
using MonitoringAgent.JMX.App.WorkerItems;
using Action = IBSS.Models.Generic.Mustache.Actions.Action;
using Error = IBSS.Models.Generic.Api.Collection_Json.Error;
using OperatingSystem = MonitoringAgent.JMX.App.Models.JMX.OperatingSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.ApiControllers
{
    [ApiController]
    [Authorize]
    public class ActionsController : BaseController
    {
        private readonly IViewRenderService _viewRenderService;
        private readonly ILogger<ActionsController> _logger;

        public ActionsController(IViewRenderService viewRenderService,
            ISettingsService<SettingsModel> settingsService,
            NodiniteJmxStateHolder stateHolder,
            ILogger<ActionsController> logger) : base(settingsService, viewRenderService)
        {
            _viewRenderService = viewRenderService;
            _logger = logger;
        }

        /// <summary>
        /// Returns the actions from ActionsHelper.GetActions, each as the Data of its own Item in
        /// the same order. The filter, empty by default, is handed on unchanged, and an empty list
        /// gives a collection with no items.
        /// </summary>
        [Route("api/actions")]
        [HttpGet]

        public ApiCollection Get(string filter = "")
        {
            Collection c = new()
            {
                Version = "1.0.0",
                Items = new List<Item>()
            };

            List<Action> actions = ActionsHelper.GetActions(filter);

            foreach (var web in actions)
            {
                Item item = new()
                {
                    Data = web
                };

                c.Items.Add(item);
            }

            ApiCollection apiResult = new()
            {
                Collection = c
            };

            return apiResult;
        }

        [Route("api/exampleaction")]
        [HttpGet]

        public async Task<ApiCollection> ExampleAction(string resourceName, string categoryName, string applicationName)
        {
            Error error = null;
            try
            {
                //This is only example code
                error = new Error()
                {
                    Title = "Success",
                    Message = "Your status message"
                };
            }
            catch (Exception)
            {
                error = new Error()
                {
                    Title = "Failed",
                    Message = "Your failed status message"
                };
            }

            // The status travels as an Error with a Title and a Message, rendered with the same
            // execute template the other endpoints use for failures.
            return await GenerateTemplateApiCollection("_templates/execute", error);
        }

        /// <summary>
        /// Builds the edit form for one threshold: the view model is named after resourceName, and
        /// the category decides whether heap size or CPU usage values are filled in.
        /// </summary>
        [Route("api/edit")]
        [HttpGet]
        public async Task<ApiCollection> Edit(string resourceName, string categoryName, string applicationName)
        {
            CountThreshold countThreshold = new CountThreshold();
            JmxEditViewModel viewModel = new JmxEditViewModel();
            viewModel.Name = resourceName;
            try
            {
                // Splits applicationName into the environment, which is matched against the JMX
                // configuration name, and the host display name, which is matched against host
                // names.
                ActionsHelper.GetResourceNameDetails(applicationName, out string environment, out string jmxHostDisplayName);
                JmxSettings jmxInstance = GetJmxInstance(resourceName, environment, jmxHostDisplayName);
                if (jmxInstance != null)
                {
                    // GetJmxInstance only returns a configuration that has a host passing this
                    // same name test, so this lookup finds a host whenever jmxInstance is not
                    // null.
                    JmxHosts jmxHost = jmxInstance.Hosts.FirstOrDefault(h => h.Name.Compare(jmxHostDisplayName, true));

                    // A category that is neither heap size nor CPU usage fills nothing, so the
                    // form is rendered with a default CountThreshold.
                    if (categoryName.Compare(CategoryTypes.JMXHEAPSIZE.Name, true))
                    {
                        ActionsHelper.EditHeapSizeThreshold(categoryName, countThreshold, viewModel, jmxHost);
                    }
                    else if (categoryName.Compare(CategoryTypes.JMXCPUUSAGE.Name, true))
                    {
                        ActionsHelper.EditCpuUsageThreshold(categoryName, countThreshold, viewModel, jmxHost);
                    }

                    viewModel.CountThreshold = countThreshold;
                }
                else
                {
                    Error error = new()
                    {
                        Title = "Error",
                        Message = "A problem occurred while getting " + resourceName + " Edit. No jmx instances matches selected resource name "
                    };
                    _logger.LogError("DetailsJmxHost error, Exception: " + error.Message);
                    return await GenerateTemplateApiCollection("_templates/execute", error);
                }
                return await GenerateTemplateApiCollection("_templates/JmxEdit", viewModel);
            }
            catch (Exception e)
            {
                Error error = new()
                {
                    Title = "Error",
                    Message = "A problem occurred while getting " + resourceName + " details. Exception:" + e.ToString()
                };
                _logger.LogError("DetailsJmxHost error, Exception: " + e.ToString());
                return await GenerateTemplateApiCollection("_templates/execute", error);
            }
        }

        /// <summary>
        /// Applies a threshold posted from the edit form. The request is split into resource,
        /// category, application name and the threshold as a JSON string, which is deserialized
        /// into a CountThreshold and applied to the matching host before the settings are saved.
        /// </summary>
        [Route("api/save")]
        [HttpPost]
        public async Task<ApiCollection> Save([FromBody] ActionPostRequest postRequest)
        {
            ActionsHelper.GetResourceNamesDetailsFromPostRequestObject(postRequest, out string resourceName, out string categoryName, out string dataObject, out string applicationName);
            // This check and the deserialization below sit outside the try block, so empty data or
            // malformed JSON leaves the action as an exception rather than as a rendered error.
            if (string.IsNullOrEmpty(dataObject))
            {
                throw new Exception("data object should not be null");
            }

            CountThreshold countThreshold = JsonConvert.DeserializeObject<CountThreshold>(dataObject);

            try
            {
                ActionsHelper.GetResourceNameDetails(applicationName, out string environment, out string jmxHostDisplayName);
                JmxSettings jmxInstance = GetJmxInstance(resourceName, environment, jmxHostDisplayName);
                if (jmxInstance != null)
                {
                    JmxHosts jmxHost = jmxInstance.Hosts.FirstOrDefault(h => h.Name.Compare(jmxHostDisplayName, true));

                    // Only the heap size and CPU usage categories apply a threshold to the host;
                    // any other category still reaches the save below with nothing applied by this
                    // request.
                    if (categoryName.Compare(CategoryTypes.JMXHEAPSIZE.Name, true))
                    {
                        ActionsHelper.UpdateHeapSizeThreshold(countThreshold, jmxHost);
                    }
                    else if (categoryName.Compare(CategoryTypes.JMXCPUUSAGE.Name, true))
                    {
                        ActionsHelper.UpdateCpuUsageThreshold(countThreshold, jmxHost);
                    }
                    // Persists the settings through the base controller and returns its result,
                    // with a success message naming the resource.
                    return base.SaveConfigurationToSettings(new Error
                    {
                        Title = "Success",
                        Message = resourceName + " Threshold saved Successfully"
                    }, false);
                }
                else
                {
                    Error error = new()
                    {
                        Title = "Error",
                        Message = "A problem occurred while Editing " + resourceName + " Threshold. No jmx instances matches the current resource name"
                    };
                    _logger.LogError("Save error, Exception: " + error.Message);
                    return await GenerateTemplateApiCollection("_templates/execute", error);
                }
            }
            catch (Exception e)
            {
                Error error = new()
                {
                    Title = "Error",
                    Message = "A problem occurred while Saving " + resourceName + " Threshold. Exception:" + e.ToString()
                };
                _logger.LogError("Save error, Exception: " + e.ToString());
                return await GenerateTemplateApiCollection("_templates/execute", error);
            }
        }

        /// <summary>
        /// Renders the details page for one host: the operating system bean and the VM summary are
        /// fetched from the JMX API at the configuration's ApiUrl and put on the view model.
        /// </summary>
        [Route("api/detailsjmxhost")]
        [HttpGet]
        public async Task<ApiCollection> DetailsJmxHost(string resourceName, string categoryName, string applicationName)
        {
            Collection collection = new()
            {
                Items = new List<Item>()
            };

            JmxDetailsViewModel viewModel = new();
            try
            {
                ActionsHelper.GetResourceNameDetails(applicationName, out string environment, out string jmxHostDisplayName);                
                JmxSettings jmxInstance = GetJmxInstance(resourceName, environment, jmxHostDisplayName);

                ApiCollection operatingSystemApiCollection;
                ApiCollection runTimeVMSummaryApiCollection;
                RunTimeVMSummary runTimeVMSummary;

                if (jmxInstance != null)
                {
                    JmxHosts host = jmxInstance.Hosts.FirstOrDefault(h => h.Name.Compare(jmxHostDisplayName, true));
                    NodiniteJmxApiHelper apiHelper = new NodiniteJmxApiHelper(jmxInstance.ApiUrl);
                    // When no configuration or no host matches, the view model stays empty and the
                    // details template is still rendered, unlike Edit and Save, which return an
                    // error.
                    if (host != null)
                    {
                        // The two API calls run one after the other, and each ApiCollection is
                        // turned into its typed model with ToObject; a failure in either lands in
                        // the catch below.
                        operatingSystemApiCollection = await apiHelper.GetAll(host.Host, host.Port, JmxBeans.OPERATINGSYSTEM);
                        OperatingSystem operatingSystem = operatingSystemApiCollection.ToObject<OperatingSystem>();

                        runTimeVMSummaryApiCollection = await apiHelper.GetVMSummary(host.Host, host.Port);

                        runTimeVMSummary = runTimeVMSummaryApiCollection.ToObject<RunTimeVMSummary>();

                        viewModel.OperatingSystem = operatingSystem;
                        viewModel.RunTimeVMSummary = runTimeVMSummary;

                        viewModel.Name = resourceName;
                        viewModel.SettingsService = this._settingsService;
                    }
                }

                return await GenerateTemplateApiCollection("_templates/JmxDetails", viewModel);
            }
            catch (Exception e)
            {
                // The full exception text goes both into the rendered message and into the log.
                Error error = new()
                {
                    Title = "Error",
                    Message = "A problem occurred while getting " + resourceName + " details. Exception:" + e.ToString()
                };
                _logger.LogError("DetailsJmxHost error, Exception: " + e.ToString());
                return await GenerateTemplateApiCollection("_templates/execute", error);
            }
        }

        /// <summary>
        /// Returns the first entry of the current Jmxs settings whose Name passes Compare against
        /// jmxConfigDisplayName and that has a host whose Name passes Compare against
        /// hostDisplayName, or null when none does. For example, with entries Test and Prod both
        /// listing host hostA, the arguments Prod and hostA give the Prod entry. The configuration
        /// name test sits inside the host test, which gives the same result as checking both
        /// separately.
        /// </summary>
        private JmxSettings GetJmxInstance(string resourceName, string jmxConfigDisplayName, string hostDisplayName)
        {
            JmxSettings jmxInstance = _settingsService.CurrentValue.Jmxs.FirstOrDefault(jmx => jmx.Hosts.Any(h => h.Name.Compare(hostDisplayName, true) && jmx.Name.Compare(jmxConfigDisplayName, true)));
            return jmxInstance;
        }
    }
}
