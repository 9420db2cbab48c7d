/*
 * A mutable generic key and value pair, set through the constructor or later through its two
 * properties.
 */
namespace System.Collections.Generic
{
    public class KeyValueObject<TKey, TValue>
    {
        public KeyValueObject()
        { }

        public KeyValueObject(TKey key, TValue value)
        {
            this.Key = key;
            this.Value = value;
        }

        public TKey Key
        { get; set; }

        public TValue Value
        { get; set; }
    }
}
