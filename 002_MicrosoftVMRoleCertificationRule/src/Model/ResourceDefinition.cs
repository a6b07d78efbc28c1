/*
 * Models a resource definition document as plain property bags: its identity, its declared
 * parameters, the intrinsic VM settings, and references to resource extensions together with the
 * values passed to their parameters. The loader fills these classes from JSON by property name, so
 * a key that is absent leaves its property null. In the test package the setting strings are
 * "[Param.Name]" references to declared parameters.
 */
namespace Microsoft.VMRoleCertificationModel.Models
{
    using System.Collections.Generic;

    public enum ParameterType
    {
        Undefined,
        String,
        Integer,
        Double,
        Boolean,
        DropDown
    }

    public class Parameter
    {
        public string Name { get; set; }

        /// <summary>
        /// This is a free string rather than ParameterType; the test package uses values such as
        /// "VMSize", "Network" and "Credential", which the enum does not have.
        /// </summary>
        public string Type { get; set; }
    }

    public class ResourceDefinition
    {
        public string Name { get; set; }

        public string Publisher { get; set; }

        public string Version { get; set; }

        public List<Parameter> ResourceParameters { get; set; }

        public IntrinsicSettings IntrinsicSettings { get; set; }

        /// <summary>
        /// May be null; the tests expect every extension parameter to be reported as unused when it
        /// is.
        /// </summary>
        public List<ResourceExtensionReference> ResourceExtensionReferences { get; set; }
    }

    public class IntrinsicSettings
    {
        public HardwareProfile HardwareProfile { get; set; }

        public StorageProfile StorageProfile { get; set; }

        public NetworkProfile NetworkProfile { get; set; }

        public OperatingSystemProfile OperatingSystemProfile { get; set; }
    }

    public class HardwareProfile
    {
        public string VMSize { get; set; }
    }

    public class StorageProfile
    {
        public string OSVirtualHardDiskImage { get; set; }
    }

    public class NetworkProfile
    {
        public List<NetworkAdapter> NetworkAdapters { get; set; }
    }

    public class NetworkAdapter
    {
        public string NetworkRef { get; set; }
    }

    public class OperatingSystemProfile
    {
        public string AdminCredential { get; set; }

        public string ComputerNamePattern { get; set; }

        public string TimeZone { get; set; }

        /// <summary>
        /// The tests set both this and the Windows profile and expect an OS profile error, so only
        /// one of the two is meant to be present.
        /// </summary>
        public LinuxOperatingSystemProfile LinuxOperatingSystemProfile { get; set; }

        public WindowsOperatingSystemProfile WindowsOperatingSystemProfile { get; set; }
    }

    public class LinuxOperatingSystemProfile
    {
    }

    public class WindowsOperatingSystemProfile
    {
    }

    public class ResourceExtensionReference
    {
        public string Name { get; set; }

        public string Publisher { get; set; }

        public string Version { get; set; }

        public string ReferenceName { get; set; }

        public List<ResourceExtensionParameterHolder> ResourceExtensionParameterHolders { get; set; }
    }

    public class ResourceExtensionParameterHolder
    {
        /// <summary>
        /// ParameterValue is what the definition passes to the extension parameter named here, and
        /// it may itself be a [Param.X] reference to a definition parameter.
        /// </summary>
        public string ParameterName { get; set; }

        public string ParameterValue { get; set; }
    }
}
