/*
 * Hosted service that starts a thread-pool timer on startup and logs a running count on each tick.
 * It also subscribes to the settings service's PropertyChanged event and logs changes to
 * CurrentValue. StopAsync halts the timer and Dispose releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MonitoringAgent.JMX.App.Helpers;
using MonitoringAgent.JMX.App.Models.Configuration;
using Nodinite.Agent.Core.Services;

namespace MonitoringAgent.JMX.App.WorkerItems
{
    public class TimedHostedService : IHostedService, IDisposable
    {
        private int _executionCount;
        private readonly ILogger<TimedHostedService> _logger;
        private readonly ISettingsService<SettingsModel> _settingsService;
        private NodiniteJmxStateHolder _stateHolder;
        private Timer _timer;

        public TimedHostedService(ILogger<TimedHostedService> logger, ISettingsService<SettingsModel> settingsService, NodiniteJmxStateHolder stateHolder)
        {
            _logger = logger;
            _settingsService = settingsService;
            // The subscription is made once, at construction, on the singleton settings service.
            _settingsService.PropertyChanged += _settingsService_PropertyChanged;
            _stateHolder = stateHolder;
        }

        private void _settingsService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _logger.LogInformation("Property changed in settings service");
            if (e.PropertyName == nameof(_settingsService.CurrentValue))
            {
                _logger.LogInformation("Disposed processStateTimer, redoing the atom and environment updates");
            }
        }

        public Task StartAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Timed Hosted Service running.");

            // A zero due time runs DoWork at once; it then repeats every 30 hours, since
            // POLLINGINTERVAL is read as hours.
            _timer = new Timer(DoWork, null, TimeSpan.Zero,
                TimeSpan.FromHours(Constants.POLLINGINTERVAL));
            return Task.CompletedTask;
        }

        private void DoWork(object state)
        {
            // Interlocked keeps the count exact if timer callbacks overlap on different threads.
            var count = Interlocked.Increment(ref _executionCount);
            try
            {
                _logger.LogInformation(
                "Timed Hosted Service is working. Count: {Count}", count);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }
            
        }

        public Task StopAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Timed Hosted Service is stopping.");

            // An infinite due time stops further ticks while keeping the timer for Dispose; the
            // null check covers a StartAsync that never ran.
            _timer?.Change(Timeout.Infinite, 0);

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
