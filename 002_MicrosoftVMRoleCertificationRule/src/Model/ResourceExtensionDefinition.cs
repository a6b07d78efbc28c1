/*
 * Models a resource extension document: its identity, its declared parameters, a data package of
 * external payloads, and an application profile. Payload IDs tie the lists together.
 * ApplicationPayload entries declare IDs and relative folders, and the scripts, script
 * applications, SQL DAC and web deploy applications, SQL script commands and SQL deployments refer
 * to those IDs. The tests expect each referenced ID to be declared, each declared ID to be
 * referenced, and each declared folder to exist.
 */
namespace Microsoft.VMRoleCertificationModel.Models
{
    using System.Collections.Generic;

    public class VMRoleResourceExtensionDefinition
    {
        public string Name { get; set; }

        public string Publisher { get; set; }

        public string Version { get; set; }

        public List<Parameter> ResourceExtensionParameters { get; set; }

        public DataPackage DataPackage { get; set; }

        public ExtensionSettings ExtensionSettings { get; set; }
    }

    public class DataPackage
    {
        /// <summary>
        /// Per the tests, an application payload folder counts as present if it exists under this
        /// location, or if an external payload path starts inside it.
        /// </summary>
        public string Location { get; set; }

        public List<ExternalPayload> ExternalPayload { get; set; }
    }

    public class ExternalPayload
    {
        /// <summary>
        /// Can contain [Param.X] references, which the extension parameter rule counts as uses of
        /// declared parameters.
        /// </summary>
        public string RelativePath { get; set; }
    }

    public class ExtensionSettings
    {
        public ApplicationProfile ApplicationProfile { get; set; }
    }

    public class ApplicationProfile
    {
        /// <summary>
        /// An entry whose ID nothing refers to is reported as extraneous, and an ID referred to
        /// without an entry here is reported as missing.
        /// </summary>
        public List<ApplicationPayload> ApplicationPayload { get; set; }

        /// <summary>
        /// The tests expect exactly one of the Windows and Linux profiles, and its kind must match
        /// the OS profile of the resource definition.
        /// </summary>
        public WindowsApplicationProfile WindowsApplicationProfile { get; set; }

        public LinuxApplicationProfile LinuxApplicationProfile { get; set; }
    }

    public class ApplicationPayload
    {
        public string ID { get; set; }

        public string RelativePath { get; set; }
    }

    public class LinuxApplicationProfile
    {
    }

    public class WindowsApplicationProfile
    {
        public List<ProvisioningScript> ProvisioningScripts { get; set; }

        public List<ScriptApplication> ScriptApplications { get; set; }

        public List<SQLDacApplication> SQLDacApplications { get; set; }

        public SQLProfile SQLProfile { get; set; }

        public List<WebDeployApplication> WebDeployApplications { get; set; }
    }

    public class ProvisioningScript
    {
        public string ApplicationPayloadId { get; set; }
    }

    public class ScriptApplication
    {
        public string ApplicationPayloadId { get; set; }

        public List<ProvisioningScript> ScriptCommands { get; set; }
    }

    public class SQLDacApplication
    {
        public string ApplicationPayloadId { get; set; }

        public List<ProvisioningScript> ScriptCommands { get; set; }

        public List<SQLScriptCommand> SQLScriptCommands { get; set; }
    }

    public class SQLScriptCommand
    {
        public string SQLScriptApplicationPayloadId { get; set; }
    }

    public class SQLProfile
    {
        public List<SQLDeployment> SQLDeployments { get; set; }
    }

    public class SQLDeployment
    {
        public string SQLConfigurationFilePayloadId { get; set; }
    }

    public class WebDeployApplication
    {
        public string ApplicationPayloadId { get; set; }

        public List<ProvisioningScript> ScriptCommands { get; set; }
    }
}
