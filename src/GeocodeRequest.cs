/*
 * Shapes the body the plug-in posts to the geocode service: a geocode type name, preferences, and
 * one Address per input request. FieldsMatching and ReturnFieldsDescriptor are parts that
 * preferences carry. Address extends LocalAddress, so a serialized Address holds the keys of both
 * classes. The same Address class is read back inside each answer candidate. RequestResponseTests
 * pins how the host's constraints and requests fill these classes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TeltaTro.MiPro.MIGGAClient
{
    [DataContract]
    public class GeocodeRequest
    {
        /// <summary>
        /// Per GeocodeTypeIsNamed this is ADDRESS, POSTAL or GEOGRAPHIC, and a host type without
        /// its own name, such as 2, is sent as ADDRESS.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "preferences")]
        public Preferences Preferences { get; set; }

        [DataMember(Name = "addresses")]
        public List<Address> Addresses { get; set; }
    }

    [DataContract]
    public class LocalAddress
    {
        /// <summary>
        /// RequestsBecomeAddresses expects this to come from a request custom field named
        /// addressnumber, matched ignoring case and then removed from CustomFields.
        /// </summary>
        [DataMember(Name = "addressNumber")]
        public string AddressNumber { get; set; }

        [DataMember(Name = "streetName")]
        public string StreetName { get; set; }
    }

    [DataContract]
    public class Address : LocalAddress
    {
        [DataMember(Name = "mainAddressLine")]
        public string MainAddressLine { get; set; }

        [DataMember(Name = "addressLastLine")]
        public string AddressLastLine { get; set; }

        [DataMember(Name = "placeName")]
        public string PlaceName { get; set; }

        [DataMember(Name = "areaName1")]
        public string AreaName1 { get; set; }

        [DataMember(Name = "areaName2")]
        public string AreaName2 { get; set; }

        [DataMember(Name = "areaName3")]
        public string AreaName3 { get; set; }

        [DataMember(Name = "areaName4")]
        public string AreaName4 { get; set; }

        [DataMember(Name = "postCode1")]
        public string PostCode1 { get; set; }

        [DataMember(Name = "postCode2")]
        public string PostCode2 { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        /// <summary>
        /// An empty set of request custom fields is posted as null rather than as an empty
        /// dictionary, and with EmitDefaultValue left true the serializer writes that null out.
        /// </summary>
        [DataMember(Name = "customFields")]
        public Dictionary<string, string> CustomFields { get; set; }
    }

    /// <summary>
    /// Every flag is a plain bool and is always serialized, so a flag nobody sets is sent as false.
    /// ConstraintsBecomePreferences shows the flags filled both from MustMatch constraints and from
    /// matchOn local constraints.
    /// </summary>
    [DataContract]
    public class FieldsMatching
    {
        [DataMember(Name = "matchOnAddressNumber")]
        public bool MatchOnAddressNumber { get; set; }

        [DataMember(Name = "matchOnStreetName")]
        public bool MatchOnStreetName { get; set; }

        [DataMember(Name = "matchOnStreetType")]
        public bool MatchOnStreetType { get; set; }

        [DataMember(Name = "matchOnStreetDirectional")]
        public bool MatchOnStreetDirectional { get; set; }

        [DataMember(Name = "matchOnPlaceName")]
        public bool MatchOnPlaceName { get; set; }

        [DataMember(Name = "matchOnAreaName1")]
        public bool MatchOnAreaName1 { get; set; }

        [DataMember(Name = "matchOnAreaName2")]
        public bool MatchOnAreaName2 { get; set; }

        [DataMember(Name = "matchOnAreaName3")]
        public bool MatchOnAreaName3 { get; set; }

        [DataMember(Name = "matchOnAreaName4")]
        public bool MatchOnAreaName4 { get; set; }

        [DataMember(Name = "matchOnAllStreetFields")]
        public bool MatchOnAllStreetFields { get; set; }

        [DataMember(Name = "matchOnPostCode1")]
        public bool MatchOnPostCode1 { get; set; }

        [DataMember(Name = "matchOnPostCode2")]
        public bool MatchOnPostCode2 { get; set; }
    }

    [DataContract]
    public class ReturnFieldsDescriptor
    {
        /// <summary>
        /// ConstraintsBecomePreferences expects this to be true even when the local constraint
        /// ReturnAllCandidateInfo is False.
        /// </summary>
        [DataMember(Name = "returnAllCustomFields")]
        public bool ReturnAllCustomFields { get; set; }
    }
}
