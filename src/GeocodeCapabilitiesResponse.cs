/*
 * Holds the service's capabilities answer as data contracts for a DataContract JSON serializer.
 * The answer has a core version and a list of operations. Each operation has optional inputs and
 * support levels, and each support level names its countries and gives updated input and output
 * descriptions. The DataMember names are the JSON keys, so a property can be renamed safely, but
 * changing a Name stops that key from being read.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TeltaTro.MiPro.MIGGAClient
{
    [DataContract]
    public class GeocodeCapabilitiesResponse
    {
        [DataMember(Name = "coreVersion")]
        public string CoreVersion { get; set; }

        /// <summary>
        /// A key missing from the JSON leaves this null, because the serializer only sets members
        /// it finds, so readers must allow for null.
        /// </summary>
        [DataMember(Name = "supportedOperations")]
        public List<SupportedOperation> SupportedOperations { get; set; }
    }

    [DataContract]
    public class SupportedOperation
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "optionalInputs")]
        public List<OperationInput> OptionalInputs { get; set; }

        [DataMember(Name = "supportLevels")]
        public List<SupportLevel> SupportLevels { get; set; }
    }

    [DataContract]
    public class OperationInput
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "allowedValuesWithDescriptions")]
        public List<AllowedValue> AllowedValuesWithDescriptions { get; set; }
    }

    [DataContract]
    public class AllowedValue
    {
        /// <summary>
        /// Only value is read from each entry; any other keys in it are skipped by the serializer.
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }

    [DataContract]
    public class SupportLevel
    {
        [DataMember(Name = "countries")]
        public List<string> Countries { get; set; }

        [DataMember(Name = "updatedOptionalInputs")]
        public List<OperationInput> UpdatedOptionalInputs { get; set; }

        [DataMember(Name = "updatedOptionalOutputs")]
        public List<OperationInput> UpdatedOptionalOutputs { get; set; }
    }
}
