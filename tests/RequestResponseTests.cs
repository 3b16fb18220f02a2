/*
 * Runs GeocodeClient without a network. RecordingClient overrides GetJsonResponse<T>, keeps the
 * GeocodeRequest the client built, and returns a canned answer. Post sends requests through
 * Geocode and returns what was recorded, so most tests check the posted type, preferences and
 * addresses. AnswerBecomesResponsesPerInputAddress instead fills Answer and checks the
 * IGeocodeResponses that Geocode builds from it.
 */
using System.Collections.Generic;
using System.Linq;
using TeltaTro.MiPro.MIGGAClient;
using TeltaTro.MiPro.MiGeocode;
using Xunit;

namespace TeltaTro.MiPro.MIGGAClient.Tests
{
    // Rules that turn the host's constraints and requests into the posted GeocodeRequest,
    // and the service's answer into IGeocodeResponses. GetJsonResponse<T> is the seam.
    public class RequestResponseTests
    {
        private class RecordingClient : GeocodeClient
        {
            public GeocodeRequest Posted;
            /// <summary>
            /// Starts with an empty Responses list, so Geocode gets no candidates unless a test
            /// adds responses.
            /// </summary>
            public GeocodeServiceResponses Answer = new GeocodeServiceResponses { Responses = new List<GeocodeServiceResponse>() };

            public override bool GetJsonResponse<T>(string requestUrlStr, IServerInfo serverInfo, GeocodeRequest requests, out T objResponse)
            {
                Posted = requests;
                // The as cast gives null for any T other than GeocodeServiceResponses, and the
                // method still returns true.
                objResponse = Answer as T;
                return true;
            }
        }

        /// <summary>
        /// Posted is replaced on each call. With no requests given, one request with only Country
        /// USA is posted, since JobTests shows a request without Country getting a null result.
        /// </summary>
        private static GeocodeRequest Post(ManagedGeocodeConstraints constraints, params ManagedGeocodeRequest[] requests)
        {
            var client = new RecordingClient();
            client.Geocode(new ManagedServerInfo { ServerUri = "http://localhost" }, requests.Length > 0 ? requests : new[] { new ManagedGeocodeRequest { Country = "USA" } }, constraints);
            return client.Posted;
        }

        [Theory]
        [InlineData(0, "ADDRESS")]
        [InlineData(1, "POSTAL")]
        [InlineData(4, "GEOGRAPHIC")]
        [InlineData(2, "ADDRESS")]
        public void GeocodeTypeIsNamed(int geocodeType, string expected)
        {
            Assert.Equal(expected, Post(new ManagedGeocodeConstraints { GeocodeType = geocodeType }).Type);
        }

        [Theory]
        [InlineData("ft", "Feet")]
        [InlineData("m", "Meters")]
        [InlineData("km", "Kilometers")]
        [InlineData("mi", "Miles")]
        [InlineData("yd", "Meters")]
        public void OffsetUnitsAreNamed(string unit, string expected)
        {
            // The street and corner units are named the same way, and an unknown unit such as yd
            // falls back to Meters.
            var preferences = Post(new ManagedGeocodeConstraints { OffsetFromStreetUnit = unit, OffsetFromCornerUnit = unit }).Preferences;
            Assert.Equal(expected, preferences.StreetOffsetUnits);
            Assert.Equal(expected, preferences.CornerOffsetUnits);
        }

        [Theory]
        [InlineData(0, null)]
        [InlineData(1, "USE_STANDARD_DICTIONARIES_ONLY")]
        [InlineData(2, "PREFER_STANDARD_DICTIONARIES")]
        [InlineData(3, "PREFER_CUSTOM_DICTIONARIES")]
        [InlineData(4, "USE_CUSTOM_DICTIONARIES_ONLY")]
        public void DictionaryUsageIsACustomPreference(int usage, string expected)
        {
            // Usage 0 adds no KEY_CUSTOM_DICTIONARY_USAGE entry, so TryGetValue leaves value null,
            // as the null row expects. CustomPreferences must still be non-null here, or
            // TryGetValue would throw.
            var custom = Post(new ManagedGeocodeConstraints { DictionaryUsage = usage }).Preferences.CustomPreferences;
            custom.TryGetValue("KEY_CUSTOM_DICTIONARY_USAGE", out var value);
            Assert.Equal(expected, value);
        }

