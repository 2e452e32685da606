/*
 * Adds extension methods that encrypt or decrypt the connectionStrings section of a loaded
 * Configuration and save the file. Each call reports its outcome on the console. When the section
 * is missing, or is already in the requested state, a call only prints a message.
 */
using System;
using System.Configuration;

namespace Gallerel.ProtectionService
{
    public static class DataProtectionExtensions
    {
        public static void EncryptConnectionString(this Configuration config)
        {
            var section = config.GetSection("connectionStrings") as ConnectionStringsSection;

            // The as cast yields null when the section is absent or of another type, and that case
            // falls through to the else message.
            if (section != null && !section.SectionInformation.IsProtected)
            {
                // The section is protected with the provider registered under this name in the
                // configuration.
                section.SectionInformation.ProtectSection("CustomProtectionProvider");
                // Without Save, the change stays in the in-memory configuration and the file on
                // disk is left as it was.
                config.Save();
                Console.WriteLine("Connection string section was encrypted.");
            }
            else
            {
                Console.WriteLine("Connection string section is already encrypted or missing.");
            }
        }

        public static void DecryptConnectionString(this Configuration config)
        {
            var section = config.GetSection("connectionStrings") as ConnectionStringsSection;

            if (section != null && section.SectionInformation.IsProtected)
            {
                section.SectionInformation.UnprotectSection();
                // Saving writes the section back to the file in plain text.
                config.Save();
                Console.WriteLine("Connection string section was decrypted.");
            }
            else
            {
                Console.WriteLine("Connection string section is already decrypted or missing.");
            }
        }
    }
}
