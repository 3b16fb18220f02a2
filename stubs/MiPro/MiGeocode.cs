// Stand-in for the host program's geocoding types: the interfaces the plug-in implements and reads,
// and the Managed... classes the host hands in and the plug-in fills. Called members only.
using System;
using System.Collections.Generic;

namespace TeltaTro.MiPro.MiGeocode
{
    public interface IGeocodeClient
    {
        IEnumerable<IGeocodeResponse> Geocode(IServerInfo serverInfo, IGeocodeRequest geocodeRequest, IGeocodeConstraints constraints);
        IEnumerable<IGeocodeResponse> Geocode(IServerInfo serverInfo, IEnumerable<IGeocodeRequest> geocodeRequests, IGeocodeConstraints constraints);
        IEnumerable<IGeocodeCapabilities> GetCapabilities(IServerInfo serverInfo, out string coreVersion, ref Dictionary<int, bool> supportedGeocodeTypes);
    }

    public interface IServerInfo
    {
        string ServerUri { get; }
        string AccountId { get; }
        string AccountPassword { get; }
        bool IsPasswordEncrypted { get; }
        IntPtr ActiveWindowHwnd { get; }
        int ConnectTimeOut { get; }
        int SendTimeOut { get; }
        int ReceiveTimeOut { get; }
    }

    public class ManagedServerInfo : IServerInfo
    {
        public string ServerUri { get; set; }
        public string AccountId { get; set; }
        public string AccountPassword { get; set; } = string.Empty;
        public bool IsPasswordEncrypted { get; set; }
        public IntPtr ActiveWindowHwnd { get; set; }
        public int ConnectTimeOut { get; set; } = 30;
        public int SendTimeOut { get; set; } = 30;
        public int ReceiveTimeOut { get; set; } = 30;
    }

    public interface IGeocodeRequest
    {
        string AddressLine1 { get; }
        string AddressLine2 { get; }
        string Municipality { get; }
        string MunicipalitySubdivision { get; }
        string CountrySubdivision { get; }
        string CountrySecondarySubdivision { get; }
        string PostalCode { get; }
        string SecondaryPostalCode { get; }
        string PlaceName { get; }
        string Country { get; }
        Dictionary<string, string> CustomFields { get; }
    }

    public class ManagedGeocodeRequest : IGeocodeRequest
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string Municipality { get; set; }
        public string MunicipalitySubdivision { get; set; }
        public string CountrySubdivision { get; set; }
        public string CountrySecondarySubdivision { get; set; }
        public string PostalCode { get; set; }
        public string SecondaryPostalCode { get; set; }
        public string PlaceName { get; set; }
        public string Country { get; set; }
        public Dictionary<string, string> CustomFields { get; set; } = new Dictionary<string, string>();
    }

    public interface IGeocodeConstraints
    {
        int GeocodeType { get; }
        int DictionaryUsage { get; }
        int MaxCandidates { get; }
        bool FallbackToGeographic { get; }
        bool FallbackToPostal { get; }
        bool MixedCase { get; }
        double OffsetFromStreet { get; }
        double OffsetFromCorner { get; }
        string OffsetFromStreetUnit { get; }
        string OffsetFromCornerUnit { get; }
        string MatchMode { get; }
        bool MustMatchAddressNumber { get; }
        bool MustMatchMainAddress { get; }
        bool MustMatchCountrySubdivision { get; }
        bool MustMatchCountrySecondarySubdivision { get; }
        bool MustMatchMunicipality { get; }
        bool MustMatchMunicipalitySubdivision { get; }
        bool MustMatchInput { get; }
        bool MustMatchPostalCode { get; }
        Dictionary<string, string> LocalConstraints { get; }
    }

    public class ManagedGeocodeConstraints : IGeocodeConstraints
    {
        public int GeocodeType { get; set; }
        public int DictionaryUsage { get; set; }
        public int MaxCandidates { get; set; }
        public bool FallbackToGeographic { get; set; }
        public bool FallbackToPostal { get; set; }
        public bool MixedCase { get; set; }
        public double OffsetFromStreet { get; set; }
        public double OffsetFromCorner { get; set; }
        public string OffsetFromStreetUnit { get; set; }
        public string OffsetFromCornerUnit { get; set; }
        public string MatchMode { get; set; }
        public bool MustMatchAddressNumber { get; set; }
        public bool MustMatchMainAddress { get; set; }
        public bool MustMatchCountrySubdivision { get; set; }
        public bool MustMatchCountrySecondarySubdivision { get; set; }
        public bool MustMatchMunicipality { get; set; }
        public bool MustMatchMunicipalitySubdivision { get; set; }
        public bool MustMatchInput { get; set; }
        public bool MustMatchPostalCode { get; set; }
        public Dictionary<string, string> LocalConstraints { get; set; } = new Dictionary<string, string>();
    }

    public interface IGeocodeResponse
    {
        Dictionary<string, string> AdditionalFields { get; }
        bool IsCloseMatch { get; }
        string MatchCode { get; }
        string FormattedAddress { get; }
        string AddressLine1 { get; }
        string AddressLine2 { get; }
        string CountrySubdivision { get; }
        string CountrySecondarySubdivision { get; }
        string Municipality { get; }
        string MunicipalitySubdivision { get; }
        string PostalCode { get; }
        string SecondaryPostalCode { get; }
        string PlaceName { get; }
        string Country { get; }
        string SrsName { get; }
        string InputKeyValue { get; }
        double X { get; }
        double Y { get; }
    }

    public class ManagedGeocodeResponse : IGeocodeResponse
    {
        public Dictionary<string, string> AdditionalFields { get; set; }
        public bool IsCloseMatch { get; set; }
        public string MatchCode { get; set; }
        public string FormattedAddress { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string CountrySubdivision { get; set; }
        public string CountrySecondarySubdivision { get; set; }
        public string Municipality { get; set; }
        public string MunicipalitySubdivision { get; set; }
        public string PostalCode { get; set; }
        public string SecondaryPostalCode { get; set; }
        public string PlaceName { get; set; }
        public string Country { get; set; }
        public string SrsName { get; set; }
        public string InputKeyValue { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public interface IGeocodeCapabilities
    {
        string Country { get; }
        string GeocoderVersion { get; }
        List<ICustomIOParamsDetails> CustomInputFields { get; }
        List<ICustomIOParamsDetails> CustomOutputFields { get; }
        List<string> AllowedGeocodeTypes { get; }
    }

    public class ManagedGeocodeCapabilities : IGeocodeCapabilities
    {
        public string Country { get; set; }
        public string GeocoderVersion { get; set; }
        public List<ICustomIOParamsDetails> CustomInputFields { get; set; }
        public List<ICustomIOParamsDetails> CustomOutputFields { get; set; }
        public List<string> AllowedGeocodeTypes { get; set; }
    }

    public interface ICustomIOParamsDetails
    {
        string Name { get; }
        string Description { get; }
        string Type { get; }
    }

    public class ManagedCustomIOParamsDetails : ICustomIOParamsDetails
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
    }
}
