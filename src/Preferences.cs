/*
 * Data contract for the geocode preferences that GetGeocodeConstraints fills from the caller's
 * constraints; each property is serialized under the name in its DataMember attribute.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TeltaTro.MiPro.MIGGAClient
{
    [DataContract]
    public class Preferences
    {
        [DataMember(Name = "returnAllCandidateInfo")]
        public bool ReturnAllCandidateInfo { get; set; }

        [DataMember(Name = "fallbackToGeographic")]
        public bool FallbackToGeographic { get; set; }

        [DataMember(Name = "fallbackToPostal")]
        public bool FallbackToPostal { get; set; }

        /// <summary>
        /// Comes straight from the constraints' MaxCandidates unless a local constraint overrides
        /// it.
        /// </summary>
        [DataMember(Name = "maxReturnedCandidates")]
        public int MaxReturnedCandidates { get; set; }

        /// <summary>
        /// Set only through a "distance" local constraint, parsed as an integer; otherwise it stays
        /// 0.
        /// </summary>
        [DataMember(Name = "distance")]
        public int Distance { get; set; }

        [DataMember(Name = "streetOffset")]
        public int StreetOffset { get; set; }

        [DataMember(Name = "cornerOffset")]
        public int CornerOffset { get; set; }

        [DataMember(Name = "matchMode")]
        public string MatchMode { get; set; }

        [DataMember(Name = "clientLocale")]
        public string ClientLocale { get; set; }

        [DataMember(Name = "clientCoordSysName")]
        public string ClientCoordSysName { get; set; }

        /// <summary>
        /// The three unit properties are typed object. GetGeocodeConstraints puts unit names such
        /// as "Meters" in the two offset units and leaves DistanceUnits unset unless a local
        /// constraint names it.
        /// </summary>
        [DataMember(Name = "distanceUnits")]
        public object DistanceUnits { get; set; }

        [DataMember(Name = "streetOffsetUnits")]
        public object StreetOffsetUnits { get; set; }

        [DataMember(Name = "cornerOffsetUnits")]
        public object CornerOffsetUnits { get; set; }

        [DataMember(Name = "mustMatchFields")]
        public FieldsMatching MustMatchFields { get; set; }

        /// <summary>
        /// Holds unrecognized local constraints plus the dictionary and mixed-case flags; the
        /// simple dictionary format used when posting writes it as a JSON object.
        /// </summary>
        [DataMember(Name = "customPreferences")]
        public Dictionary<string, string> CustomPreferences { get; set; }

        [DataMember(Name = "returnFieldsDescriptor")]
        public ReturnFieldsDescriptor ReturnFieldsDescriptor { get; set; }
    }
}
