using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace IBSS.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// The Collection+JSON envelope of every answer.
    /// </summary>
    public class ApiCollection
    {
        public Collection Collection { get; set; }

        /// <summary>
        /// Returns the first item's data as T, or the default of T when there is no item, as in an
        /// answer that carries only an error.
        /// </summary>
        public T ToObject<T>()
        {
            if (Collection?.Items == null || Collection.Items.Count == 0 || Collection.Items[0].Data == null)
            {
                return default;
            }

            return JToken.FromObject(Collection.Items[0].Data).ToObject<T>();
        }
    }

    public class Collection
    {
        public string Version { get; set; }
        public List<Item> Items { get; set; }
        public Template Template { get; set; }
        public Error Error { get; set; }
    }

    public class Item
    {
        public object Data { get; set; }
    }

    /// <summary>
    /// The rendered templates of an answer.
    /// </summary>
    public class Template
    {
        public List<object> data { get; set; }
    }

    public class Error
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
