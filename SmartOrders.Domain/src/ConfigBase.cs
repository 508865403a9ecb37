using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Linq;
using NLog;

namespace SmartOrders.Domain
{
    /// <summary>
    /// Provides base functionality for handling configuration files,
    /// including writing XML documents to file and ensuring proper directory existence.
    /// </summary>
    public class ConfigBase
    {
        // Logger instance for logging debug/error messages
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        // The URI of the configuration file, to be set by subclasses.
        protected string configFileUri;

        /// <summary>
        /// Saves the given XML document to the configuration file using a stream writer.
        /// </summary>
        /// <param name="xml">The <see cref="XDocument"/> to save.</param>
        /// <param name="configFileUriParam">Optional alternate file path to save to.</param>
        protected void SaveXmlUsingWriter(XDocument xml, string configFileUriParam = null)
        {
            // Ensure the directory for the configuration file exists.
            EnsureDirectory();
            StreamWriter textWriter = null;
            try
            {
                // Open a text writer for the configuration file.
                if (configFileUriParam == null)
                {
                    textWriter = new StreamWriter(configFileUri);
                }
                else
                {
                    textWriter = new StreamWriter(configFileUriParam);
                }
                // Save the XML document to the file.
                xml.Save(textWriter);
            }
            catch (Exception ex)
            {
                // Log any exception that occurs while saving.
                log.Error(ex, "Error while saving configuration file");
            }
            finally
            {
                // Ensure the text writer is closed.
                if (textWriter != null)
                {
                    textWriter.Dispose();
                }
            }
        }
        /// <summary>
        /// Ensures that the directory for the configuration file exists.
        /// If it does not exist, it creates it with full control for the current user.
        /// </summary>
        private void EnsureDirectory()
        {
            try
            {
                // Get the directory name from the configuration file URI.
                string directory = (new FileInfo(configFileUri)).DirectoryName;
                if (!Directory.Exists(directory))
                {
                    log.Debug("Creating directory " + directory);
                    // Create the directory, then give it the specified security.
                    DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                    directoryInfo.Create();
                    // The SecurityIdentifier of the current user.
                    SecurityIdentifier identifier = WindowsIdentity.GetCurrent().User;
                    // Create a DirectorySecurity object to set access rules.
                    DirectorySecurity directorySecurity = new DirectorySecurity();
                    // Add an access rule granting full control to the current user.
                    directorySecurity.AddAccessRule(new FileSystemAccessRule(identifier,
                        FileSystemRights.FullControl, AccessControlType.Allow));
                    directoryInfo.SetAccessControl(directorySecurity);
                }
            }
            catch (Exception ex)
            {
                // Log any exception during directory creation.
                log.Debug("Error while creating directory: " + ex);
            }
        }
    }
}
