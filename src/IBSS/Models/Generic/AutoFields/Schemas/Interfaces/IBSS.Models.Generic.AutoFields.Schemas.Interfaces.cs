namespace IBSS.Models.Generic.AutoFields.Schemas.Interfaces
{
    /// <summary>
    /// One part of the form; type tells the form how to draw it.
    /// </summary>
    public interface ISchema
    {
        string type { get; }
    }

    /// <summary>
    /// The values that the form's select lists read from $AutoField.values.
    /// </summary>
    public interface IValues
    {
    }
}
