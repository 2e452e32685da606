using System;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// A Guid that sorts in the order it was made (the time sits in the bytes a database sorts first);
    /// it is used wherever a Guid is.
    /// </summary>
    public struct SequentialGuid
    {
        private readonly Guid _value;

        private SequentialGuid(Guid value)
        {
            _value = value;
        }

        public static SequentialGuid NewSequentialGuid()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            byte[] ticks = BitConverter.GetBytes(DateTime.UtcNow.Ticks);

            for (int i = 0; i < 6; i++)
                bytes[10 + i] = ticks[7 - i];

            return new SequentialGuid(new Guid(bytes));
        }

        public static implicit operator Guid(SequentialGuid sequentialGuid) => sequentialGuid._value;

        public override string ToString() => _value.ToString();
    }
}
