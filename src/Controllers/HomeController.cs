using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace MonitoringAgent.JMX.App.Controllers
{
    public class HomeController : Controller
    {
        private readonly ILogger<HomeController> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="HomeController" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public HomeController(ILogger<HomeController> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The start page has no view of its own and sends visitors to the API documentation.
        /// </summary>
        public IActionResult Index()
        {
            return RedirectToAction(actionName: "index", controllerName: "swagger");
        }

        /// <summary>
        /// The page that the exception handler shows outside Development.
        /// </summary>
        public IActionResult Error()
        {
            return View();
        }
    }
}
