// Stand-in for the desktop host program: loads the plug-in through MEF, as the host does, and runs its
// jobs from the command line. Not the host itself: no window, no sign-in prompt, no map.
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Reflection;
using TeltaTro.MiPro.MiGeocode;

namespace Host;

public static class Program
{
    // capabilities <serverUri> [Name=value ...]
    // geocode <serverUri> [Name=value ...] < addresses.txt   (one address a line: Name=value;Name=value)
    public static int Main(string[] args)
    {
        var serverInfo = new ManagedServerInfo { ServerUri = args[1] };
        var constraints = new ManagedGeocodeConstraints();
        foreach (var (name, value) in args.Skip(2).Select(Pair))
        {
            if (!Set(serverInfo, name, value) && !Set(constraints, name, value))
                constraints.LocalConstraints[name] = value;
        }
        try
        {
            var client = LoadClient(AppContext.BaseDirectory);
            if (args[0] == "capabilities")
            {
                var supportedGeocodeTypes = new Dictionary<int, bool>();
                var capabilities = client.GetCapabilities(serverInfo, out var coreVersion, ref supportedGeocodeTypes);
                if (capabilities == null)
                    return NoResult();
                Console.WriteLine("Core version: " + coreVersion);
                Console.WriteLine("Supported geocode types: " + string.Join(", ", supportedGeocodeTypes.Select(t => t.Key + "=" + t.Value)));
                foreach (var capability in capabilities)
                {
                    Console.WriteLine($"{capability.Country}: {string.Join(", ", capability.AllowedGeocodeTypes)}");
                    foreach (var field in capability.CustomInputFields)
                        Console.WriteLine($"  input {field.Name} ({field.Type}): {field.Description}");
                    foreach (var field in capability.CustomOutputFields)
                        Console.WriteLine($"  output {field.Name} ({field.Type}): {field.Description}");
                }
                return 0;
            }
            var requests = new List<IGeocodeRequest>();
            for (string line; (line = Console.ReadLine()) != null;)
            {
                if (line.Trim().Length == 0)
                    continue;
                var request = new ManagedGeocodeRequest();
                foreach (var (name, value) in line.Split(';').Select(Pair))
                {
                    if (!Set(request, name, value))
                        request.CustomFields[name] = value;
                }
                requests.Add(request);
            }
            var responses = requests.Count == 1 ? client.Geocode(serverInfo, requests[0], constraints) : client.Geocode(serverInfo, requests, constraints);
            if (responses == null)
                return NoResult();
            foreach (var response in responses)
            {
                Console.WriteLine(string.Join("; ", typeof(IGeocodeResponse).GetProperties().Select(p => p.Name + "=" +
                    (p.GetValue(response) is Dictionary<string, string> fields ? "{" + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)) + "}" : p.GetValue(response)))));
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.GetType().FullName + ": " + e.Message);
            return 1;
        }
    }

    public static IGeocodeClient LoadClient(string directory)
    {
        var catalog = new AssemblyCatalog(Assembly.LoadFrom(Path.Combine(directory, "TeltaTro.MiPro.MIGGAClient.dll")));
        return new CompositionContainer(catalog).GetExports<IGeocodeClient, IDictionary<string, object>>()
            .First(export => "Global Geocoder".Equals(export.Metadata["Service"])).Value;
    }

    private static int NoResult()
    {
        Console.WriteLine("No result.");
        return 0;
    }

    private static (string, string) Pair(string text)
    {
        var parts = text.Split('=', 2);
        return (parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : string.Empty);
    }

    // Sets a property by name, ignoring case, as GeocodeClient does
    private static bool Set(object target, string name, string value)
    {
        var property = target.GetType().GetProperties().FirstOrDefault(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
        property?.SetValue(target, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
        return property != null;
    }
}
