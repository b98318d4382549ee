namespace IBSS.Models.Generic.AutoFields.Attributes
{
    public class AttributeRequired
    {
        public bool Required { get; set; }
    }

    /// <summary>
    /// The input is shown, required and held between min and max only while the checkbox at the
    /// given model is checked.
    /// </summary>
    public class AttrShowRequiredMaxMinOnCheckbox
    {
        public AttrShowRequiredMaxMinOnCheckbox(string checkbox, int max, int min)
        {
            this.checkbox = checkbox;
            this.max = max;
            this.min = min;
        }

        public string checkbox { get; set; }
        public int max { get; set; }
        public int min { get; set; }
    }
}
