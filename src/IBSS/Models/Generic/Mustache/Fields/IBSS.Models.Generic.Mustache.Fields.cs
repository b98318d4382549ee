namespace IBSS.Models.Generic.Mustache.Fields
{
    public class Field
    {
        public string Name { get; set; }
        public FieldType FieldType { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A secret field is filled in by the caller and not shown; a query field is asked for.
    /// </summary>
    public enum FieldType
    {
        secret,
        query
    }
}
