using IBSS.Models.Generic.AutoFields.Schemas.Interfaces;
using System.Collections.Generic;

namespace IBSS.Models.Generic.AutoFields
{
    /// <summary>
    /// The form sent with the settings: the values its select lists offer and the schemas of its
    /// inputs, in the order they were added.
    /// </summary>
    public class AutoFieldsContainer
    {
        public IValues values { get; set; }
        public List<ISchema> schema { get; set; }

        public void AddSchema(ISchema schema)
        {
            this.schema.Add(schema);
        }
    }
}
