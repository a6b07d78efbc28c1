using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.MSEC.DataContract
{
    /// <summary>
    /// BinScopeRunSettings
    /// </summary>
    [DataContract(Name ="settings")]
    public class BinScopeRunSettings : RunSettings
    {
        /// <summary>
        /// ChecksRun is marked IsRequired, so deserialization fails when "checksExecuted" is
        /// absent. A present but empty list still passes.
        /// </summary>
        public BinScopeRunSettings()
        { }

        /// <summary>
        /// ChecksRun
        /// </summary>
        [DataMember(Name = "checksExecuted", IsRequired = true)]
        public List<string> ChecksRun { get; set; }
    }

    /// <summary>
    /// BinScopeAttackSurface
    /// </summary>
    [DataContract(Name = "item")]
    public class BinScopeAttackSurface : AttackSurface
    {
        /// <summary>
        /// Shares the contract name "item" with BinScopeCheck, so renaming either one changes how
        /// the serialized element is named.
        /// </summary>
        public BinScopeAttackSurface()
        { }

        /// <summary>
        /// Path
        /// </summary>
        [DataMember(Name = "path", IsRequired = true)]
        public string Path { get; set; }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(Name = "version", IsRequired = false)]
        public string Version { get; set; }

        /// <summary>
        /// VersionString
        /// </summary>
        [DataMember(Name = "versionString", IsRequired = false)]
        public string VersionString { get; set; }

        /// <summary>
        /// Length
        /// </summary>
        [DataMember(Name = "length", IsRequired = false)]
        public Int64 Length { get; set; }

        /// <summary>
        /// Objects
        /// </summary>
        [DataMember(Name = "objects", IsRequired = false)]
        public List<BinScopeObj> Objects { get; set; }
    }

    /// <summary>
    /// BinScopeObj
    /// </summary>
    [DataContract(Name="obj")]
    public class BinScopeObj : IExtensibleDataObject
    {
        /// <summary>
        /// Only "name" is required. The other string members can come back null when they are
        /// missing from the data.
        /// </summary>
        public BinScopeObj()
        { }

        /// <summary>
        /// Holds members found in incoming data that this contract does not declare, so that a read
        /// followed by a write keeps them instead of dropping them. The property carries no
        /// DataMember, so the serializer handles it through the IExtensibleDataObject contract.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [DataMember(Name = "name", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Lib
        /// </summary>
        [DataMember(Name = "lib", IsRequired = false)]
        public string Lib { get; set; }

        /// <summary>
        /// Hash
        /// </summary>
        [DataMember(Name = "hash", IsRequired = false)]
        public string Hash { get; set; }

        /// <summary>
        /// Language
        /// </summary>
        [DataMember(Name = "language", IsRequired = false)]
        public string Language { get; set; }

        /// <summary>
        /// Compiler
        /// </summary>
        [DataMember(Name = "compiler", IsRequired = false)]
        public string Compiler { get; set; }

        /// <summary>
        /// CompilerFEVersion
        /// </summary>
        [DataMember(Name = "compilerFEver", IsRequired = false)]
        public string CompilerFEVersion { get; set; }

        /// <summary>
        /// CompilerBEVersion
        /// </summary>
        [DataMember(Name = "compilerBEver", IsRequired = false)]
        public string CompilerBEVersion { get; set; }
    }

    /// <summary>
    /// BinScopeLib
    /// </summary>
    [DataContract(Name="lib")]
    public class BinScopeLib : IExtensibleDataObject
    {
        public BinScopeLib()
        { }

        /// <summary>
        /// Keeps unknown incoming members across a read and write, the same way as in BinScopeObj.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        [DataMember(Name = "name", IsRequired = true)]
        public string Name { get; set; }

        /// <summary>
        /// Hash
        /// </summary>

        [DataMember(Name = "hash", IsRequired = false)]
        public string Hash { get; set; }
    }

    /// <summary>
    /// BinScopeCheck, a subclass of data object Check that includes 
    /// extra information specific to the BinScope engine.
    /// </summary>
    [DataContract(Name="item")]
    public class BinScopeCheck : Check
    {
        /// <summary>
        /// Version and Path here are written as "targetVersion" and "targetPath". These names
        /// differ from the "version" and "path" used by BinScopeAttackSurface, so the C# names do
        /// not match the data names.
        /// </summary>
        public BinScopeCheck() { }

        /// <summary>
        /// Version
        /// </summary>
        [DataMember(Name = "targetVersion", IsRequired=false)]
        public string Version { get; set; }

        /// <summary>
        /// Path
        /// </summary>
        [DataMember(Name = "targetPath", IsRequired=false)]
        public string Path { get; set; }
    }
}
