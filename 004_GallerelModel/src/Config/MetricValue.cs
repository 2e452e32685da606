/*
 * Holds one stored metric value as raw bytes and converts it to and from decimal, long, int,
 * double and UTF-8 string. Each getter and setter first checks the metric's declared
 * MetricDataType against the requested type through ThrowExceptionOnInvalidConversion, then
 * encodes or decodes Value; a metric of Undefined type accepts any conversion. The Add methods
 * read the current bytes, add and write back, so Value must already hold a value of the right
 * size.
 */
using System;
using System.IO;
using System.Text;

namespace Gallerel.Model.Config
{
    [global::System.Serializable()]
    public class MetricValue
    {
        public MetricValue()
        {
        }

        public Guid? MetricValueId { get; set; }
        public Metric Metric { get; set; }

        public MetricIntervalTypes MetricIntervalType { get; set; }
        public DateTime DateTime { get; set; }

        public byte[] Value { get; set; }
        public byte[] Timestamp { get; set; }

        #region OldGetSet
#pragma warning disable CA1062 // Validate arguments of public methods
        /// <summary>
        /// Decodes the 16-byte form that BinaryWriter writes for a decimal. metric and Value must
        /// not be null, and Value must hold at least 16 bytes or the reader throws.
        /// </summary>
        public decimal GetDecimalValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            using (MemoryStream memoryStream = new MemoryStream(this.Value))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    return reader.ReadDecimal();
                }
            }
        }

        public void SetDecimalValue(Metric metric, decimal value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(value);
                    // This is read while the writer is still open: BinaryWriter writes the decimal
                    // straight into the stream, so the array already holds all 16 bytes.
                    this.Value = memoryStream.ToArray();
                }
            }
        }

        public long GetLongValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            // Reads the first 8 bytes in machine byte order; a null or shorter Value throws.
            return BitConverter.ToInt64(this.Value, 0);
        }

        public void SetLongValue(Metric metric, long value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            this.Value = BitConverter.GetBytes(value);
        }

        public void AddLongValue(Metric metric, long addValue)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            // This is a read-modify-write: with 5 stored and addValue 3, the value 8 is written
            // back as 8 bytes.
            long value = BitConverter.ToInt64(this.Value, 0) + addValue;
            this.Value = BitConverter.GetBytes(value);
        }
#pragma warning restore CA1062 // Validate arguments of public methods

        public int GetIntValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            // Reads only the first 4 bytes. On a metric of Undefined type, an 8-byte long from
            // SetLongValue therefore reads back as its low-order half on little-endian machines,
            // so 5L reads as 5.
            return BitConverter.ToInt32(this.Value, 0);
        }

        public void SetIntValue(Metric metric, int value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            this.Value = BitConverter.GetBytes(value);
        }

        public void AddIntValue(Metric metric, int addValue)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            int value = BitConverter.ToInt32(this.Value, 0) + addValue;
            this.Value = BitConverter.GetBytes(value);
        }

        public double GetDoubleValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);
            return BitConverter.ToDouble(this.Value, 0);
        }

        public void SetDoubleValue(Metric metric, double value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);
            this.Value = BitConverter.GetBytes(value);
        }

        public string GetStringValue(Metric metric)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);
            // An empty Value gives an empty string, and a null Value throws.
            return Encoding.UTF8.GetString(this.Value);
        }

        public void SetStringValue(Metric metric, string value)
        {
            this.ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);
            // A null value throws from GetBytes before Value is changed.
            this.Value = Encoding.UTF8.GetBytes(value);
        }
        #endregion

        /// <summary>
        /// from is the metric's declared type and to is the type the caller asks for. Undefined
        /// matches anything, so a Decimal metric read as Long throws NotSupportedException, while
        /// an Undefined metric read as Long passes.
        /// </summary>
        private void ThrowExceptionOnInvalidConversion(MetricDataTypes from, MetricDataTypes to)
        {
#pragma warning disable CA1062 // Validate arguments of public methods
            if (from != MetricDataTypes.Undefined && from != to)
            {
                throw new NotSupportedException(string.Format("Metric Data Type are note equal {0} <> {1}", from, to));
            }
#pragma warning restore CA1062 // Validate arguments of public methods
        }
    }
}
