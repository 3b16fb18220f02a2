/*
 * Turns caller address requests and constraints into one JSON POST to a geocoding server and maps
 * the returned candidates back into caller-facing response objects; it can also read the server's
 * capabilities document with a GET. Geocode builds the request through GetRequests, which gets its
 * preferences from GetGeocodeConstraints, sends it through GetJsonResponse and flattens the reply
 * with GetResponses. Every HTTP call first passes through CreateWebRequest, which refreshes a
 * Basic credential cached per host in the shared CredentialManager.DefaultCredentialManager, so
 * stored credentials outlive a single call. Most failures become null or false results, but
 * LiApiException, WebException and UriFormatException reach the caller on some paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Runtime.Serialization.Json;
using TeltaTro.MiPro.micm;
using TeltaTro.MiPro.MiGeocode;
using TeltaTro.MiPro.MiLiApiClient;
using System.Runtime.Serialization;
using System.Globalization;

namespace TeltaTro.MiPro.MIGGAClient
{
    /// <summary>
    /// Exported for MEF composition as an IGeocodeClient with "Service" metadata "Global Geocoder".
    /// It holds no instance state; the endpoint paths and GetJsonResponse are virtual, so a
    /// subclass can replace them.
    /// </summary>
    [Export(typeof(IGeocodeClient))]
    [ExportMetadata("Service", "Global Geocoder")]
    public class GeocodeClient : IGeocodeClient
    {
        //Key used for decrypting the password
        private static string GEOCODINGENCRYPTIONKEY = "<ENCRYPTION_KEY>";

        /// <summary>
        /// Appended as-is to IServerInfo.ServerUri by Geocode; RequestedCapability plays the same
        /// role for GetCapabilities.
        /// </summary>
        public virtual string RequestedUri => "/geocode.json";
        public virtual string RequestedCapability => "/capabilities.json";

        /// <summary>
        /// Matching is case-sensitive, and anything unlisted, including null, falls back to
        /// "Meters": "mi" gives "Miles", while "MI" gives "Meters".
        /// </summary>
        private static string GetDistanceUnit(string miunit)
        {
            switch (miunit)
            {
                case "ft":
                    return "Feet";
                case "m":
                    return "Meters";
                case "km":
                    return "Kilometers";
                case "mi":
                    return "Miles";
                default:
                    return "Meters";
            }
        }

        /// <summary>
        /// Members take the integer values 0 to 4 in declaration order, which is how
        /// IGeocodeConstraints.DictionaryUsage numbers are read, so reordering them changes what
        /// callers' values mean.
        /// </summary>
        private enum DictionaryUsage
        {
            AD_AND_UD,
            AD_ONLY,
            PREFER_AD,
            PREFER_UD,
            UD_ONLY
        }

        /// <summary>
        /// Converts the caller's integer dictionary setting into the server's preference value,
        /// e.g. 3 (PREFER_UD) gives "PREFER_CUSTOM_DICTIONARIES". Both 0 and any out-of-range
        /// number give an empty string, which GetGeocodeConstraints reads as "send no dictionary
        /// preference".
        /// </summary>
        private static string GetDictionaryUsage(int miDictionaryUsage)
        {
            switch ((DictionaryUsage)miDictionaryUsage)
            {
                case (DictionaryUsage.AD_AND_UD):
                    return string.Empty;
                case (DictionaryUsage.AD_ONLY):
                    return "USE_STANDARD_DICTIONARIES_ONLY";
                case (DictionaryUsage.PREFER_AD):
                    return "PREFER_STANDARD_DICTIONARIES";
                case (DictionaryUsage.PREFER_UD):
                    return "PREFER_CUSTOM_DICTIONARIES";
                case (DictionaryUsage.UD_ONLY):
                    return "USE_CUSTOM_DICTIONARIES_ONLY";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Builds the single GeocodeRequest for a whole batch: one Address for each non-null caller
        /// request, kept in input order, plus preferences and a type string. The out value stays
        /// null when either the request list or the constraints are null, which Geocode treats as
        /// nothing to send. An empty list still yields a request with no addresses.
        /// </summary>
        private static void GetRequests(IEnumerable<IGeocodeRequest> geocodeRequests, out GeocodeRequest request, IGeocodeConstraints constraints)
        {
            var localAddresses = new List<Address>();
            request = null;
            if (geocodeRequests != null && constraints != null)
            {
                foreach (var geocodeRequest in geocodeRequests)
                {
                    // Null entries are skipped, so the address list can be shorter than the input.
                    if (geocodeRequest != null)
                    {
                        var localAddress = new Address
                        {
                            MainAddressLine = geocodeRequest.AddressLine1,
                            AddressLastLine = geocodeRequest.AddressLine2,
                            AreaName3 = geocodeRequest.Municipality,
                            AreaName1 = geocodeRequest.CountrySubdivision,
                            PostCode1 = geocodeRequest.PostalCode,
                            Country = geocodeRequest.Country,
                            AreaName2 = geocodeRequest.CountrySecondarySubdivision,
                            AreaName4 = geocodeRequest.MunicipalitySubdivision,
                            PlaceName = geocodeRequest.PlaceName,
                            PostCode2 = geocodeRequest.SecondaryPostalCode
                        };

                        // Reflects over every instance property, public or not, so that a custom
                        // field whose key names an Address property (ignoring case under the
                        // current culture) sets that property instead of being passed on.
                        var addressProps = localAddress.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).ToList();
                        if (geocodeRequest.CustomFields != null && geocodeRequest.CustomFields.Count > 0)
                        {
                            // CustomFields is created only when the caller supplies at least one
                            // custom field; otherwise it keeps whatever default Address gives it.
                            localAddress.CustomFields = new Dictionary<string, string>();
                            foreach (var key in geocodeRequest.CustomFields.Keys)
                            {
                                // For example, a custom key "placename" with value "Depot"
                                // replaces the PlaceName copied above, while a key matching no
                                // property goes into CustomFields.
                                var property = addressProps.FirstOrDefault(x => x.Name.Equals(key, StringComparison.CurrentCultureIgnoreCase));
                                if (property != null)
                                {
                                    // The dictionary value is assigned unchanged, so the matched
                                    // property has to accept that value's type.
                                    property.SetValue(localAddress, geocodeRequest.CustomFields[key]);
                                }
                                else
                                {
                                    localAddress.CustomFields.Add(key, geocodeRequest.CustomFields[key]);
                                }
                            }
                        }
                        localAddresses.Add(localAddress);
                    }
                }
                // Preferences are built once per batch and shared by every address in it.
                var localpreferences = GetGeocodeConstraints(constraints);
                string geocodetype;
                // Only three GeocodeTypes values have a server equivalent. Every other value is
                // sent as "ADDRESS": 4 gives "GEOGRAPHIC", while 2 (POI) gives "ADDRESS".
                switch ((GeocodeTypes)constraints.GeocodeType)
                {
                    case (GeocodeTypes.ADDRESS):
                        geocodetype = "ADDRESS";
                        break;
                    case (GeocodeTypes.POSTAL):
                        geocodetype = "POSTAL";
                        break;
                    case (GeocodeTypes.GEOGRAPHIC):
                        geocodetype = "GEOGRAPHIC";
                        break;
                    default:
                        geocodetype = "ADDRESS";
                        break;
                }
                request = new GeocodeRequest
                {
                    Addresses = localAddresses,
                    Preferences = localpreferences,
                    Type = geocodetype
                };
            }
        }

        /// <summary>
        /// Flattens the service reply into one list that holds every candidate of every response,
        /// in order. Each candidate's InputKeyValue is the index of its response, not its own
        /// position: two responses with three and one candidates give the keys "0", "0", "0" and
        /// "1". A null reply yields a null list.
        /// </summary>
        private static void GetResponses(GeocodeServiceResponses responses, out IEnumerable<IGeocodeResponse> response)
        {
            if (responses == null)
            {
                response = null;
                return;
            }
            var result = new List<IGeocodeResponse>();
            int inputKeycounter = 0;
            responses.Responses.ForEach(x =>
            {
                x.Candidates.ForEach(res =>
                {
                    // IsCloseMatch is always true here. X and Y are the first two geometry
                    // coordinates, and SrsName is the coordinate-system name the server returned.
                    var geocodeResponse = new ManagedGeocodeResponse
                    {
                        AdditionalFields = new Dictionary<string, string>(),
                        IsCloseMatch = true,
                        MatchCode = res.PrecisionCode,
                        FormattedAddress = res.FormattedStreetAddress,
                        AddressLine1 = res.Address.MainAddressLine,
                        AddressLine2 = res.Address.AddressLastLine,
                        CountrySubdivision = res.Address.AreaName1,
                        CountrySecondarySubdivision = res.Address.AreaName2,
                        Municipality = res.Address.AreaName3,
                        MunicipalitySubdivision = res.Address.AreaName4,
                        PostalCode = res.Address.PostCode1,
                        SecondaryPostalCode = res.Address.PostCode2,
                        PlaceName = res.Address.PlaceName,
                        Country = res.Address.Country,
                        SrsName = res.Geometry.Crs.Properties.Name,
                        X = res.Geometry.Coordinates[0],
                        Y = res.Geometry.Coordinates[1],
                        InputKeyValue = inputKeycounter.ToString(CultureInfo.InvariantCulture)
                    };

                    // Copies each non-empty value of a property that carries a DataMember
                    // attribute on LocalCandidate into AdditionalFields, keyed by the attribute's
                    // serialized name. The name is looked up on the candidate's runtime type
                    // ignoring case, so a serialized name has to equal a property name apart from
                    // case.
                    foreach (var dataMemberAttributeName in GetDataMemberAttributesNames(typeof(LocalCandidate)))
                    {
                        var property = res.GetType().GetProperty(dataMemberAttributeName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        var responsevalue = property.GetValue(res) != null ? property.GetValue(res).ToString() : string.Empty;
                        if (responsevalue != string.Empty)
                        {
                            geocodeResponse.AdditionalFields.Add(dataMemberAttributeName, responsevalue);
                        }
                    }
                    // The same copy for LocalAddress data members, read from the candidate's
                    // address and added after the candidate fields.
                    foreach (var dataMemberAttributeName in GetDataMemberAttributesNames(typeof(LocalAddress)))
                    {
                        var property = res.Address.GetType().GetProperty(dataMemberAttributeName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        var responsevalue = property.GetValue(res.Address) != null ? property.GetValue(res.Address).ToString() : string.Empty;
                        if (responsevalue != string.Empty)
                        {
                            geocodeResponse.AdditionalFields.Add(dataMemberAttributeName, responsevalue);
                        }
                    }

                    // Server custom fields go in last. Dictionary.Add throws on a repeated key, so
                    // a name that appears in more than one of these three sources stops the
                    // mapping, and Geocode's general catch then returns null.
                    var customFlds = res.Address.CustomFields;
                    foreach (var key in customFlds.Keys)
                    {
                        geocodeResponse.AdditionalFields.Add(key, customFlds[key]);
                    }

                    result.Add(geocodeResponse);
                });
                // Incremented once per response, after all of its candidates, which is why the
                // candidates of one response share an InputKeyValue.
                inputKeycounter++;
            });
            response = result;
        }

        /// <summary>
        /// Convenience overload: it wraps one request in a list, or returns null at once when the
        /// request is null.
        /// </summary>
        public IEnumerable<IGeocodeResponse> Geocode(IServerInfo serverInfo, IGeocodeRequest geocodeRequest, IGeocodeConstraints constraints)
        {
            return geocodeRequest != null ? Geocode(serverInfo, new List<IGeocodeRequest> { geocodeRequest }, constraints) : null;
        }

        /// <summary>
        /// Executes geocode request
        /// </summary>
        /// <param name="serverInfo"></param>
        /// <param name="geocodeRequests"></param>
        /// <param name="constraints"></param>
        /// <returns></returns>
        public IEnumerable<IGeocodeResponse> Geocode(IServerInfo serverInfo, IEnumerable<IGeocodeRequest> geocodeRequests, IGeocodeConstraints constraints)
        {
            // Stays null when any argument is null, when no request can be built, when the call
            // fails, or on any exception other than LiApiException, which is the only one
            // rethrown.
            IEnumerable<IGeocodeResponse> responses = null;
            if (serverInfo != null && geocodeRequests != null && constraints != null)
            {
                try
                {
                    GeocodeRequest request;
                    // Constraint errors, such as a non-numeric "distance", surface as exceptions
                    // from this call and end in the general catch below.
                    GetRequests(geocodeRequests, out request, constraints);
                    if (request == null)
                        return null;
                    var requestUrlStr = serverInfo.ServerUri + RequestedUri;
                    GeocodeServiceResponses serviceResponse;
                    // GetJsonResponse also returns false when the first address has no Country,
                    // because the country goes into the query string; the whole batch is sent
                    // under the first address's country.
                    if (!GetJsonResponse(requestUrlStr, serverInfo, request, out serviceResponse)) return null;
                    if (serviceResponse != null)
                        GetResponses(serviceResponse, out responses);

                }
                catch (LiApiException)
                {
                    throw;
                }
                catch (Exception)
                {
                    responses = null;
                }
            }
            return responses;
        }

        /// <summary>
        /// Converts the request constraints object to a Preferences object
        /// </summary>
        /// <param name="constraints">IGeocodeConstraints object containing the geocode request constraints</param>
        /// <returns>Preferences</returns>
        private static Preferences GetGeocodeConstraints(IGeocodeConstraints constraints)
        {
            // The only caller checks constraints first, but a null here yields null preferences.
            if (constraints == null) return null;

            // Offsets are cast to int, which drops any fractional part (a street offset of 12.7
            // becomes 12), and a null MatchMode is sent as "Custom".
            var preferences = new Preferences
            {
                FallbackToGeographic = constraints.FallbackToGeographic,
                FallbackToPostal = constraints.FallbackToPostal,
                MaxReturnedCandidates = constraints.MaxCandidates,
                StreetOffset = (int)constraints.OffsetFromStreet,
                CornerOffset = (int)constraints.OffsetFromCorner,
                StreetOffsetUnits = GetDistanceUnit(constraints.OffsetFromStreetUnit),
                CornerOffsetUnits = GetDistanceUnit(constraints.OffsetFromCornerUnit),
                MatchMode = constraints.MatchMode ?? "Custom"
            };

            // Captured for the default branch below, where a local constraint key that names a
            // Preferences property (ignoring case) sets that property directly.
            var preferencesProps = preferences.GetType().GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).ToList();
            preferences.MustMatchFields = new FieldsMatching
            {
                MatchOnAddressNumber = constraints.MustMatchAddressNumber,
                MatchOnStreetName = constraints.MustMatchMainAddress,
                MatchOnAreaName1 = constraints.MustMatchCountrySubdivision,
                MatchOnAreaName2 = constraints.MustMatchCountrySecondarySubdivision,
                MatchOnAreaName3 = constraints.MustMatchMunicipality,
                MatchOnAreaName4 = constraints.MustMatchMunicipalitySubdivision,
                MatchOnAllStreetFields = constraints.MustMatchInput,
                MatchOnPostCode1 = constraints.MustMatchPostalCode
            };

            // Full candidate info and all custom fields are always requested; only a
            // "returnAllCandidateInfo" local constraint set to "false" turns the first one off.
            preferences.ReturnAllCandidateInfo = true;
            preferences.ReturnFieldsDescriptor = new ReturnFieldsDescriptor { ReturnAllCustomFields = true };
            var localConstraints = constraints.LocalConstraints;
            preferences.CustomPreferences = new Dictionary<string, string>();
            // The dictionary preference is added before local constraints are read, so when one is
            // set, a local constraint named "KEY_CUSTOM_DICTIONARY_USAGE" makes the later Add
            // throw.
            if (!string.IsNullOrEmpty(GetDictionaryUsage(constraints.DictionaryUsage)))
            {
                preferences.CustomPreferences.Add("KEY_CUSTOM_DICTIONARY_USAGE", GetDictionaryUsage(constraints.DictionaryUsage));
            }
            if (localConstraints != null)
            {

                // Keys are matched after lowering them, so "Distance" and "DISTANCE" both reach
                // the "distance" case. Keys that are not recognized fall through to the default
                // branch.
                foreach (var key in localConstraints.Keys)
                {
                    switch (key.ToLower())
                    {
                        case ("returnallcandidateinfo"):
                            string returnAllCandidateInfo;
                            if (!localConstraints.TryGetValue(key, out returnAllCandidateInfo)) continue;
                            // Any value other than "false" (trimmed, in any case) leaves the flag
                            // true.
                            if ((returnAllCandidateInfo.ToUpper().Trim()).Equals("false",
                                StringComparison.OrdinalIgnoreCase))
                                preferences.ReturnAllCandidateInfo = false;
                            break;
                        case ("distance"):
                            string distance;
                            if (!localConstraints.TryGetValue(key, out distance)) continue;
                            // Convert.ToInt32 throws on a non-numeric string, and the exception
                            // travels up through GetRequests to Geocode, which then returns null;
                            // a null string gives 0.
                            preferences.Distance = Convert.ToInt32(distance);
                            break;
                        case ("coordsys"):
                            string coordsys;
                            if (!localConstraints.TryGetValue(key, out coordsys)) continue;
                            preferences.ClientCoordSysName = coordsys;
                            break;
                        case ("matchonstreetdirectional"):
                            string matchOnstreetDirectional;
                            if (!localConstraints.TryGetValue(key, out matchOnstreetDirectional)) continue;
                            // These four MatchOn flags can only be switched on here: only a
                            // trimmed, case-insensitive "true" sets one, and any other value
                            // leaves it unchanged.
                            if ((matchOnstreetDirectional.Trim()).ToLower().Equals("true",
                                StringComparison.OrdinalIgnoreCase))
                                preferences.MustMatchFields.MatchOnStreetDirectional = true;
                            break;
                        case ("matchonstreettype"):
                            string matchOnStreetType;
                            if (!localConstraints.TryGetValue(key, out matchOnStreetType)) continue;
                            if ((matchOnStreetType.Trim()).Equals("true", StringComparison.OrdinalIgnoreCase))
                                preferences.MustMatchFields.MatchOnStreetType = true;
                            break;
                        case ("matchonplacename"):
                            string matchOnplaceName;
                            if (!localConstraints.TryGetValue(key, out matchOnplaceName)) continue;
                            if ((matchOnplaceName.Trim()).Equals("true", StringComparison.OrdinalIgnoreCase))
                                preferences.MustMatchFields.MatchOnPlaceName = true;
                            break;
                        case ("matchonpostcode2"):
                            string matchOnpostcode2;
                            if (!localConstraints.TryGetValue(key, out matchOnpostcode2)) continue;
                            if ((matchOnpostcode2.Trim()).Equals("true", StringComparison.OrdinalIgnoreCase))
                                preferences.MustMatchFields.MatchOnPostCode2 = true;
                            break;
                        default:
                            // For example, the key "maxreturnedcandidates" with "5" overrides the
                            // value taken from the constraints with 5, converted by
                            // Convert.ChangeType under the invariant culture. An unknown key is
                            // forwarded unchanged in CustomPreferences. A value that cannot be
                            // converted throws, with the same outcome as a bad distance.
                            var property = preferencesProps.FirstOrDefault(x => x.Name.Equals(key, StringComparison.CurrentCultureIgnoreCase));
                            if (property != null)
                            {
                                property.SetValue(preferences, Convert.ChangeType(localConstraints[key], property.PropertyType, CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                preferences.CustomPreferences.Add(key, localConstraints[key]);
                            }
                            break;
                    }
                }
            }
            // Added after the loop, so a local constraint already named "FIND_MIXED_CASE" makes
            // this Add throw.
            if (constraints.MixedCase)
            {
                preferences.CustomPreferences.Add("FIND_MIXED_CASE", "true");
            }
            return preferences;
        }

        /// <summary>
        /// Validates the request URI. Throws UriFormatException for schemes other than http and https
        /// </summary>
        /// <param name="struri">The request as string</param>
        /// <param name="uri">The request as System.URI</param>
        private static void ValidateUri(string struri, Uri uri)
        {
            // Throws only when all three conditions hold: the Uri exists, its scheme is neither
            // "http" nor "https", and the string is well formed. An "ftp" URL therefore throws.
            // Uri.Scheme is reported in lower case, so the comparison does not depend on how the
            // caller cased it.
            if (null != uri && "http" != uri.Scheme && "https" != uri.Scheme && (Uri.IsWellFormedUriString(struri, UriKind.RelativeOrAbsolute)))
            {
                throw new UriFormatException();
            }
        }

        /// <summary>
        /// Constructs the http client request upon the request parameters passed
        /// </summary>
        /// <param name="requestUrl">The request URL. If the request UR is empty or null it will return false.</param>
        /// <param name="serverInfo">Additional server information for requesting access to the service</param>
        /// <param name="request">The output webrequest</param>
        /// <returns>true, if the http request is constructed and processed succesfully and is not null</returns>
        /// <exception cref="UriFormatException">If the request URL is not valid, the cached credentials are removed and the exception is rethrown</exception>
        /// <exception cref="WebException">If the request fails, the cached credentials are removed and the exception is rethrown</exception>
        public static bool CreateWebRequest(string requestUrl, IServerInfo serverInfo, out WebRequest request)
        {
            var result = true;
            request = null;
            // Returns false without touching any credentials when the URL or the server info is
            // null.
            if (requestUrl == null || serverInfo == null) return false;
            // A string that the Uri constructor rejects throws UriFormatException here, outside
            // the try, so no cached credential is removed for it.
            var requestUri = new Uri(requestUrl);
            // Credentials are keyed by scheme plus authority (host and port), so every path on one
            // server shares one Basic credential.
            var host = new Uri(requestUri.Scheme + "://" + requestUri.Authority);
            try
            {
                ValidateUri(requestUrl, requestUri);

                // Trim throws on a null password; the general catch below then removes the cached
                // credential and returns false.
                var accountPassword = serverInfo.AccountPassword.Trim();
                // An encrypted password is decrypted from its trimmed stored text with
                // TEADecryptor and the class key, and the result replaces the plain value.
                if (serverInfo.IsPasswordEncrypted)
                {
                    accountPassword = TEADecryptor.Decrypt(serverInfo.AccountPassword.Trim(), GEOCODINGENCRYPTIONKEY);
                }

                var cachedCredential = CredentialManager.DefaultCredentialManager.Credentials.GetCredential(host,"Basic");

                // A blank AccountId leaves any cached credential untouched. Otherwise the cache is
                // replaced only when no credential exists or its user name or password differs, so
                // repeated calls with the same account keep the same entry.
                if (!string.IsNullOrWhiteSpace(serverInfo.AccountId))
                {
                    if (cachedCredential == null
                        || !string.Equals(cachedCredential.UserName, serverInfo.AccountId)
                        || !string.Equals(cachedCredential.Password, accountPassword))
                    {
                        var credential = new NetworkCredential(serverInfo.AccountId.Trim(), accountPassword);
                        // Remove comes before Add so the new credential replaces any Basic entry
                        // already stored for the host.
                        CredentialManager.DefaultCredentialManager.Credentials.Remove(host, "Basic");
                        CredentialManager.DefaultCredentialManager.Credentials.Add(host, "Basic", credential);
                    }
                }

                // Called on every request after the cache update, with the configured connect and
                // send timeouts. Its exceptions go to the catches below.
                CredentialManager.DefaultCredentialManager.Authenticate(serverInfo.ActiveWindowHwnd, new Uri(requestUrl),
                    serverInfo.ConnectTimeOut, serverInfo.SendTimeOut, true, null);

                // The cast yields null when WebRequest does not create an HttpWebRequest for the
                // scheme, and the method then reports false.
                request = WebRequest.Create(requestUrl) as HttpWebRequest;
                if (request == null)
                {
                    result = false;
                }
                else
                {
                    // Bypasses the local HTTP cache for both reading and storing. ReceiveTimeOut
                    // is taken as seconds and converted to milliseconds, so 30 becomes 30000.
                    request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                    request.Timeout = serverInfo.ReceiveTimeOut * 1000; //- this is receive time out
                    request.PreAuthenticate = true;
                    // The request reads credentials and proxy from the shared store just updated,
                    // so later changes to that store affect what it sends.
                    request.Credentials = CredentialManager.DefaultCredentialManager.Credentials;
                    request.Proxy = CredentialManager.DefaultCredentialManager.Proxy;
                }
            }
            catch (UriFormatException)
            {
                // Every failure path drops the host's cached Basic credential so that the next
                // call builds it again. URI and web errors are rethrown; all others become a false
                // result.
                CredentialManager.DefaultCredentialManager.Credentials.Remove(new Uri(requestUri.Scheme + "://" + requestUri.Authority), "Basic");
                throw;
            }
            catch (WebException)
            {
                CredentialManager.DefaultCredentialManager.Credentials.Remove(new Uri(requestUri.Scheme + "://" + requestUri.Authority), "Basic");
                throw;
            }
            catch (Exception)
            {
                CredentialManager.DefaultCredentialManager.Credentials.Remove(new Uri(requestUri.Scheme + "://" + requestUri.Authority), "Basic");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Builds a post request with the request parameters passed
        /// </summary>
        /// <param name="requestUrl">The request URL</param>
        /// <param name="jsonObj">The request JSON object to be contructed. </param>
        /// <param name="serverInfo">Server Info containing the job and Geocoding server details</param>
        /// <param name="request">Output WebRequest</param>
        /// <returns>true, if the post request is created successfully and is not null</returns>
        /// <exception cref="UriFormatException">If the request URL is not valid the exception is rethrown</exception>
        /// <exception cref="WebException">If the request fails the exception is rethrown</exception>
        public static bool CreatePostRequest(string requestUrl, object jsonObj, IServerInfo serverInfo,
            out WebRequest request)
        {
            // Returns true only after the whole body has been written and the stream closed. Null
            // arguments or a failed CreateWebRequest give false.
            var result = false;
            request = null;
            if (requestUrl != null && jsonObj != null && serverInfo != null)
            {
                try
                {
                    if (CreateWebRequest(requestUrl, serverInfo, out request) && request != null)
                    {
                        request.ContentType = "application/json";
                        request.Method = "Post";
                        // UseSimpleDictionaryFormat writes dictionaries such as CustomPreferences
                        // and CustomFields as plain JSON objects mapping names to values, instead
                        // of arrays of Key/Value pairs.
                        var settings = new DataContractJsonSerializerSettings {UseSimpleDictionaryFormat = true};

                        var jsonSerializer = new DataContractJsonSerializer(jsonObj.GetType(), settings);
                        // Opening the request stream starts the connection, so network errors can
                        // surface here as a WebException, which is rethrown; serializer errors
                        // fall to the general catch and give false.
                        using (var postStream = request.GetRequestStream())
                        {
                            jsonSerializer.WriteObject(postStream, jsonObj);
                        }
                        result = true;
                    }
                }
                catch (UriFormatException)
                {
                    throw;
                }
                catch (WebException)
                {
                    throw;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the capabilities document with a GET and returns one entry for each country listed
        /// in each support level of every operation named "geocode", with the country in upper
        /// case. A country listed under two support levels yields two entries. Returns null for
        /// null arguments, a failed or empty reply, or any exception other than URI, LiApiException
        /// and web errors, which are rethrown.
        /// </summary>
        public IEnumerable<IGeocodeCapabilities> GetCapabilities(IServerInfo serverInfo, out string coreVersion, ref Dictionary<int, bool> supportedGeocodeTypes)
        {
            List<IGeocodeCapabilities> result = null;
            coreVersion = null;
            if (serverInfo != null && supportedGeocodeTypes != null)
            {
                try
                {
                    // The list exists before the request, so a successful reply that has no
                    // "geocode" operation returns an empty list rather than null.
                    result = new List<IGeocodeCapabilities>();
                    var requestUrlStr = serverInfo.ServerUri + RequestedCapability;
                    GeocodeCapabilitiesResponse geocodeCapabilities;
                    if (!GetJsonResponse(requestUrlStr, serverInfo, null, out geocodeCapabilities) || geocodeCapabilities == null)
                        return null;
                    coreVersion = geocodeCapabilities.CoreVersion;
                    // Filled only after a successful reply. Dictionary.Add throws on a key that is
                    // already present, so the dictionary has to be empty on entry; otherwise the
                    // method returns null through the general catch, and any keys added before the
                    // throw stay.
                    supportedGeocodeTypes.Add((int)GeocodeTypes.ADDRESS, true);
                    supportedGeocodeTypes.Add((int)GeocodeTypes.GEOGRAPHIC, true);
                    supportedGeocodeTypes.Add((int)GeocodeTypes.POSTAL, true);
                    supportedGeocodeTypes.Add((int)GeocodeTypes.CITIES, false);
                    supportedGeocodeTypes.Add((int)GeocodeTypes.POI, false);
                    supportedGeocodeTypes.Add((int)GeocodeTypes.STANDARDIZE_ONLY, false);
                    supportedGeocodeTypes.Add((int)GeocodeTypes.BROWSE, false);

                    foreach (var supportedOperation in geocodeCapabilities.SupportedOperations.Where(x => x.Name == "geocode"))
                    {
                        foreach (var supportedCountry in supportedOperation.SupportLevels)
                        {
                            foreach (var country in supportedCountry.Countries)
                            {
                                // GeocoderVersion is always empty, and both field lists start
                                // empty so that countries without optional inputs or outputs still
                                // get non-null lists.
                                var geocodeCapabilitiesObj = new ManagedGeocodeCapabilities
                                {
                                    Country = country.ToUpper(),
                                    CustomInputFields = new List<ICustomIOParamsDetails>(),
                                    CustomOutputFields = new List<ICustomIOParamsDetails>(),
                                    GeocoderVersion = string.Empty
                                };
                                // Optional inputs and outputs come from the support level, so
                                // every country in one level gets identical field lists.
                                foreach (var optionalInputsDetais in supportedCountry.UpdatedOptionalInputs)
                                {
                                    var geocodeCapabilitesCustomIOFields = new ManagedCustomIOParamsDetails()
                                    {
                                        Name = optionalInputsDetais.Name,
                                        Description = optionalInputsDetais.Description,
                                        Type = optionalInputsDetais.Type,
                                    };
                                    geocodeCapabilitiesObj.CustomInputFields.Add(geocodeCapabilitesCustomIOFields);
                                }

                                foreach (var optionalOutputsDetails in supportedCountry.UpdatedOptionalOutputs)
                                {
                                    var geocodeCapabilitesCustomIOFields = new ManagedCustomIOParamsDetails()
                                    {
                                        Name = optionalOutputsDetails.Name,
                                        Description = optionalOutputsDetails.Description,
                                        Type = optionalOutputsDetails.Type,
                                    };
                                    geocodeCapabilitiesObj.CustomOutputFields.Add(geocodeCapabilitesCustomIOFields);
                                }

                                // Allowed types come from the operation's "type" input, not the
                                // support level, so every country under one operation gets the
                                // same list.
                                geocodeCapabilitiesObj.AllowedGeocodeTypes = new List<string>();
                                foreach (var supportedGeocodeInput in supportedOperation.OptionalInputs.Where(y => y.Name == "type"))
                                {
                                    foreach (var geocodeCapability in supportedGeocodeInput.AllowedValuesWithDescriptions)
                                    {
                                        geocodeCapabilitiesObj.AllowedGeocodeTypes.Add(geocodeCapability.Value);
                                    }
                                }
                                if (geocodeCapabilitiesObj.AllowedGeocodeTypes.Count == 0)//For old servers that don't return allowed geocode types, we just add ADDRESS, GEOGRAPHIC, and POSTAL
                                {
                                    geocodeCapabilitiesObj.AllowedGeocodeTypes.Add("GEOGRAPHIC");
                                    geocodeCapabilitiesObj.AllowedGeocodeTypes.Add("POSTAL");
                                    geocodeCapabilitiesObj.AllowedGeocodeTypes.Add("ADDRESS");
                                }

                                result.Add(geocodeCapabilitiesObj);
                            }
                        }
                    }

                }
                catch (UriFormatException)
                {
                    throw;
                }
                catch (LiApiException)
                {
                    throw;
                }
                catch (WebException)
                {
                    throw;
                }
                catch (Exception)
                {
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Constructs the WebRequest, executes, gets the response and returns the json response object for that particular request. 
        /// </summary>
        /// <returns>true, if the request calls succeeds and is not null</returns>
        /// <exception cref="WebException">If creating the request fails the exception is rethrown; failures while reading the response return false</exception>
        public virtual bool GetJsonResponse<T>(string requestUrlStr, IServerInfo serverInfo, GeocodeRequest requests, out T objResponse) where T : class
        {
            // Chooses the HTTP call from T: GeocodeServiceResponses gets a POST of the requests to
            // the URL with "?country=" plus the first address's Country, and
            // GeocodeCapabilitiesResponse gets a GET that ignores the requests. Any other T
            // returns false with a null result.
            objResponse = default(T);
            WebRequest webrequest = null;
            var isWebRequestCreated = false;
            if (typeof(T) == typeof(GeocodeServiceResponses))
            {
                var country = requests?.Addresses?.FirstOrDefault()?.Country;
                // A missing country (no request, no addresses or a null Country) gives false
                // without contacting the server. The country is appended to the URL exactly as
                // given.
                isWebRequestCreated = country != null && CreatePostRequest(requestUrlStr + @"?country=" + country, requests, serverInfo, out webrequest);
            }
            else if (typeof(T) == typeof(GeocodeCapabilitiesResponse))
                isWebRequestCreated = CreateWebRequest(requestUrlStr, serverInfo, out webrequest);

            // Exceptions thrown while building the request propagate. Only failures while getting
            // or parsing the response are caught here and turned into false.
            if (isWebRequestCreated && webrequest != null)
            {
                try
                {
                    // The response is disposed as soon as it has been parsed.
                    using (var response = webrequest.GetResponse())
                    {
                        objResponse = JsonRequestFactory.GetJsonResponse<T>(response, null);
                    }
                }
                catch (Exception)
                {
                    isWebRequestCreated = false;
                }
            }
            return isWebRequestCreated;
        }

        /// <summary>
        /// Extracts all property names and attributes from the data contract class marked as DataMember.
        /// </summary>
        /// <param name="type">type param should be of the datacontract class</param>
        private static IEnumerable<string> GetDataMemberAttributesNames(Type type)
        {
            // Returns the Name set in each DataMember attribute, not the property name, and
            // includes attributes inherited through the property;
            // Preferences.ReturnAllCandidateInfo, for example, would give
            // "returnAllCandidateInfo". Properties without the attribute add nothing, and the list
            // is built once per call.
            return type.GetProperties().SelectMany(property => property.GetCustomAttributes(typeof(DataMemberAttribute), true).Cast<DataMemberAttribute>(), (property, attribute) => attribute.Name).ToList();
        }

        /// <summary>
        /// Values 0 to 6 follow declaration order. They are the keys GetCapabilities writes and the
        /// numbers read from IGeocodeConstraints.GeocodeType, so reordering the members changes
        /// both.
        /// </summary>
        public enum GeocodeTypes
        {
            ADDRESS,
            POSTAL,
            POI,
            CITIES,
            GEOGRAPHIC,
            STANDARDIZE_ONLY,
            BROWSE
        }
    }
}
