/*
 * Configures the web app: ConfigureServices registers API key authentication, the JSON settings
 * service, background and timed hosted services, MVC with runtime view compilation and Swagger,
 * and Configure orders the request pipeline. Configuration comes from appsettings.json, an
 * optional environment-specific file and environment variables, with later sources overriding
 * earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.OpenApi.Models;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using MonitoringAgent.JMX.App.WorkerItems;
using Nodinite.Agent.Core.Middlewares;
using Nodinite.Agent.Core.Services;
using Nodinite.Agent.Core.WorkerItems;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace MonitoringAgent.JMX.App
{
	public class Startup
	{
		public const string APITITLE = "Gallerel JMX Agent API";
		public const string APIVERSION = "v1";
		public const bool APIISSECURED = true;

		public Startup(Microsoft.Extensions.Hosting.IHostingEnvironment env)
		{
			var builder = new ConfigurationBuilder()
				.SetBasePath(env.ContentRootPath)
				.AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
				.AddJsonFile($"appsettings.{env.EnvironmentName}.json", optional: true)
				.AddEnvironmentVariables();
			// appsettings.json is required and reloaded on change, so values read later, such as
			// the API key, can differ from those at startup.
			Configuration = builder.Build();
		}

		public IConfiguration Configuration { get; }

		// This method gets called by the runtime. Use this method to add services to the container.
		public void ConfigureServices(IServiceCollection services)
		{
			// Register the Authentication handler with schemeName and DisplayName
			services.AddAuthentication(options =>
			{
				// Both authenticating and challenging use the scheme registered under the name API
				// Key.
				options.DefaultAuthenticateScheme = "API Key";
				options.DefaultChallengeScheme = "API Key";
			})
			.AddApiKeySupport(options =>
			{
			});

			string settingsFilePath = AppContext.BaseDirectory;

			string settingsFile = "Settings.json";

			// The settings file sits next to the application binaries, not under the content root
			// used for appsettings.json.
			settingsFilePath = Path.Combine(settingsFilePath, settingsFile);

			// The factory runs at first resolution, and the same instance then serves the whole
			// app.
			services.AddSingleton<ISettingsService<SettingsModel>>(s => new SettingsService<SettingsModel>(settingsFilePath));

			services.AddSingleton<IDiagnosticsService, DiagnosticsService>();

			services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();


			// Transient, so each resolution builds a new query with the ApiKey value current at
			// that moment.
			services.AddTransient<IGetApiKeyQuery>(s => new InMemoryGetApiKeyQuery(true, Configuration["ApiKey"]));

			services.AddControllersWithViews()
				.AddRazorRuntimeCompilation();

			services.AddScoped<IViewRenderService, ViewRenderService>();

			services.AddHostedService<QueuedHostedService>();

			services.AddSingleton<IBackgroundTaskQueue, BackgroundTaskQueue>();

			services.AddSingleton<NodiniteJmxStateHolder>();
			// Hosted services start in registration order, so QueuedHostedService starts before
			// TimedHostedService, which receives the singleton state holder.
			services.AddHostedService<TimedHostedService>();

			// Register the Swagger generator, defining 1 or more Swagger documents
			services.AddSwaggerGen(c =>
			{
				c.SwaggerDoc(APIVERSION,
					new OpenApiInfo
					{
						Title = APITITLE,
						Version = APIVERSION
					});

				// API Key
				c.AddSecurityDefinition("X-ApiKey",
					new OpenApiSecurityScheme
					{
						Description =
							"Api key needed to access the endpoints. X-ApiKey: My_API_Key",
						In = ParameterLocation.Header,
						Name = "X-ApiKey",
						Type = SecuritySchemeType.ApiKey
					});
				// The requirement points at the X-ApiKey definition by Id, so Swagger UI sends
				// that header with each call; the Id must stay equal to the definition name.
				c.AddSecurityRequirement(new OpenApiSecurityRequirement
				{
					{
						new OpenApiSecurityScheme
						{
							Name = "X-ApiKey",
							Type = SecuritySchemeType.ApiKey,
							In = ParameterLocation.Header,
							Reference = new OpenApiReference()
							{
								Type = ReferenceType.SecurityScheme,
								Id = "X-ApiKey"
							}
						},
						new List<string>()
					}
				});
			});
		}

		// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
		public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
		{
			// Swagger JSON and static files are answered before the authentication and
			// authorization middleware run.
			app.UseSwagger();

			loggerFactory.AddLog4Net();

			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}
			else
			{
				app.UseExceptionHandler("/Home/Error");
			}

			app.UseStaticFiles();


            app.UseETagger();


            app.UseSwaggerUI(c =>
			{
				// The path must match the v1 document registered under APIVERSION.
				c.SwaggerEndpoint("/swagger/v1/swagger.json", APITITLE);
			});

			// Routing must come before authentication and authorization, and both before
			// UseEndpoints, so the selected endpoint is known when access is checked.
			app.UseRouting();

			app.UseAuthentication();

			app.UseAuthorization();

			app.UseEndpoints(endpoints =>
			{
				endpoints.MapControllerRoute(
					name: "default",
					pattern: "{controller=Home}/{action=Index}/{id?}");
			});
		}
	}
}
