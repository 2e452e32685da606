using System;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// Guids that sort in the order they were made (the time sits in the bytes a database sorts first).
    /// </summary>
    public static class SequentialGuid
    {
        public static Guid NewSequentialGuid()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            byte[] ticks = BitConverter.GetBytes(DateTime.UtcNow.Ticks);

            for (int i = 0; i < 6; i++)
                bytes[10 + i] = ticks[7 - i];

            return new Guid(bytes);
        }
    }
}
