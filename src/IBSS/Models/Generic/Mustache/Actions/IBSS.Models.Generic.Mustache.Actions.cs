using IBSS.Models.Generic.Mustache.Fields;
using System;
using System.Collections.Generic;

namespace IBSS.Models.Generic.Mustache.Actions
{
    /// <summary>
    /// An action offered for a category: the route it calls, its HTTP method and the fields sent
    /// with it.
    /// </summary>
    public class Action
    {
        public Guid ActionId { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Method { get; set; }
        public List<Field> Fields { get; set; }
    }
}
