/*
 * Entry point: builds a Serilog logger from appsettings.json in the current directory, then builds
 * and runs the web host with Startup, and turns the outcome into an exit code.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace MonitoringAgent.JMX.App
{
    public class Program
    {
		public static int Main(string[] args)
		{
            string appConfig = "appsettings.json";

            var config = new ConfigurationBuilder()
            .SetBasePath(Directory.GetCurrentDirectory())
            .AddJsonFile(appConfig)
            .Build();

            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(config)
                .CreateLogger();

            try
            {
                Log.Information("Starting web host");
                // Run blocks until the host shuts down; a thrown exception is logged as fatal and
                // returns 1 instead of 0.
                CreateHostBuilder(args).Build().Run();
                return 0;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Host terminated unexpectedly");
                return 1;
            }
            finally
            {
                // Flushes buffered log events on both paths before the process exits.
                Log.CloseAndFlush();
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                });
    }
}
