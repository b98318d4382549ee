/*
 * Describes one two-column form row. Each column has an id, label, value, description, icon class
 * and numeric input bounds, plus disabled, input type and required flags held as strings.
 */
namespace MonitoringAgent.JMX.App.Models.SharedModel
{
    public class CardRowDetailsView
    {
        public string FirstColAttrId { get; set; }
        public string FirstColAttrLabel { get; set; }
        public string FirstColAttrValue { get; set; }
        public string FirstColAttrDescriprion { get; set; }
        public string FirstColIconClass { get; set; }
        public int FirstColInputMinValue { get; set; }
        public int FirstColInputMaxValue { get; set; }
        /// <summary>
        /// Columns start out disabled as text inputs with an empty required flag, and the min and
        /// max bounds default to 0.
        /// </summary>
        public string FirstColDisabled { get; set; } = "Disabled";
        public string FirstColInputType { get; set; } = "text";
        public string FirstColRequired { get; set; } = "";

        public string SecondColAttrId { get; set; }
        public string SecondColAttrLabel { get; set; }
        public string SecondColAttrValue { get; set; }
        public string SecondColAttrDescriprion { get; set; }
        public string SecondColIconClass { get; set; }
        public int SecondColInputMinValue { get; set; }
        public int SecondColInputMaxValue { get; set; }
        /// <summary>
        /// Same defaults as the first column.
        /// </summary>
        public string SecondColDisabled { get; set; } = "Disabled";
        public string SecondColInputType { get; set; } = "text";
        public string SecondColRequired { get; set; } = "";
    }
}
