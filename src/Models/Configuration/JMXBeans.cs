/*
 * JMX ObjectName strings for the java.lang OperatingSystem and Runtime MBeans.
 */
namespace MonitoringAgent.JMX.App.Models.Configuration
{
    public class JmxBeans
    {
        public const string OPERATINGSYSTEM = "java.lang:type=OperatingSystem";
        public const string RUNTIME = "java.lang:type=Runtime";
    }
}
