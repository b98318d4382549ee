/*
 * Calls a JMX gateway over HTTP and turns each JSON reply into an ApiCollection. Every method
 * builds its URL from the stored base address, sends one GET with a new HttpClient, reads the body
 * as a string and deserializes it whatever the status code. Failures surface as exceptions from
 * the returned task.
 */
using Newtonsoft.Json;
using IBSS.Libraries.Api;
using IBSS.Models.Generic.Api.Collection_Json;
using MonitoringAgent.JMX.App.Models.Configuration;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace MonitoringAgent.JMX.App.Helpers
{
    public class NodiniteJmxApiHelper
    {
        private string _baseUrl;

        public NodiniteJmxApiHelper()
        {
        }

        public NodiniteJmxApiHelper(string baseUrl)
        {
            _baseUrl = baseUrl;

        }

        /// <summary>
        /// Sync reads a boolean from the first item's Data in this reply to decide whether to poll
        /// the gateway's hosts.
        /// </summary>
        public async Task<ApiCollection> IsAliveAsync()
        {
            try
            {
                using var httpClient = new HttpClient();
                {
                    using var response = await httpClient.GetAsync($@"http://{_baseUrl}/nodinite/api/jmx/isalive");
                    ApiResponse apiResponse = new ApiResponse();
                    apiResponse.Body = await response.Content.ReadAsStringAsync();

                    ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                    return apiCollection;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The host and port name the JVM the gateway should query and go into the query string as
        /// given.
        /// </summary>
        public async Task<ApiCollection> GetHeapsize(string host, int port)
        {
            try
            {
                using var httpClient = new HttpClient();
                {
                    using var response = await httpClient.GetAsync($@"http://{_baseUrl}/nodinite/api/jmx/heapsize?host={host}&port={port}");
                    ApiResponse apiResponse = new ApiResponse();
                    apiResponse.Body = await response.Content.ReadAsStringAsync();

                    ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                    return apiCollection;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ApiCollection> GetCpuUsage(string host, int port)
        {
            try
            {
                using var httpClient = new HttpClient();
                {
                    using var response = await httpClient.GetAsync($@"http://{_baseUrl}/nodinite/api/jmx/cpuusage?host={host}&port={port}");
                    ApiResponse apiResponse = new ApiResponse();
                    apiResponse.Body = await response.Content.ReadAsStringAsync();

                    ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                    return apiCollection;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends bean as a query parameter alongside host and port; GetVMSummary calls this with
        /// the runtime bean name.
        /// </summary>
        public async Task<ApiCollection> GetAll(string host, int port, string bean)
        {
            try
            {
                string url = $@"http://{_baseUrl}/nodinite/api/jmx/all?bean={bean}&host={host}&port={port}";
                using var httpClient = new HttpClient();
                {
                    using var response = await httpClient.GetAsync(url);
                    ApiResponse apiResponse = new ApiResponse();
                    apiResponse.Body = await response.Content.ReadAsStringAsync();

                    ApiCollection apiCollection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

                    return apiCollection;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
 
        internal async Task<ApiCollection> GetVMSummary(string host, int port)
        {
            return await GetAll(host, port, JmxBeans.RUNTIME);
        }
    }
}
