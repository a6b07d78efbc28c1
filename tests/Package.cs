/*
 * Builds a complete, valid gallery package in memory and writes it under a fresh temporary folder.
 * The constructor fills the resource definition, the view definition and the resource extension so
 * that their parameters, payload IDs, identities and {{key}} texts agree with each other. It also
 * builds two locale tables, creates the payload folder and draws three square PNG icons. Tests
 * change the public objects or files, then Run writes the JSON documents and calls the same
 * LoadContext and RunRules that Main uses. Dispose removes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.VMRoleCertificationModel.Interfaces;
using Microsoft.VMRoleCertificationModel.Models;
using Microsoft.VMRoleCertificationRules;

namespace Tests
{
    /// <summary>
    /// A gallery package in a temporary folder: a resource definition folder with the view
    /// definition, icons and locale folders, and a resource extension folder. As built, nothing
    /// in it is wrong; a test changes what it needs before Run writes it out.
    /// </summary>
    internal sealed class Package : IDisposable
    {
        /// <summary>
        /// IDs of the two application payloads; tests use them to build the expected messages.
        /// </summary>
        public const string PayloadId = "6f1c1a52-3f0e-4c55-9a53-0f9b3b8c2a11";
        public const string ToolsId = "0d8e4f6b-7a2c-4b1e-8f3d-5c6a7b8c9d0e";

        /// <summary>
        /// A new GUID for each instance keeps packages apart, and every file of a package sits
        /// under this folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "vmrole-" + Guid.NewGuid().ToString("N"));
        public ResourceDefinition ResDef;
        public ViewDefinition ViewDef;
        public VMRoleResourceExtensionDefinition ResExt;
        /// <summary>
        /// Maps a locale name to its table of key and text; Write turns each entry into a locale
        /// folder holding one resources file.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Locales = new Dictionary<string, Dictionary<string, string>>();

        public Package()
        {
            // ResourceParameters and the single view category are both built from this one table,
            // so every resource parameter has a view parameter whose type matches it.
            var types = new Dictionary<string, string[]>
            {
                // resource definition parameter, its type, its view type
                { "VMRoleVMSize", new[] { "VMSize", "vmsize" } },
                { "VMRoleImage", new[] { "String", "Text" } },
                { "VMRoleNetwork", new[] { "Network", "network" } },
                { "VMRoleAdmin", new[] { "Credential", "Credential" } },
                { "VMRoleComputerName", new[] { "String", "Text" } },
                { "VMRoleTimeZone", new[] { "String", "Text" } },
                { "SiteName", new[] { "String", "Text" } },
            };
            // Each intrinsic setting is exactly one [Param.Name] reference to a VMRole-prefixed
            // parameter, which the resource parameter rule expects of key settings.
            ResDef = new ResourceDefinition
            {
                Name = "WebServer",
                Publisher = "Contoso",
                Version = "1.0.0.0",
                ResourceParameters = types.Select(t => new Parameter { Name = t.Key, Type = t.Value[0] }).ToList(),
                IntrinsicSettings = new IntrinsicSettings
                {
                    HardwareProfile = new HardwareProfile { VMSize = "[Param.VMRoleVMSize]" },
                    StorageProfile = new StorageProfile { OSVirtualHardDiskImage = "[Param.VMRoleImage]" },
                    NetworkProfile = new NetworkProfile { NetworkAdapters = new List<NetworkAdapter> { new NetworkAdapter { NetworkRef = "[Param.VMRoleNetwork]" } } },
                    OperatingSystemProfile = new OperatingSystemProfile
                    {
                        AdminCredential = "[Param.VMRoleAdmin]",
                        ComputerNamePattern = "[Param.VMRoleComputerName]",
                        TimeZone = "[Param.VMRoleTimeZone]",
                        WindowsOperatingSystemProfile = new WindowsOperatingSystemProfile(),
                    },
                },
                ResourceExtensionReferences = new List<ResourceExtensionReference>
                {
                    new ResourceExtensionReference
                    {
                        // The reference uses the same name, publisher and version as ResExt, and
                        // passes the definition's SiteName parameter into the extension's SiteName
                        // parameter.
                        Name = "WebSite", Publisher = "Contoso", Version = "1.0.0.0", ReferenceName = "WebSite",
                        ResourceExtensionParameterHolders = new List<ResourceExtensionParameterHolder> { new ResourceExtensionParameterHolder { ParameterName = "SiteName", ParameterValue = "[Param.SiteName]" } },
                    },
                },
            };
            ViewDef = new ViewDefinition
            {
                DefaultLanguageCode = "en-US",
                Label = "{{Label}}",
                Description = "{{Description}}",
                Sections = new List<ViewDefSection> { Section("{{Settings}}", types.Select(t => ViewParameter(t.Key, t.Value[1])).ToArray()) },
            };
            // SiteName, the extension's only parameter, is used in the external payload path. That
            // path also lies under tools, which covers the ToolsId payload even though no tools
            // folder is created.
            ResExt = new VMRoleResourceExtensionDefinition
            {
                Name = "WebSite",
                Publisher = "Contoso",
                Version = "1.0.0.0",
                ResourceExtensionParameters = new List<Parameter> { new Parameter { Name = "SiteName", Type = "String" } },
                DataPackage = new DataPackage { Location = "payload", ExternalPayload = new List<ExternalPayload> { new ExternalPayload { RelativePath = "tools/[Param.SiteName].zip" } } },
                ExtensionSettings = new ExtensionSettings
                {
                    ApplicationProfile = new ApplicationProfile
                    {
                        ApplicationPayload = new List<ApplicationPayload>
                        {
                            new ApplicationPayload { ID = PayloadId, RelativePath = "site" },
                            new ApplicationPayload { ID = ToolsId, RelativePath = "tools" },
                        },
                        WindowsApplicationProfile = new WindowsApplicationProfile
                        {
                            ProvisioningScripts = new List<ProvisioningScript> { new ProvisioningScript { ApplicationPayloadId = ToolsId } },
                            WebDeployApplications = new List<WebDeployApplication> { new WebDeployApplication { ApplicationPayloadId = PayloadId } },
                        },
                    },
                },
            };
            // Both locales start with the same complete set of texts; removing a key from one of
            // them produces a missing-key finding.
            Locales["en-US"] = Texts(ViewDef);
            Locales["de-DE"] = Texts(ViewDef);
            // Creating this folder also creates ResExtDir, which Write relies on when it saves the
            // .resext file.
            Directory.CreateDirectory(Path.Combine(ResExtDir, "payload", "site"));
            // The sizes 30, 60 and 120 are the ones the icon rule accepts for these names;
            // redrawing the large icon at 100 is reported as an error.
            Icon("SmallLogo.png", 30);
            Icon("MediumLogo.png", 60);
            Icon("LargeLogo.png", 120);
        }

        public string ResDefDir => Path.Combine(Root, "resdef");

        public string ResExtDir => Path.Combine(Root, "resext");

        /// <summary>
        /// Points at the category where the constructor put every view parameter; it throws if a
        /// test has emptied or nulled the sections.
        /// </summary>
        public ViewDefCategory Category => ViewDef.Sections[0].Categories[0];

        public static ViewDefSection Section(string title, params ViewDefParameter[] parameters)
        {
            // Every section gets one category named {{General}}, so each added section repeats
            // that key, and Texts removes the duplicates.
            return new ViewDefSection { Title = title, Categories = new List<ViewDefCategory> { new ViewDefCategory { CategoryName = "{{General}}", Parameters = parameters.ToList() } } };
        }

        public static ViewDefParameter ViewParameter(string name, string type)
        {
            // The label and description become the keys {{Name}} and {{NameHelp}}, which Texts
            // collects into the locale tables.
            return new ViewDefParameter { Name = name, Type = type, Label = "{{" + name + "}}", Description = "{{" + name + "Help}}" };
        }

        /// <summary>
        /// A text for every {{key}} of the view definition.
        /// </summary>
        public static Dictionary<string, string> Texts(ViewDefinition view)
        {
            // Gathers the view's label and description, each section title, each category name,
            // and each parameter's label and description.
            var values = new[] { view.Label, view.Description }
                .Concat(view.Sections.Select(s => s.Title))
                .Concat(view.Sections.SelectMany(s => s.Categories).Select(c => c.CategoryName))
                .Concat(view.Sections.SelectMany(s => s.Categories).SelectMany(c => c.Parameters).SelectMany(p => new[] { p.Label, p.Description }));
            // Only values beginning with {{ become keys, with the braces trimmed, so {{Label}}
            // maps Label to "Text of {{Label}}". Distinct stops ToDictionary from throwing on
            // repeated keys such as {{General}}, and a null value would throw at StartsWith.
            return values.Where(v => v.StartsWith("{{")).Distinct().ToDictionary(v => v.Trim('{', '}'), v => "Text of " + v);
        }

        public void Icon(string name, int size)
        {
            // The constructor draws icons before anything else exists in this folder, so it is
            // created here.
            Directory.CreateDirectory(ResDefDir);
            using (var bitmap = new Bitmap(size, size))
            {
                // Saving under an existing name replaces that file, which is how tests swap in an
                // icon of the wrong size.
                bitmap.Save(Path.Combine(ResDefDir, name), ImageFormat.Png);
            }
        }

        /// <summary>
        /// Writes the documents, then loads and runs the package as the start does.
        /// </summary>
        public List<IErrorInfo> Run(out ValidationContext context)
        {
            Write();
            // The extension folder is passed only while ResExt is set, matching what Write leaves
            // on disk.
            context = Program.LoadContext(ResDefDir, ResExt == null ? null : ResExtDir);
            return Program.RunRules(context);
        }

        public List<IErrorInfo> Run()
        {
            // Drops the context for tests that look only at the findings.
            return Run(out ValidationContext context);
        }

        public void Write()
        {
            var json = new JavaScriptSerializer();
            // The file names are fixed, so rule messages quote WebServer.resdef and
            // WebSite.resext.
            File.WriteAllText(Path.Combine(ResDefDir, "WebServer.resdef"), json.Serialize(ResDef));
            // Setting ViewDef to null leaves out the .viewdef file, so LoadContext leaves
            // ViewDefinition null.
            if (ViewDef != null)
            {
                File.WriteAllText(Path.Combine(ResDefDir, "WebServer.viewdef"), json.Serialize(ViewDef));
            }

            if (ResExt != null)
            {
                File.WriteAllText(Path.Combine(ResExtDir, "WebSite.resext"), json.Serialize(ResExt));
            }

            // Only locales listed here get a folder and a resources file; folders a test made
            // without an entry are left as they are.
            foreach (var locale in Locales)
            {
                Directory.CreateDirectory(Path.Combine(ResDefDir, locale.Key));
                File.WriteAllText(Path.Combine(ResDefDir, locale.Key, "WebServer.resources"), json.Serialize(locale.Value));
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes any files a test added.
            Directory.Delete(Root, true);
        }
    }
}
