/*
 * Builds the JSON that describes the agent's remote configuration form, together with the lookup
 * data that form needs. GetSchema is the only public entry point. It creates a container that
 * holds AgentStaticValues and one top-level tab set, fills the two tabs through helper methods
 * that each return a list of schema nodes, and serializes the result with Json.NET. The helpers
 * nest: a repeat over Jmxs whose items are accordions, and inside each item a second repeat over
 * Hosts whose items are accordions of three tabs. Header strings are client-side expressions that
 * read $AutoField.this using $index and $parent.$index, so each helper only works at the nesting
 * depth where it is called. No state is kept between calls, so each call builds a fresh tree and a
 * fresh culture list.
 */
using System;
using System.Collections.Generic;
using IBSS.Models.Generic.AutoFields;
using IBSS.Models.Generic.AutoFields.Attributes;
using IBSS.Models.Generic.AutoFields.Messages;
using IBSS.Models.Generic.AutoFields.Schemas;
using IBSS.Models.Generic.AutoFields.Schemas.Interfaces;
using IBSS.Models.Generic.AutoFields.Types;
using MonitoringAgent.JMX.App.Models.Configuration;
using Newtonsoft.Json;

namespace MonitoringAgent.JMX.App.Helpers
{
    public static class RemoteConfigSchemaJsonHelper
    {
        /// <summary>
        /// Generates Schema In Json.
        /// </summary>
        /// <returns></returns>
        public static string GetSchema()
        {
            // The values object carries data that the schema's client expressions look up, such as
            // "$AutoField.values.CultureInfoList" in the culture select built by GetSettings. The
            // schema list starts empty and receives exactly one node further down.
            var autoFieldsContainer = new AutoFieldsContainer
            {
                values = new AgentStaticValues(),
                schema = new List<ISchema>()
            };

            //Tabs for main settings
            var schemaContainers = new SchemaContainers(ContainerType.Tab);

            //JMX Tab
            //0
            schemaContainers.AddSchemaInContainer(tabName: "tabJmx",
                tabHeaderHtml: $"JMX",
                schemaInputs: GetJmxsRepeat());

            //Settings Tab
            //1
            schemaContainers.AddSchemaInContainer(tabName: "tabSettings",
                tabHeaderHtml: $"<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Debug enabled\"></i></span> Settings",
                schemaInputs: GetSettings());

            // Only the tab container is added, so the serialized schema list has a single element
            // and both tabs travel inside it. The order of the AddSchemaInContainer calls above
            // sets the tab order.
            autoFieldsContainer.AddSchema(schema: schemaContainers);

            // Json.NET with default settings writes public fields as well as properties, so the
            // public CultureInfoList field of AgentStaticValues is included in the output.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }

        /// <summary>
        /// Describes the top-level list bound to the "Jmxs" model. Each entry is rendered with the
        /// schemas from RepeatJmxResourceGroupsSchema.
        /// </summary>
        private static ISchema GetJmxsRepeat()
        {
            // valueIfEmpty is a JmxSettings whose members (Enable, Name, ApiUrl, Hosts) match the
            // inputs declared in JmxSchema. It starts enabled, with blank texts and an empty Hosts
            // list, so the nested host repeat has a list to bind to.
            var schemaRepeat = new SchemaRepeat(
                model: "Jmxs",
                headerName: "JMX Configurations",
                subheaderName: "The list of Nodinite JMX API Gateway to monitor",
                repeatSchemas: RepeatJmxResourceGroupsSchema(), valueIfEmpty: new JmxSettings()
                {
                    Enable = true,
                    Name = "",
                    ApiUrl = "",
                    Hosts = new List<JmxHosts>()
                });

            return schemaRepeat;
        }

        /// <summary>
        /// Wraps the fields of one Jmxs entry in a single accordion section. It is returned as a
        /// list because SchemaRepeat takes its repeatSchemas as a list.
        /// </summary>
        private static List<ISchema> RepeatJmxResourceGroupsSchema()
        {
            var schemaContainers = new SchemaContainers(ContainerType.Accordion);

            // $index is the entry's position inside the Jmxs repeat. The ng-show span shows a red
            // ban icon when that entry's Enable is false, and the title interpolates its Name. For
            // example, at $index 0 it reads Jmxs[0].Enable and Jmxs[0].Name.
            var headerTitle = "<span ng-show=\"!$AutoField.this.Jmxs[$index].Enable\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Nodinite JMX API Gateway: {{$AutoField.this.Jmxs[$index].Name}}";

            schemaContainers.AddSchemaInContainer(tabName: "accordionServer",
                tabHeaderHtml: headerTitle,
                schemaInputs: JmxSchema());

            var schemaInputs = new List<ISchema>
                {
                    schemaContainers
                };

            return schemaInputs;
        }

        /// <summary>
        /// The input models here are bare property names ("Enable", "Name", "ApiUrl", "Hosts"), not
        /// "Jmxs.x" paths. They resolve against the current repeat entry.
        /// </summary>
        private static List<ISchema> JmxSchema()
        {
            // Enable has no attribute or message, so it carries no validation. Name and ApiUrl are
            // marked required, each with its own message. The last node nests the Hosts repeat
            // inside each Jmxs entry, which is what makes $parent.$index in RepeatJmxHost refer to
            // the gateway's position.
            var schemaInputs = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    inputModel: $"Enable",
                    inputType: FieldType.Checkbox,
                    fieldHeader: "Enabled",
                    fieldSubHeader: "When checked, JMX for this API Gateway will be monitored",
                    attribute: null,
                    message: null),
                new SchemaInputAttrMsgs(
                    inputModel: $"Name",
                    inputType: FieldType.Text,
                    fieldHeader: "Name",
                    fieldSubHeader: "User friendly name for The JMX API Gateway",
                    attribute: new AttributeRequired()
                    {
                        Required = true
                    },
                     message: new MessageRequired()
                     {
                         Required = $"Name is required"
                     }),
                new SchemaInputAttrMsgs(
                    inputModel: $"ApiUrl",
                    inputType: FieldType.Text,
                    fieldHeader: "Address",
                    fieldSubHeader: "The Address to Nodinite JMX API Gateway",
                    attribute: new AttributeRequired()
                    {
                        Required = true
                    },
                     message: new MessageRequired()
                     {
                         Required = $"Address is required"
                     }),
                 new SchemaRepeat(
                model: "Hosts",
                headerName: "Application Hosts",
                subheaderName: "The list of Application hosts to monitor",
                repeatSchemas: RepeatJmxHost(), valueIfEmpty: new JmxHosts()
                {
                    Enable = true,
                    Name = "",
                    Host = "",
                    Port = 0,
                    Duration = 0,
                    HeapSize = new JmxHeapSizeSettings()
                    {
                        Enable = true,
                        ErrorThresholdInPercentage = 0,
                        WarningThresholdInPercentage = 0
                    },
                    CpuUsage = new JmxCpuUSageSettings()
                    {
                        Enable = true,
                        ErrorThreshold = 0,
                        WarningThreshold = 0
                    }
                })
            };

