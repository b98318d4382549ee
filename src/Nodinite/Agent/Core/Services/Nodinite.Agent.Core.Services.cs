using IBSS.Models.Generic.File;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Nodinite.Agent.Core.Services
{
    /// <summary>
    /// Holds the current settings; PropertyChanged is raised when they are replaced.
    /// </summary>
    public interface ISettingsService<T> : INotifyPropertyChanged
    {
        T CurrentValue { get; }
        void WriteTo(T value);
    }

    /// <summary>
    /// Settings kept as JSON in one file, read when the service is created.
    /// </summary>
    public class SettingsService<T> : ISettingsService<T>
    {
        private readonly string _path;
        private readonly object _lock = new();

        public SettingsService(string path)
        {
            _path = path;
            CurrentValue = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public T CurrentValue { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Writes the value to the file, makes it the current value and then tells the listeners.
        /// </summary>
        public void WriteTo(T value)
        {
            lock (_lock)
            {
                File.WriteAllText(_path, JsonConvert.SerializeObject(value, Formatting.Indented));
                CurrentValue = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentValue)));
        }
    }

    public interface IViewRenderService
    {
        Task<string> RenderToStringAsync(string viewName, object model);
    }

    /// <summary>
    /// Renders a Razor view outside a controller action; a name such as "_templates/execute" is
    /// found among the shared views.
    /// </summary>
    public class ViewRenderService : IViewRenderService
    {
        private readonly IRazorViewEngine _razorViewEngine;
        private readonly ITempDataProvider _tempDataProvider;
        private readonly IServiceProvider _serviceProvider;

        public ViewRenderService(IRazorViewEngine razorViewEngine, ITempDataProvider tempDataProvider, IServiceProvider serviceProvider)
        {
            _razorViewEngine = razorViewEngine;
            _tempDataProvider = tempDataProvider;
            _serviceProvider = serviceProvider;
        }

        public async Task<string> RenderToStringAsync(string viewName, object model)
        {
            var httpContext = new DefaultHttpContext { RequestServices = _serviceProvider };
            var actionContext = new ActionContext(httpContext, new RouteData(), new ActionDescriptor());

            var viewResult = _razorViewEngine.FindView(actionContext, viewName, false);
            if (!viewResult.Success)
            {
                throw new InvalidOperationException($"The view '{viewName}' was not found.");
            }

            var viewData = new ViewDataDictionary(new EmptyModelMetadataProvider(), new ModelStateDictionary())
            {
                Model = model
            };

            using var writer = new StringWriter();
            var viewContext = new ViewContext(actionContext, viewResult.View, viewData,
                new TempDataDictionary(httpContext, _tempDataProvider), writer, new HtmlHelperOptions());
            await viewResult.View.RenderAsync(viewContext);
            return writer.ToString();
        }
    }

    public interface IDiagnosticsService
    {
        Task<Transfer> GetDiagnosticFile(Type type);
    }

    /// <summary>
    /// Zips the settings and log files found in the folder of the given type's assembly.
    /// </summary>
    public class DiagnosticsService : IDiagnosticsService
    {
        private static readonly string[] _patterns = { "Settings.json", "appsettings*.json", "*.log*" };

        public async Task<Transfer> GetDiagnosticFile(Type type)
        {
            string folder = Path.GetDirectoryName(type.Assembly.Location);
            using var zipStream = new MemoryStream();
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
            {
                foreach (string pattern in _patterns)
                {
                    foreach (string file in Directory.GetFiles(folder, pattern))
                    {
                        // The log file is still open for writing, so it is read with shared access.
                        using var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        using var entry = archive.CreateEntry(Path.GetFileName(file)).Open();
                        await source.CopyToAsync(entry);
                    }
                }
            }

            return new Transfer
            {
                FileName = $"Diagnostics_{DateTime.Now:yyyyMMddHHmmss}.zip",
                ContentType = "application/zip",
                Content = zipStream.ToArray()
            };
        }
    }

    public interface IGetApiKeyQuery
    {
        /// <summary>
        /// True when the given key may call the API.
        /// </summary>
        bool IsValid(string apiKey);
    }

    /// <summary>
    /// One key held in memory; when no key is required every caller is let in.
    /// </summary>
    public class InMemoryGetApiKeyQuery : IGetApiKeyQuery
    {
        private readonly bool _isRequired;
        private readonly string _apiKey;

        public InMemoryGetApiKeyQuery(bool isRequired, string apiKey)
        {
            _isRequired = isRequired;
            _apiKey = apiKey;
        }

        public bool IsValid(string apiKey)
        {
            return !_isRequired || apiKey == _apiKey;
        }
    }

    /// <summary>
    /// Signs in the caller whose X-ApiKey header holds a valid key; any other request is
    /// challenged with 401.
    /// </summary>
    public class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string SchemeName = "API Key";
        public const string HeaderName = "X-ApiKey";

        private readonly IGetApiKeyQuery _getApiKeyQuery;

        public ApiKeyAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IGetApiKeyQuery getApiKeyQuery) : base(options, logger, encoder)
        {
            _getApiKeyQuery = getApiKeyQuery;
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            string apiKey = Request.Headers[HeaderName];
            if (!_getApiKeyQuery.IsValid(apiKey))
            {
                return Task.FromResult(AuthenticateResult.Fail("Invalid or missing API key."));
            }

            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, SchemeName) }, Scheme.Name);
            return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme.Name)));
        }
    }

    public static class AuthenticationBuilderExtensions
    {
        public static AuthenticationBuilder AddApiKeySupport(this AuthenticationBuilder authenticationBuilder, Action<AuthenticationSchemeOptions> options)
        {
            return authenticationBuilder.AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>(ApiKeyAuthenticationHandler.SchemeName, options);
        }
    }
}
