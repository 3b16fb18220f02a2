/*
 * Reads the geocode answer: a list of responses, each with candidates that carry a precision code,
 * formatted addresses, a point geometry and the matched Address. Per
 * AnswerBecomesResponsesPerInputAddress, the plug-in uses a response's position in the list as the
 * input key. It turns each candidate into one host response, so a response with no candidates
 * yields none.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TeltaTro.MiPro.MIGGAClient
{
    [DataContract]
    public class GeocodeServiceResponses
    {
        [DataMember(Name = "responses")]
        public List<GeocodeServiceResponse> Responses { get; set; }
    }

    [DataContract]
    public class GeocodeServiceResponse
    {
        [DataMember(Name = "candidates")]
        public List<Candidate> Candidates { get; set; }
    }

    [DataContract]
    public class LocalCandidate
    {
        [DataMember(Name = "formattedLocationAddress")]
        public string FormattedLocationAddress { get; set; }

        [DataMember(Name = "sourceDictionary")]
        public string SourceDictionary { get; set; }
    }

    [DataContract]
    public class Candidate : LocalCandidate
    {
        [DataMember(Name = "precisionCode")]
        public string PrecisionCode { get; set; }

        [DataMember(Name = "formattedStreetAddress")]
        public string FormattedStreetAddress { get; set; }

        [DataMember(Name = "geometry")]
        public Geometry Geometry { get; set; }

        [DataMember(Name = "address")]
        public Address Address { get; set; }
    }

    [DataContract]
    public class Geometry
    {
        /// <summary>
        /// Read as X then Y, so coordinates [1.5, -2.25] become X 1.5 and Y -2.25 in the tests.
        /// </summary>
        [DataMember(Name = "coordinates")]
        public List<double> Coordinates { get; set; }

        [DataMember(Name = "crs")]
        public Crs Crs { get; set; }
    }

    [DataContract]
    public class Crs
    {
        [DataMember(Name = "properties")]
        public CrsProperties Properties { get; set; }
    }

    [DataContract]
    public class CrsProperties
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
