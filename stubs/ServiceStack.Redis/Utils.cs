// Stand-in for the ServiceStack.Redis driver: the URN keys of entities and the conversions the
// typed clients take from ServiceStack.Common.
using System;
using System.Collections.Generic;
using ServiceStack.Text;

namespace ServiceStack.Common.Utils
{
    public static class IdUtils
    {
        /// <summary>
        /// The value of an entity's Id property.
        /// </summary>
        public static object GetId(object entity)
        {
            var property = entity.GetType().GetProperty("Id");
            if (property == null)
                throw new NotSupportedException(string.Format("{0} has no Id property.", entity.GetType().Name));
            return property.GetValue(entity);
        }

        public static string CreateUrn(Type type, object id)
        {
            return "urn:" + type.Name.ToLowerInvariant() + ":" + id;
        }

        public static string CreateUrn<T>(object id)
        {
            return CreateUrn(typeof(T), id);
        }

        public static string CreateUrn<T>(T entity)
        {
            return CreateUrn(entity.GetType(), GetId(entity));
        }
    }
}

namespace ServiceStack.Common.Extensions
{
    public static class TypedExtensions
    {
        public static List<T> ConvertEachTo<T>(IEnumerable<string> items)
        {
            var results = new List<T>();
            foreach (var item in items)
            {
                results.Add(JsonSerializer.DeserializeFromString<T>(item));
            }
            return results;
        }
    }
}
