using System.Collections.Generic;

namespace Nodinite.Libraries.Contracts.MonitoringAgent.Pull
{
    /// <summary>
    /// What the agent reports when polled: its categories, its applications and the resources
    /// that belong to them.
    /// </summary>
    public class Source
    {
        public List<Category> Categories { get; set; }
        public List<Resource> Resources { get; set; }
        public List<Application> Applications { get; set; }
    }

    public class Category
    {
        public int CategoryId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class Application
    {
        public int ApplicationId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One monitored resource; LogText tells why it has its status.
    /// </summary>
    public class Resource
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ResourceStatusCode StatusCode { get; set; }
        public int CategoryId { get; set; }
        public int ApplicationId { get; set; }
        public string LogText { get; set; }
    }

    public enum ResourceStatusCode
    {
        None,
        Warning,
        Error,
        Unavailable
    }
}
