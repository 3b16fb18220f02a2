// Stand-in for the geocoding server, on HttpListener: GET .../capabilities.json answers the capabilities
// file, POST .../geocode.json?country=XX matches each posted address against a CSV of reference addresses.
// Given an account and password, any request without those Basic credentials gets a 401 challenge.
// It reads the wire format with its own JSON code, not with the plug-in's classes.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GeocodeServer;

public static class Program
{
    private static readonly string[] MatchedFields = { "mainAddressLine", "areaName1", "areaName3", "postCode1" };
    private static readonly string[] CandidateFields = { "precisionCode", "formattedStreetAddress", "formattedLocationAddress", "sourceDictionary" };

    // dotnet run -- <prefix> [account password] [addresses.csv] [capabilities.json]
    public static void Main(string[] args)
    {
        string DataFile(string extension) => args.FirstOrDefault(a => a.EndsWith(extension)) ?? Path.Combine(AppContext.BaseDirectory, extension == ".csv" ? "addresses.csv" : "capabilities.json");
        var account = args.Skip(1).Where(a => !a.EndsWith(".csv") && !a.EndsWith(".json")).ToArray();
        Start(args[0], account.FirstOrDefault(), account.Skip(1).FirstOrDefault(), DataFile(".csv"), DataFile(".json"));
        Console.WriteLine("Listening on " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix, string account, string password, string addressesPath, string capabilitiesPath)
    {
        var lines = File.ReadAllLines(addressesPath).Where(l => l.Trim().Length > 0).ToList();
        var header = lines[0].Split(',');
        var rows = lines.Skip(1).Select(l => header.Zip(l.Split(',')).ToDictionary(p => p.First, p => p.Second)).ToList();
        var capabilities = File.ReadAllBytes(capabilitiesPath);
        var credentials = account == null ? null : "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(account + ":" + password));
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                var request = context.Request;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} {body}");
                var answer = Array.Empty<byte>();
                if (credentials != null && request.Headers["Authorization"] != credentials)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"geocode\"");
                }
                else if (request.Url.AbsolutePath.EndsWith("/capabilities.json"))
                    answer = capabilities;
                else if (request.Url.AbsolutePath.EndsWith("/geocode.json") && request.HttpMethod == "POST")
                    answer = Encoding.UTF8.GetBytes(Geocode(rows, JsonNode.Parse(body), request.QueryString["country"]).ToJsonString());
                else
                    context.Response.StatusCode = 404;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer);
                context.Response.Close();
            }
        });
        return listener;
    }

    private static JsonObject Geocode(List<Dictionary<string, string>> rows, JsonNode request, string country)
    {
        var max = (int?)request["preferences"]?["maxReturnedCandidates"] ?? 0;
        var responses = new JsonArray();
        foreach (var address in request["addresses"].AsArray())
        {
            var candidates = rows
                .Where(row => string.Equals(row["country"], country, StringComparison.OrdinalIgnoreCase)
                    && MatchedFields.All(f => string.IsNullOrEmpty((string)address[f]) || string.Equals(row[f], (string)address[f], StringComparison.OrdinalIgnoreCase)))
                .Take(max > 0 ? max : int.MaxValue)
                .Select(row => (JsonNode)Candidate(row, address["customFields"]));
            responses.Add(new JsonObject { ["candidates"] = new JsonArray(candidates.ToArray()) });
        }
        return new JsonObject { ["responses"] = responses };
    }

    private static JsonObject Candidate(Dictionary<string, string> row, JsonNode customFields)
    {
        var candidate = new JsonObject();
        var address = new JsonObject();
        foreach (var (name, value) in row.Where(f => f.Key != "x" && f.Key != "y"))
            (CandidateFields.Contains(name) ? candidate : address)[name] = value;
        address["customFields"] = customFields?.DeepClone() ?? new JsonObject();
        candidate["address"] = address;
        var coordinates = new JsonArray(double.Parse(row["x"], CultureInfo.InvariantCulture), double.Parse(row["y"], CultureInfo.InvariantCulture));
        candidate["geometry"] = new JsonObject
        {
            ["type"] = "Point",
            ["coordinates"] = coordinates,
            ["crs"] = new JsonObject { ["type"] = "name", ["properties"] = new JsonObject { ["name"] = "epsg:4326" } }
        };
        return candidate;
    }
}