        [Fact]
        public void ConstraintsBecomePreferences()
        {
            // Worked case: OffsetFromStreet 7.6 is expected as 7, so it is truncated, not rounded.
            // OffsetFromCorner stays 0, yet the local cornerOffset of 12 gives CornerOffset 12.
            // MatchMode is left null but is expected as Custom.
            var preferences = Post(new ManagedGeocodeConstraints
            {
                MaxCandidates = 3,
                OffsetFromStreet = 7.6,
                MustMatchPostalCode = true,
                MustMatchMainAddress = true,
                MixedCase = true,
                LocalConstraints = new Dictionary<string, string>
                {
                    { "ReturnAllCandidateInfo", "False" },
                    { "distance", "150" },
                    { "coordsys", "epsg:3857" },
                    { "matchOnStreetType", "true" },
                    { "matchOnStreetDirectional", " TRUE " },
                    { "matchOnPlaceName", "true" },
                    { "matchOnPostCode2", "no" },
                    { "clientlocale", "en-GB" },
                    { "cornerOffset", "12" },
                    { "outputCasing", "M" }
                }
            }).Preferences;

            Assert.Equal(3, preferences.MaxReturnedCandidates);
            Assert.Equal(7, preferences.StreetOffset);
            Assert.Equal(12, preferences.CornerOffset);
            Assert.Equal("Custom", preferences.MatchMode);
            Assert.False(preferences.ReturnAllCandidateInfo);
            Assert.True(preferences.ReturnFieldsDescriptor.ReturnAllCustomFields);
            Assert.Equal(150, preferences.Distance);
            Assert.Equal("epsg:3857", preferences.ClientCoordSysName);
            Assert.Equal("en-GB", preferences.ClientLocale);
            var fields = preferences.MustMatchFields;
            // MustMatchPostalCode gives matchOnPostCode1 and MustMatchMainAddress gives
            // matchOnStreetName. The matchOn constraints are trimmed and read ignoring case, so "
            // TRUE " counts as true and "no" as false.
            Assert.True(fields.MatchOnPostCode1 && fields.MatchOnStreetName && fields.MatchOnStreetType && fields.MatchOnStreetDirectional && fields.MatchOnPlaceName);
            Assert.False(fields.MatchOnPostCode2 || fields.MatchOnAddressNumber);
            // Of the ten local constraints, only outputCasing is left over for CustomPreferences.
            // MixedCase adds FIND_MIXED_CASE as "true", and DictionaryUsage 0 adds nothing.
            Assert.Equal(new Dictionary<string, string> { { "outputCasing", "M" }, { "FIND_MIXED_CASE", "true" } }, preferences.CustomPreferences);
        }

        [Fact]
        public void RequestsBecomeAddresses()
        {
            var request = new ManagedGeocodeRequest
            {
                AddressLine1 = "1 Main St",
                Municipality = "Springfield",
                CountrySubdivision = "IL",
                PostalCode = "62701",
                Country = "USA",
                CustomFields = new Dictionary<string, string> { { "addressnumber", "1" }, { "apartment", "4B" } }
            };
            // The null entry is skipped, so three inputs give two addresses. The second address
            // has an empty CustomFields dictionary, which is posted as null.
            var posted = Post(new ManagedGeocodeConstraints(), request, null, new ManagedGeocodeRequest { Country = "USA" });

            Assert.Equal(2, posted.Addresses.Count);
            var address = posted.Addresses[0];
            // AddressLine1 maps to mainAddressLine, Municipality to areaName3, CountrySubdivision
            // to areaName1 and PostalCode to postCode1.
            Assert.Equal(new[] { "1 Main St", "Springfield", "IL", "62701", "USA", "1" },
                new[] { address.MainAddressLine, address.AreaName3, address.AreaName1, address.PostCode1, address.Country, address.AddressNumber });
            Assert.Equal(new Dictionary<string, string> { { "apartment", "4B" } }, address.CustomFields);
            Assert.Null(posted.Addresses[1].CustomFields);
        }

        [Fact]
        public void AnswerBecomesResponsesPerInputAddress()
        {
            // Only one request is posted, yet all three responses in the answer are read. The
            // empty second response yields nothing, and the third yields two results, both keyed
            // 2. So the key is the response's position in the answer and is not checked against
            // the number of requests.
            var client = new RecordingClient();
            client.Answer.Responses.Add(new GeocodeServiceResponse { Candidates = new List<Candidate> { Candidate("S8", 1.5, -2.25) } });
            client.Answer.Responses.Add(new GeocodeServiceResponse { Candidates = new List<Candidate>() });
            client.Answer.Responses.Add(new GeocodeServiceResponse { Candidates = new List<Candidate> { Candidate("Z1", 3, 4), Candidate("Z2", 5, 6) } });
            client.Answer.Responses[0].Candidates[0].FormattedLocationAddress = "Springfield IL";
            client.Answer.Responses[0].Candidates[0].Address.StreetName = "Main";
            client.Answer.Responses[0].Candidates[0].Address.CustomFields.Add("apartment", "4B");

            var responses = client.Geocode(new ManagedServerInfo(), new ManagedGeocodeRequest { Country = "USA" }, new ManagedGeocodeConstraints()).ToList();

            Assert.Equal(new[] { "0", "2", "2" }, responses.Select(r => r.InputKeyValue));
            Assert.Equal(new[] { "S8", "Z1", "Z2" }, responses.Select(r => r.MatchCode));
            var first = responses[0];
            Assert.Equal((1.5, -2.25, "epsg:4326", "1 Main St", "Springfield"), (first.X, first.Y, first.SrsName, first.AddressLine1, first.Municipality));
            // Holds the formattedLocationAddress and streetName values under their wire names,
            // plus the address custom fields. Members left null, such as sourceDictionary and
            // addressNumber, do not appear.
            Assert.Equal(new Dictionary<string, string> { { "formattedLocationAddress", "Springfield IL" }, { "streetName", "Main" }, { "apartment", "4B" } }, first.AdditionalFields);
        }

        /// <summary>
        /// The address gets an empty CustomFields dictionary so that a test can add to it, as the
        /// answer test does with apartment.
        /// </summary>
        private static Candidate Candidate(string precisionCode, double x, double y)
        {
            return new Candidate
            {
                PrecisionCode = precisionCode,
                FormattedStreetAddress = "1 Main St",
                Geometry = new Geometry { Coordinates = new List<double> { x, y }, Crs = new Crs { Properties = new CrsProperties { Name = "epsg:4326" } } },
                Address = new Address { MainAddressLine = "1 Main St", AreaName3 = "Springfield", CustomFields = new Dictionary<string, string>() }
            };
        }
    }
}
