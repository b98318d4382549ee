/*
 * Liveness endpoint: an authorized GET on api/isalive returns true with no further checks, so a
 * reply only shows that the app answers and the caller's authorization passed.
 */
using Nodinite.Agent.Core.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MonitoringAgent.JMX.App.Models.Configuration;

namespace MonitoringAgent.JMX.App.ApiControllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class IsAliveController : BaseController
    {
        public IsAliveController(ISettingsService<SettingsModel> settingsService, IViewRenderService viewRenderService) : base(settingsService, viewRenderService)
        {
        }

        [HttpGet]
        public bool Get()
        {
            return true;
        }
    }
}