            return schemaInputs;
        }

        /// <summary>
        /// Builds the accordion for one host entry. This works only as the repeatSchemas of the
        /// Hosts repeat that JmxSchema creates.
        /// </summary>
        private static List<ISchema> RepeatJmxHost()
        {
            var schemaContainers = new SchemaContainers(ContainerType.Accordion);

            // $parent.$index is the position in the outer Jmxs repeat and $index the position in
            // Hosts. For the second host of the first gateway, the header reads
            // Jmxs[0].Hosts[1].Name and Jmxs[0].Name and shows them as "hostname @ gatewayname".
            string headerTitle =
                "{{$AutoField.this.Jmxs[$parent.$index].Hosts[$index].Name}} @ {{$AutoField.this.Jmxs[$parent.$index].Name}}";

            schemaContainers.AddSchemaInContainer(tabName: "accordionEnv",
                tabHeaderHtml: headerTitle,
                schemaInputs: HostSchema());

            var schemaInputs = new List<ISchema>
                {
                    schemaContainers
                };

            return schemaInputs;
        }

        /// <summary>
        /// Each host gets its own three-tab container. The tab names only need to be distinct
        /// within this container, not from the top-level tabs.
        /// </summary>
        private static List<ISchema> HostSchema()
        {
            var schemaInputs = new List<ISchema>();

            // Tabs Basic, Heap Size & CPU
            var schemaContainers = new SchemaContainers(ContainerType.Tab);
            //0
            schemaContainers.AddSchemaInContainer(
                tabName: "Basic",
                tabHeaderHtml: "<span><i class=\"fa fa-fw fa-cog\" title=\"Basic\"></i></span> Basic",
                schemaInputs: Basic());
            //1
            schemaContainers.AddSchemaInContainer(
                tabName: "tabMemory",
                tabHeaderHtml: "<span><i class=\"fa fa-fw fa-memory\" title=\"Memory thresholds\"></i></span> Heap Size",
                schemaInputs: HeapSizeConfigSchema());

            // Third tab, index 2, after Basic and Heap Size.
            schemaContainers.AddSchemaInContainer(
                tabName: "tabCPU",
                tabHeaderHtml: "<span><i class=\"fa fa-fw fa-microchip\" title=\"CPU thresholds\"></i></span> CPU",
                schemaInputs: CpuUsageConfigSchema());

            schemaInputs.Add(item: schemaContainers);

            return schemaInputs;
        }

