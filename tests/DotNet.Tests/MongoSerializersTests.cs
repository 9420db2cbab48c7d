/*
 * Checks the custom BSON serializers by attaching one to each Row property through BsonSerializer
 * attributes and deserializing hand-built documents. The first test gives each property a BSON
 * type other than its own to show the conversion, then writes the row back to see each
 * serializer's output form. The second covers nulls, unparseable strings and out-of-range numbers.
 * The third feeds single serializers through ReadValue to show which BSON types throw.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using Xunit;

namespace DotNet.Tests
{
    public class MongoSerializersTests
    {
        public class Row
        {
            [BsonSerializer(typeof(ToDateTimeSerializer))] public DateTime Date { get; set; }
            [BsonSerializer(typeof(ToDecimalSerializer))] public decimal Money { get; set; }
            [BsonSerializer(typeof(ToLongSerializer))] public long Count { get; set; }
            [BsonSerializer(typeof(ToInt32Serializer))] public int Age { get; set; }
            [BsonSerializer(typeof(ToNullableDateTimeSerializer))] public DateTime? When { get; set; }
            [BsonSerializer(typeof(ToNullableDecimalSerializer))] public decimal? Price { get; set; }
            [BsonSerializer(typeof(ToNullableInt32Serializer))] public int? Level { get; set; }
            [BsonSerializer(typeof(ToStringSerializer))] public string Name { get; set; }
        }

        private static Row Read(BsonDocument document)
        {
            // Goes through the class map, so the attributes on Row pick the serializer for each
            // field.
            return BsonSerializer.Deserialize<Row>(document);
        }

        [Fact]
        public void EachSerializerReadsTheTypesItListsAndWritesItsOwnForm()
        {
            // Local kind lets the final round trip show that Date comes back as the same local
            // time, not shifted.
            var local = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
            // Every value arrives as a foreign type: int to decimal, double to long, string to int
            // and to nullable date, double to nullable decimal, Int64 to nullable int, and
            // ObjectId to string.
            var row = Read(new BsonDocument
            {
                { "Date", new BsonDateTime(local) }, { "Money", 12 }, { "Count", 2.9 }, { "Age", "41" },
                { "When", "2024-01-02" }, { "Price", 3.5 }, { "Level", 7L }, { "Name", ObjectId.Parse("5f1d7f2e9c1b2a3d4e5f6a7b") }
            });
            Assert.Equal(local, row.Date);
            Assert.Equal(12m, row.Money);
            // The double 2.9 becomes 2, truncated rather than rounded.
            Assert.Equal(2L, row.Count);
            Assert.Equal(41, row.Age);
            Assert.Equal(new DateTime(2024, 1, 2), row.When);
            Assert.Equal(3.5m, row.Price);
            Assert.Equal(7, row.Level);
            // An ObjectId turns into its hex string form.
            Assert.Equal("5f1d7f2e9c1b2a3d4e5f6a7b", row.Name);

            // On write, Money and Price become strings such as "12" and "3.5", Date a BSON date,
            // and Count an Int64.
            var written = row.ToBsonDocument();
            Assert.Equal(BsonType.DateTime, written["Date"].BsonType);
            Assert.Equal("12", written["Money"].AsString);
            Assert.Equal(BsonType.Int64, written["Count"].BsonType);
            Assert.Equal("3.5", written["Price"].AsString);
            Assert.Equal(local, Read(written).Date);
        }

        [Fact]
        public void NullsAndOtherFormsGiveTheDefaultsTheSerializersChoose()
        {
            var row = Read(new BsonDocument
            {
                { "Date", new BsonTimestamp(86400, 5) }, { "Money", "bad" }, { "Count", "15" }, { "Age", 2.5 },
                { "When", BsonNull.Value }, { "Price", "x" }, { "Level", (long)int.MaxValue + 1 }, { "Name", BsonNull.Value }
            });
            // A timestamp of 86400 seconds reads as one day past the Unix epoch; the increment 5
            // is ignored.
            Assert.Equal(new DateTime(1970, 1, 2), row.Date);
            // Unparseable strings give 0 for the decimal but null for the nullable decimal. A
            // double 2.5 for Age gives 0, and a long one past int.MaxValue gives null for Level
            // instead of overflowing.
            Assert.Equal(0m, row.Money);
            Assert.Equal(15L, row.Count);
            Assert.Equal(0, row.Age);
            Assert.Null(row.When);
            Assert.Null(row.Price);
            Assert.Null(row.Level);
            Assert.Equal("", row.Name);

            // A null Name is written as an empty string, while the unset nullable When is written
            // as BSON null.
            var written = new Row { Name = null }.ToBsonDocument();
            Assert.Equal(BsonNull.Value, written["When"]);
            Assert.Equal("", written["Name"].AsString);
            // A bare Int64 is read as DateTime ticks, so 1000 gives new DateTime(1000).
            Assert.Equal(new DateTime(1000), Read(new BsonDocument { { "Date", 1000L } }).Date);
        }

        /// <summary>
        /// Positions a reader on the value of field "v", as when a serializer reads a member, so
        /// any BsonValue can be fed to one serializer directly.
        /// </summary>
        private static T ReadValue<T>(SerializerBase<T> serializer, BsonValue value)
        {
            using (var reader = new BsonDocumentReader(new BsonDocument("v", value)))
            {
                reader.ReadStartDocument();
                reader.ReadBsonType();
                reader.ReadName();
                return serializer.Deserialize(BsonDeserializationContext.CreateRoot(reader), new BsonDeserializationArgs());
            }
        }

        [Fact]
        public void AnUnsupportedBsonTypeThrowsExceptForLongWhichLogsAndGivesZero()
        {
            // Booleans, and a timestamp for the nullable date, are refused with
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToDateTimeSerializer(), true));
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToDecimalSerializer(), true));
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToInt32Serializer(), true));
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToNullableDateTimeSerializer(), new BsonTimestamp(1)));
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToNullableDecimalSerializer(), true));
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToNullableInt32Serializer(), true));
            Assert.Throws<NotSupportedException>(() => ReadValue(new ToStringSerializer(), true));
            // Ticks of -1 are out of DateTime's range and surface as a plain Exception.
            Assert.Throws<Exception>(() => ReadValue(new ToDateTimeSerializer(), -1L));
            // ToLongSerializer instead yields 0 for an unsupported type; the embedded document
            // case shows the rest of the row still reads.
            Assert.Equal(0L, ReadValue(new ToLongSerializer(), true));
            var row = Read(new BsonDocument { { "Count", new BsonDocument("n", 1) }, { "Age", 41 } });
            Assert.Equal(0L, row.Count);
            Assert.Equal(41, row.Age);
        }
    }
}
