/*
 * Custom MongoDB BSON serializers that read a field into DateTime, decimal, long, int, their
 * nullable forms or string from whichever of several BSON types it was stored as. On write, each
 * type always uses one fixed BSON type. Each Deserialize peeks at the current BSON type, consumes
 * that one value with the matching reader call, then converts it. Unhandled types throw
 * NotSupportedException, except in the long serializer, which logs instead. Non-nullable readers
 * turn BSON null and failed parses into a default such as MinValue, 0 or an empty string, while
 * nullable readers turn them into null through a result flag. Decimals are stored as strings and
 * dates as UTC milliseconds that are read back as local time.
 */
using DotNet.Utilities;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using System;


//入库查询转换器
namespace MongoDB.Bson.Serialization.Serializers
{
    #region 序列化时间类型
    /// <summary>
    /// 序列化时间类型
    /// </summary>    
    public class ToDateTimeSerializer:SerializerBase<DateTime>
    {
        public override DateTime Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            // GetCurrentBsonType only peeks at the type, so every case below must consume the
            // value with exactly one Read call; otherwise the reader would fall out of step with
            // the next element.
            BsonType bsonType = context.Reader.GetCurrentBsonType();
            // This default is what BSON null and an unparsable string return, so callers get
            // DateTime.MinValue rather than an error.
            DateTime ret = DateTime.MinValue;
            switch (bsonType)
            {
                case BsonType.Int64:
                    // An Int64 is taken as DateTime ticks, not epoch milliseconds.
                    var l = context.Reader.ReadInt64();
                    try
                    {
                        ret = new DateTime(l);
                    }
                    catch (Exception el)
                    {
                        // A tick count outside DateTime's range makes the constructor throw, and
                        // that error is wrapped here with a message and rethrown.
                        throw new Exception("Int64转换为DateTime失败", el);
                    }
                    break;
                case BsonType.String:
                    // The parse uses the current culture, and its bool result is ignored because a
                    // failed TryParse already sets ret to MinValue.
                    DateTime.TryParse(context.Reader.ReadString(), out ret);
                    break;
                case BsonType.Null:
                    context.Reader.ReadNull();
                    break;
                case BsonType.DateTime:
                    // ReadDateTime yields UTC milliseconds since the Unix epoch, and BsonDateTime
                    // converts them to local time, so a value saved by Serialize comes back with
                    // Local kind.
                    ret = new BsonDateTime(context.Reader.ReadDateTime()).ToLocalTime();
                    break;
                case BsonType.Timestamp:
                    // A BSON timestamp holds epoch seconds in its upper 32 bits and an increment
                    // in the lower 32. For example, (86400 << 32) | 5 gives 1970-01-02. The result
                    // has Unspecified kind and gets no time-zone conversion.
                    ret = new DateTime(1970, 1, 1).AddSeconds(context.Reader.ReadTimestamp() >> 32);
                    break;
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为DateTime", bsonType));

            }
            return ret;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, DateTime value) {
            // The value is converted to UTC before it becomes whole milliseconds, so ticks finer
            // than one millisecond are lost on a round trip.
            long milliseconds=BsonUtils.ToMillisecondsSinceEpoch(BsonUtils.ToUniversalTime(value));
            context.Writer.WriteDateTime(milliseconds);
        }
    }
    #endregion

    #region 序列化Decimal类型
    /// <summary>
    /// 序列化Decimal类型
    /// </summary>    
    public class ToDecimalSerializer : SerializerBase<Decimal>
    {
        public override Decimal Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            BsonType bsonType = context.Reader.GetCurrentBsonType();
            // This zero is what BSON null and any value that fails to parse return.
            Decimal ret = new Decimal();
            switch (bsonType)
            {
                case BsonType.Int32:
                    // Numbers pass through text so that every case ends in one TryParse, and an
                    // Int32 or Int64 always fits in a decimal.
                    Decimal.TryParse(context.Reader.ReadInt32().ToString(), out ret);
                    break;
                case BsonType.Int64:
                    Decimal.TryParse(context.Reader.ReadInt64().ToString(), out ret);
                    break;
                case BsonType.Double:
                    // Double.ToString can produce exponent form, such as 1E-05 for 0.00001, which
                    // the default number style of Decimal.TryParse rejects, so the result is 0.
                    Decimal.TryParse(context.Reader.ReadDouble().ToString(), out ret);                    
                    break;
                case BsonType.String:
                    string v = context.Reader.ReadString();
                    Decimal.TryParse(v,out ret);
                    break;
                case BsonType.Null:
                    context.Reader.ReadNull();
                    break;
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为Decimal", bsonType));
            }
            return ret;
        }
       
        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, decimal value)
        {
            // The decimal is saved as current-culture text, and the String case above parses it
            // back, so a field first stored as a BSON number becomes a BSON string once rewritten.
            context.Writer.WriteString(value.ToString());
        }
    }
    #endregion

    #region 序列化long类型
    /// <summary>
    /// 序列化long类型
    /// </summary>    
    public class ToLongSerializer : SerializerBase<long>
    {
        /// <summary>
        /// Every failure, including unsupported types, is logged and swallowed, so this never
        /// throws and returns 0 or whatever was read before the error. An unsupported value is
        /// skipped first, so the reader stays in step with the next field.
        /// </summary>
        public override long Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            BsonType bsonType = context.Reader.GetCurrentBsonType();
            long ret = 0;
            try
            {
                switch (bsonType)
                {
                    case BsonType.Int32:
                        ret = context.Reader.ReadInt32();
                        break;
                    case BsonType.Int64:
                        ret = context.Reader.ReadInt64();
                        break;
                    case BsonType.Double:
                        // The cast truncates toward zero, so 3.9 becomes 3 and -3.9 becomes -3.
                        ret = (long)context.Reader.ReadDouble();
                        break;
                    case BsonType.String:
                        long.TryParse(context.Reader.ReadString(), out ret);
                        break;
                    case BsonType.Null:
                        context.Reader.ReadNull();
                        break;
                    default:
                        context.Reader.SkipValue();
                        throw new NotSupportedException(string.Format("未实现类型“{0}”转换为long", bsonType));
                }
            }
            catch (Exception ex)
            {
                // Execution continues after logging, so ret holds 0, or a value a TryParse had
                // already set.
                LogUtilities.WriteLine("转换为long类型异常，bsonType={0}, {1}", bsonType, ex);
            }
            return ret;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, long value)
        {
            // The value is always written as Int64, even when the field was read from an Int32, a
            // double or a string.
            context.Writer.WriteInt64(value);
        }
    }
    #endregion

    #region 序列化Int32类型
    /// <summary>
    /// 序列化Int32类型
    /// </summary>    
    public class ToInt32Serializer : SerializerBase<int>
    {
        public override int Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            BsonType bsonType = context.Reader.GetCurrentBsonType();
            // BSON null, unparsable text and numbers that do not fit in an int all give 0.
            int ret = 0;
            switch (bsonType)
            {
                case BsonType.Int32:
                    int.TryParse(context.Reader.ReadInt32().ToString(), out ret);
                    break;
                case BsonType.Int64:
                    // Values outside the int range fail to parse, so 3000000000 gives 0 instead of
                    // overflowing.
                    int.TryParse(context.Reader.ReadInt64().ToString(), out ret);
                    break;
                case BsonType.Double:
                    // Only whole doubles parse: 3.0 prints as "3" and gives 3, while 3.5 prints as
                    // "3.5" and gives 0.
                    int.TryParse(context.Reader.ReadDouble().ToString(), out ret);
                    break;
                case BsonType.String:
                    int.TryParse(context.Reader.ReadString(), out ret);
                    break;
                case BsonType.Null:
                    context.Reader.ReadNull();
                    break;
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为Int32", bsonType));
            }
            return ret;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, int value)
        {
            context.Writer.WriteInt32(value);
        }
    }
    #endregion

    #region 可空 序列化时间类型
    /// <summary>
    /// 可空 序列化时间类型
    /// </summary>
    public class ToNullableDateTimeSerializer : SerializerBase<DateTime?>
    {

        public override DateTime? Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {

            var bsonType = context.Reader.GetCurrentBsonType();
            // The flag stays false for BSON null and for a failed string parse, so those cases
            // return null instead of DateTime.MinValue.
            var result = false;
            var ret = DateTime.MinValue;
            switch (bsonType)
            {
                case BsonType.Int64:
                    var l = context.Reader.ReadInt64();
                    try
                    {
                        ret = new DateTime(l);
                        result = true;
                    }
                    catch (Exception el)
                    {
                        // An Int64 is read as ticks here as well, and an out-of-range count is
                        // wrapped and rethrown.
                        throw new Exception("Int64转换为DateTime失败", el);
                    }
                    break;
                case BsonType.String:
                    result = DateTime.TryParse(context.Reader.ReadString(), out ret);
                    break;
                case BsonType.Null:
                    context.Reader.ReadNull();
                    break;
                case BsonType.DateTime:
                    ret = new BsonDateTime(context.Reader.ReadDateTime()).ToLocalTime();
                    result = true;
                    break;
                // Unlike ToDateTimeSerializer, this serializer has no Timestamp case, so a BSON
                // timestamp lands here and throws.
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为DateTime?", bsonType));

            }
            if (result)
                return ret;
            else
                return null;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, DateTime? value)
        {
            // A value is saved as UTC milliseconds, the same as in ToDateTimeSerializer.
            if (value.HasValue)
            {
                long milliseconds = BsonUtils.ToMillisecondsSinceEpoch(BsonUtils.ToUniversalTime(value.Value));
                context.Writer.WriteDateTime(milliseconds);
            }
            else {
                // A missing value is written as BSON null, which Deserialize turns back into null.
                context.Writer.WriteNull();
            }
           
        }
    }
    #endregion

    #region 可空 序列化Decimal类型
    /// <summary>
    /// 可空 序列化Decimal类型
    /// </summary>    
    public class ToNullableDecimalSerializer : SerializerBase<Decimal?>
    {
        public override Decimal? Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            var bsonType = context.Reader.GetCurrentBsonType();
            // Only a successful parse sets result, so BSON null, unparsable text and exponent-form
            // doubles give null rather than 0.
            var result = false;
            Decimal ret = new Decimal();
            switch (bsonType)
            {
                case BsonType.Int32:
                    result=Decimal.TryParse(context.Reader.ReadInt32().ToString(), out ret);
                    break;
                case BsonType.Int64:
                    result = Decimal.TryParse(context.Reader.ReadInt64().ToString(), out ret);
                    break;
                case BsonType.Double:
                    result = Decimal.TryParse(context.Reader.ReadDouble().ToString(), out ret);
                    break;
                case BsonType.String:
                    string v = context.Reader.ReadString();
                    result = Decimal.TryParse(v, out ret);
                    break;
                case BsonType.Null:
                    context.Reader.ReadNull();
                    break;
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为Decimal?", bsonType));
            }
            if (result)
                return ret;
            else
                return null;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, decimal? value)
        {
            if (value == null)
            {
                context.Writer.WriteNull();
            }
            else {
                // The decimal is written as current-culture text, which the String case parses
                // back.
                context.Writer.WriteString(value.Value.ToString());
            }           
        }
    }
    #endregion

    #region 可空 序列化Int32类型
    /// <summary>
    /// 可空 序列化Int32类型
    /// </summary>    
    public class ToNullableInt32Serializer : SerializerBase<int?>
    {
        public override int? Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            BsonType bsonType = context.Reader.GetCurrentBsonType();
            // A failed parse gives null, which covers an Int64 outside the int range and a
            // fractional double such as 2.5.
            var result = false;
            int ret = 0;
            switch (bsonType)
            {
                case BsonType.Int32:
                    result=int.TryParse(context.Reader.ReadInt32().ToString(), out ret);
                    break;
                case BsonType.Int64:
                    result = int.TryParse(context.Reader.ReadInt64().ToString(), out ret);
                    break;
                case BsonType.Double:
                    result = int.TryParse(context.Reader.ReadDouble().ToString(), out ret);
                    break;
                case BsonType.String:
                    result = int.TryParse(context.Reader.ReadString(), out ret);
                    break;
                case BsonType.Null:
                    context.Reader.ReadNull();
                    break;
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为Int32?", bsonType));
            }
            if (result)
                return ret;
            else
                return null;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, int? value)
        {
            if (value == null)
            {
                context.Writer.WriteNull();
            }
            else
            {
                // A stored value is always written as Int32.
                context.Writer.WriteInt32(value.Value);
            }
        }
    }
    #endregion

    #region 序列化String类型
    /// <summary>
    /// 序列化String类型
    /// </summary>    
    public class ToStringSerializer : SerializerBase<String>
    {
        public override String Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        {
            BsonType bsonType = context.Reader.GetCurrentBsonType();
            // An empty string is the result for BSON null as well, so null is never returned.
            string ret = string.Empty;
            switch (bsonType)
            {
                case BsonType.Int32:
                    ret = context.Reader.ReadInt32().ToString();
                    break;
                case BsonType.Int64:
                    ret = context.Reader.ReadInt64().ToString();
                    break;
                case BsonType.Double:
                    ret = context.Reader.ReadDouble().ToString();
                    break;
                case BsonType.String:
                    ret = context.Reader.ReadString();
                    break;
                case BsonType.ObjectId:
                    // An ObjectId becomes its 24-digit hexadecimal text.
                    ret = context.Reader.ReadObjectId().ToString();
                    break;
                case BsonType.Timestamp:
                    // ReadTimestamp returns the packed 64-bit value, so the text is that number
                    // and not a date.
                    ret = context.Reader.ReadTimestamp().ToString();
                    break;
                case BsonType.DateTime:
                    // ReadDateTime returns epoch milliseconds, so the text is that number, for
                    // example "0" for 1970-01-01 UTC.
                    ret = context.Reader.ReadDateTime().ToString();
                    break;
                case BsonType.Null:
                    ret = "";//不用放入null
                    context.Reader.ReadNull();
                    break;
                default:
                    throw new NotSupportedException(string.Format("未实现类型“{0}”转换为String", bsonType));                    

            }
            return ret;
        }

        public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, String value)
        {
            // A null string is stored as an empty BSON string, so it reads back as "" and never as
            // null.
            if (value == null)
                value = string.Empty;
            context.Writer.WriteString(value);
        }
    }
    #endregion
}
