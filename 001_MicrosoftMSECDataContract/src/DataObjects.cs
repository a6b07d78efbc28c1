using System.Runtime.Serialization;

namespace Microsoft.MSEC.DataContract
{
    /// <summary>
    /// Base of the run settings that an engine writes.
    /// </summary>
    [DataContract]
    public class RunSettings
    {
    }

    /// <summary>
    /// Base of one item of the attack surface that an engine reports.
    /// </summary>
    [DataContract]
    public class AttackSurface
    {
    }

    /// <summary>
    /// Base of one check that an engine ran.
    /// </summary>
    [DataContract]
    public class Check
    {
    }
}
