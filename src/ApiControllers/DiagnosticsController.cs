/*
 * Offers a single GET endpoint that asks the diagnostics service for a diagnostic file, passing
 * ViewsHelper's type, and returns the resulting Transfer as the only item of a collection in a 200
 * response.
 */
using IBSS.Models.Generic.Api.Collection_Json;
using IBSS.Models.Generic.File;
using Microsoft.AspNetCore.Authorization;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using Nodinite.Agent.Core.Services;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.ApiControllers
{
    [ApiController]
    [Authorize]
    public class DiagnosticsController : BaseController
    {
        private IDiagnosticsService _diagnosticsService;

        public DiagnosticsController(ISettingsService<SettingsModel> settingsService
            , IViewRenderService viewRenderService, IDiagnosticsService diagnosticsService) : base(settingsService, viewRenderService)
        {
            _diagnosticsService = diagnosticsService;
        }


        /// <summary>
        /// The method returns IActionResult, so ProducesResponseType is what tells API description
        /// tools that a 200 response carries an ApiCollection.
        /// </summary>
        [HttpGet]
        [Route("api/diagnosticsdownload")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        public async Task<IActionResult> DiagnosticsDownload()
        {
            try
            {
                Transfer transfer = await _diagnosticsService.GetDiagnosticFile(typeof(ViewsHelper));

                Collection collection = new Collection()
                {
                    Items = new List<Item>
                    {
                        new Item
                        {
                            Data = transfer
                        }
                    }
                };

                return Ok(new ApiCollection()
                {
                    Collection = collection
                });
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
