/*
 * Round-trips one XML document through DataContractSerializer from the command line. The first
 * argument picks one of five contract types from a fixed table, and the second names the file to
 * read as that type. The same serializer then writes the object back to standard output as
 * indented XML. The exit code is 2 for bad arguments, 1 when the document does not deserialize,
 * and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Microsoft.MSEC.DataContract;

namespace Microsoft.MSEC.DataContract.Example
{
    /// <summary>
    /// Reads an XML document as one of the data contracts and writes it back to standard output.
    /// </summary>
    public static class Program
    {
        private static readonly Dictionary<string, Type> Contracts = new Dictionary<string, Type>
        {
            { "settings", typeof(BinScopeRunSettings) },
            { "surface", typeof(BinScopeAttackSurface) },
            { "check", typeof(BinScopeCheck) },
            { "obj", typeof(BinScopeObj) },
            { "lib", typeof(BinScopeLib) },
        };

        public static int Main(string[] args)
        {
            Type contract;
            // A wrong argument count and an unknown key both end at the usage text. The lookup is
            // case-sensitive, so "Settings" is refused.
            if (args.Length != 2 || !Contracts.TryGetValue(args[0], out contract))
            {
                Console.Error.WriteLine("usage: Microsoft.MSEC.DataContract.Example.exe <settings|surface|check|obj|lib> <file.xml>");
                return 2;
            }

            var serializer = new DataContractSerializer(contract);
            object value;
            try
            {
                using (var stream = File.OpenRead(args[1]))
                {
                    value = serializer.ReadObject(stream);
                }
            }
            catch (SerializationException e)
            {
                // Only deserialization failures are turned into exit code 1; an I/O error such as
                // a missing file propagates out of Main.
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            using (var writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true }))
            {
                serializer.WriteObject(writer, value);
            }

            // Ends the output with a line break after the writer has been disposed and flushed.
            Console.WriteLine();
            return 0;
        }
    }
}
