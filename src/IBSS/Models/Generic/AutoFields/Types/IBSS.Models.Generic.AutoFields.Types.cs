namespace IBSS.Models.Generic.AutoFields.Types
{
    public enum FieldType
    {
        Checkbox,
        Text,
        Number
    }

    /// <summary>
    /// Tabs show one container part at a time; accordion parts fold open one below the other.
    /// </summary>
    public enum ContainerType
    {
        Tab,
        Accordion
    }
}