        // Basic Schemas to Inputs.
        private static List<ISchema> Basic()
        {
            // Every field except the Enable checkbox is required. Port is declared as a Text
            // input, not a Number input like the thresholds.
            var schemaInputs = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    inputModel: $"Enable",
                    inputType: FieldType.Checkbox,
                    fieldHeader: "Enabled",
                    fieldSubHeader: "When checked, JVM for this host will be monitored",
                    attribute: null,
                    message: null),
                new SchemaInputAttrMsgs(
                    inputModel: $"Name",
                    inputType: FieldType.Text,
                    fieldHeader: "Display Name",
                    fieldSubHeader: "User friendly name for the application host configuration",
                    attribute: new AttributeRequired()
                    {
                        Required = true
                    },
                    message: new MessageRequired()
                    {
                        Required = $"Name is required"
                    }),
                new SchemaInputAttrMsgs(
                    inputModel: $"Host",
                    inputType: FieldType.Text,
                    fieldHeader: "Address",
                    fieldSubHeader: "The address of the host",
                    attribute: new AttributeRequired()
                    {
                        Required = true
                    },
                    message: new MessageRequired()
                    {
                        Required = $"Host is required"
                    }),
                new SchemaInputAttrMsgs(
                    inputModel: $"Port",
                    inputType: FieldType.Text,
                    fieldHeader: "Port",
                    fieldSubHeader: "JMX Remote Port",
                    attribute: new AttributeRequired()
                    {
                        Required = true
                    },
                    message: new MessageRequired()
                    {
                        Required = $"Port is required"
                    })
            };

            return schemaInputs;
        }

        /// <summary>
        /// The dotted input models reach into the nested HeapSize object of the current host entry.
        /// They must match the member names of the JmxHeapSizeSettings value created in JmxSchema.
        /// </summary>
        private static List<ISchema> HeapSizeConfigSchema()
        {
            // Each threshold's AttrShowRequiredMaxMinOnCheckbox is tied to "HeapSize.Enable" and
            // given bounds 0 and 100, matching the percentage headers. The checkbox path must be
            // spelled exactly like the Enable input above it.
            var schemaInputs = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    inputModel: $"HeapSize.Enable",
                    inputType: FieldType.Checkbox,
                    fieldHeader: "Enabled",
                    fieldSubHeader: "Whether HeapSize Threshold should be used",
                    attribute: null,
                    message: null),
                new SchemaInputAttrMsgs(
                    inputModel: $"HeapSize.ErrorThresholdInPercentage",
                    inputType: FieldType.Number,
                    fieldHeader: "Error Threshold %",
                    fieldSubHeader: Constants.ErrorHeapSizeDescription,
                    attribute: new AttrShowRequiredMaxMinOnCheckbox(checkbox: "HeapSize.Enable", max: 100, min: 0),
                    message: new MessageRequired()
                    {
                        Required = $"Error Threshold is required"
                    }),
                new SchemaInputAttrMsgs(
                    inputModel: $"HeapSize.WarningThresholdInPercentage",
                    inputType: FieldType.Number,
                    fieldHeader: "Warning Threshold %",
                    fieldSubHeader: Constants.WarningHeapSizeDescription,
                    attribute: new AttrShowRequiredMaxMinOnCheckbox(checkbox: "HeapSize.Enable", max: 100, min: 0),
                    message: new MessageRequired()
                    {
                        Required = $"Warning Threshold is required"
                    })
            };

            return schemaInputs;
        }

        /// <summary>
        /// Same layout as HeapSizeConfigSchema, but bound to CpuUsage. The members here are
        /// ErrorThreshold and WarningThreshold, without the InPercentage suffix used for heap size,
        /// and must match JmxCpuUSageSettings.
        /// </summary>
        private static List<ISchema> CpuUsageConfigSchema()
        {
            // Both thresholds hang off the "CpuUsage.Enable" checkbox with bounds 0 to 100.
            // Renaming the checkbox model without updating these attribute arguments would
            // separate them from it.
            var schemaInputs = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    inputModel: $"CpuUsage.Enable",
                    inputType: FieldType.Checkbox,
                    fieldHeader: "Enabled",
                    fieldSubHeader: "Whether CpuUsag Threshold should be used",
                    attribute: null,
                    message: null),
                new SchemaInputAttrMsgs(
                    inputModel: $"CpuUsage.ErrorThreshold",
                    inputType: FieldType.Number,
                    fieldHeader: "Error Threshold %",
                    fieldSubHeader: Constants.ErrorCpuUsageDescription,
                    attribute: new AttrShowRequiredMaxMinOnCheckbox(checkbox: "CpuUsage.Enable", max: 100, min: 0),
                    message: new MessageRequired()
                    {
                        Required = $"Error Threshold is required"
                    }),
                new SchemaInputAttrMsgs(
                    inputModel: $"CpuUsage.WarningThreshold",
                    inputType: FieldType.Number,
                    fieldHeader: "Warning Threshold %",
                    fieldSubHeader: Constants.WarningCpuUsageDescription,
                    attribute: new AttrShowRequiredMaxMinOnCheckbox(checkbox: "CpuUsage.Enable", max: 100, min: 0),
                    message: new MessageRequired()
                    {
                        Required = $"Warning Threshold is required"
                    })
            };

            return schemaInputs;
        }

        /// <summary>
        /// These inputs sit outside any repeat, so their models bind to top-level properties of the
        /// configuration.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            // The Debug model declared here is the same one the Settings tab header reads through
            // "$AutoField.this.Debug" to show its bug icon.
            var schemaInputs = new List<ISchema>
            {
                // Environment
                new SchemaInputAttrMsgs(
                    inputModel: $"Environment",
                    inputType: FieldType.Text,
                    fieldHeader: "Environment",
                    fieldSubHeader: "The Environment (Test/Prod/QA)",
                    attribute: new AttributeRequired()
                    {
                        Required = true
                    },
                     message: new MessageRequired()
                     {
                         Required = $"Environment is required"
                     }),
                 new SchemaCheckbox(
                    inputModel: $"Debug",
                    fieldHeader: "Debug",
                    fieldSubHeader: "When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"),
                 // Cultures
                 new SchemaSelect(
                    inputModel: $"CultureInfo",
                    fieldHeader: "Culture Information",
                    fieldSubHeader: $"Gets or sets the culture information that defines the culturally appropriate format of displaying dates and times",
                    values: $"(key) as value for (key,value) in $AutoField.values.CultureInfoList"),
            };

            return schemaInputs;
        }
    }

    /// <summary>
    /// Supplies the lookup data serialized under the container's values. A new instance is built on
    /// every GetSchema call.
    /// </summary>
    public class AgentStaticValues : IValues
    {
        /// <summary>
        /// Gets dictionary of available cultures.
        /// </summary>
        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentStaticValues"/> class.
        /// </summary>
        public AgentStaticValues()
        {
            // Populate dictionary to be used in <select> box for available cultures.
            var cultures = System.Globalization.CultureInfo.GetCultures(types: System.Globalization.CultureTypes.SpecificCultures);

            // Each specific culture becomes one entry keyed by its Name, with the label
            // "NativeName (Name)". For example, "en-US" gives the label "English (United States)
            // (en-US)". Dictionary.Add throws on a repeated key, so this relies on each returned
            // culture having a distinct Name.
            foreach (var culture in cultures)
            {
                // Add to Dictionary with Display Name
                this.CultureInfoList.Add(key: culture.Name, value: $"{culture.NativeName} ({culture.Name})");
            }
        }
    }
}
