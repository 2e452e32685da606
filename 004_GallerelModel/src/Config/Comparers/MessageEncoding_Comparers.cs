using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two MessageEncoding class objects for equal/not equal
    /// </summary>
    public class MessageEncoding_Comparers
    {
        #region Nested type: MessageEncoding_Id_Comparer

        /// <summary>
        /// Compare two MessageEncoding class objects for equal/not equal
        /// </summary>
        public class MessageEncoding_Id_Comparer : Standard_Id_Comparer
        {
        }

        #endregion

        #region Nested type: MessageEncoding_PluginGUID_Comparer

        /// <summary>
        /// Compare two MessageEncoding class objects for equal/not equal
        /// </summary>
        public class MessageEncoding_PluginGUID_Comparer : IEqualityComparer<MessageEncoding>
        {
            /// <summary>
            /// Two encodings match on PluginGUID. Two encodings without a GUID are treated as equal
            /// to each other.
            /// </summary>
            public bool Equals(MessageEncoding x, MessageEncoding y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                if (x == null || y == null)
                {
                    return false;
                }

                // If only one side has a GUID, the encodings differ. This is settled before the
                // value comparison.
                if (x.PluginGUID.HasValue != y.PluginGUID.HasValue)
                {
                    return false;
                }

                if (x.PluginGUID.HasValue == false && y.PluginGUID.HasValue == false)
                {
                    return true;
                }

                return (x.PluginGUID == y.PluginGUID);
            }

            /// <summary>
            /// Create unique hashcode based on PluginGUID
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public int GetHashCode(MessageEncoding obj)
            {
                // A Nullable hash is 0 when there is no value, so every encoding without a GUID
                // lands in the same bucket, which agrees with Equals.
                return obj.PluginGUID.GetHashCode();
            }
        }

        #endregion
    }
}
