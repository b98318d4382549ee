/*
 * Defines the four fixed categories, numbered 1 to 4, and a Category subclass whose constructor
 * fills id, name and description. GetCategories returns them in a new list on each call.
 */
using Nodinite.Libraries.Contracts.MonitoringAgent.Pull;
using System.Collections.Generic;
using System;

namespace MonitoringAgent.JMX.App.Helpers
{
	public static class CategoryTypes
    {
        public static List<Category> GetCategories()
        {
            List<Category> categories = new List<Category>();

            categories.Add(AGENT);
            categories.Add(JMXHEAPSIZE);
            categories.Add(JMXCPUUSAGE);
            categories.Add(Host);

            return categories;
        }


        /// <summary>
        /// ActionsHelper matches filters against these Name values, so renaming a category changes
        /// which actions it gets.
        /// </summary>
        public static Category AGENT = new CategoryType(1, "Nodinite Agent", "");
        public static Category JMXHEAPSIZE = new CategoryType(2, "Memory", "");
        public static Category JMXCPUUSAGE = new CategoryType(3, "CPU", "");
        public static Category Host = new CategoryType(4, "Host", "");
    }

    public class CategoryType : Category
    {
        public CategoryType() { }
        public CategoryType(int categoryId, string name, string description)
        {
            CategoryId = categoryId;
            Name = name;
            Description = description;
        }
    }
}
