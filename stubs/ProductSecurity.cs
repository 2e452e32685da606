// Stand-in for the product's licence verification, which can't be had here: it refuses every key.
// Nothing in the project may pass it; tests begin behind the ProductKeyFilter instead.
using System;

namespace IBSS.Libraries.Models.Generic.ProductSecurity
{
    public enum SerialKeyType
    {
        Unknown = 0,
        Developer = 1,
        DeveloperTrial = 2,
        Trial = 3,
        LicenseTrial = 4,
        Rental = 5,
        LicenseRental = 6
    }

    public class SerialKey
    {
        public bool IsValid { get; set; }

        public DateTime ExpirationDate { get; set; }

        public SerialKeyType Type { get; set; }
    }
}

namespace IBSS.Libraries.Common.ProductSecurity
{
    using IBSS.Libraries.Models.Generic.ProductSecurity;

    public static class SerialKeyVerification
    {
        /// <summary>
        /// Always answers an invalid key of unknown type without an expiry date.
        /// </summary>
        public static SerialKey VerifyKey(int keyVersion, string customerName, string productKey)
        {
            return new SerialKey { IsValid = false, ExpirationDate = DateTime.MinValue, Type = SerialKeyType.Unknown };
        }
    }
}
