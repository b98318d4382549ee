using IBSS.Models.Generic.AutoFields.Schemas.Interfaces;
using IBSS.Models.Generic.AutoFields.Types;
using System.Collections.Generic;

namespace IBSS.Models.Generic.AutoFields.Schemas
{
    /// <summary>
    /// Tabs or accordion parts, each with a name, a header and the schemas inside it.
    /// </summary>
    public class SchemaContainers : ISchema
    {
        public SchemaContainers(ContainerType containerType)
        {
            type = containerType.ToString().ToLower();
            // The containers list starts empty and grows only through AddSchemaInContainer, since
            // the property has no setter.
            containers = new List<SchemaContainer>();
        }

        public string type { get; }
        public List<SchemaContainer> containers { get; }

        public void AddSchemaInContainer(string tabName, string tabHeaderHtml, ISchema schemaInputs)
        {
            // Wraps the single schema in a new one-item list and passes it on, so both overloads
            // add exactly one container per call.
            AddSchemaInContainer(tabName, tabHeaderHtml, new List<ISchema> { schemaInputs });
        }

        public void AddSchemaInContainer(string tabName, string tabHeaderHtml, List<ISchema> schemaInputs)
        {
            // Stores the caller's list itself, not a copy, so schemas added to that list later
            // still appear in this container; a second container with the same name is added
            // alongside, not merged.
            containers.Add(new SchemaContainer { name = tabName, header = tabHeaderHtml, schema = schemaInputs });
        }
    }

    public class SchemaContainer
    {
        public string name { get; set; }
        public string header { get; set; }
        public List<ISchema> schema { get; set; }
    }

    /// <summary>
    /// Repeats its schemas for each item of the list at model; a new item starts as valueIfEmpty.
    /// </summary>
    public class SchemaRepeat : ISchema
    {
        public SchemaRepeat(string model, string headerName, string subheaderName, List<ISchema> repeatSchemas, object valueIfEmpty)
        {
            this.model = model;
            header = headerName;
            subheader = subheaderName;
            // The list is kept as given, so the caller can still add repeated schemas after
            // construction.
            schema = repeatSchemas;
            this.valueIfEmpty = valueIfEmpty;
        }

        public string type => "repeat";
        public string model { get; }
        public string header { get; }
        public string subheader { get; }
        public List<ISchema> schema { get; }
        public object valueIfEmpty { get; }
    }

    /// <summary>
    /// An input of the given type, with its attributes and the messages shown when they fail.
    /// </summary>
    public class SchemaInputAttrMsgs : ISchema
    {
        public SchemaInputAttrMsgs(string inputModel, FieldType inputType, string fieldHeader, string fieldSubHeader, object attribute, object message)
        {
            model = inputModel;
            // The FieldType is lowercased, so Text becomes "text"; attribute and message are plain
            // objects, so classes such as AttributeRequired and MessageRequired can be passed as
            // they are.
            type = inputType.ToString().ToLower();
            header = fieldHeader;
            subheader = fieldSubHeader;
            this.attribute = attribute;
            this.message = message;
        }

        public string type { get; }
        public string model { get; }
        public string header { get; }
        public string subheader { get; }
        public object attribute { get; }
        public object message { get; }
    }

    public class SchemaCheckbox : ISchema
    {
        public SchemaCheckbox(string inputModel, string fieldHeader, string fieldSubHeader)
        {
            model = inputModel;
            header = fieldHeader;
            subheader = fieldSubHeader;
        }

        public string type => "checkbox";
        public string model { get; }
        public string header { get; }
        public string subheader { get; }
    }

    /// <summary>
    /// A select list whose options are the expression in values, read against $AutoField.values.
    /// </summary>
    public class SchemaSelect : ISchema
    {
        public SchemaSelect(string inputModel, string fieldHeader, string fieldSubHeader, string values)
        {
            model = inputModel;
            header = fieldHeader;
            subheader = fieldSubHeader;
            this.values = values;
        }

        public string type => "select";
        public string model { get; }
        public string header { get; }
        public string subheader { get; }
        public string values { get; }
    }
}
