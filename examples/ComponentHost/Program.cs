// Runs a built component zip the way a host does.
// Usage: ComponentHost <component.zip> <config.json> [input]
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using ElviTor.Common;
using ElviTor.Component.Common;
using ElviTor.Component.IComponents;
using ElviTor.Libs.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The zip and the config file are required; the input string is optional.
if (args.Length < 2)
{
    Console.WriteLine("Usage: ComponentHost <component.zip> <config.json> [input]");
    return 1;
}
MustacheExt.initRegisterTags();

var deps = new Dictionary<string, byte[]>();
var languages = new Dictionary<string, string>();
byte[] componentBytes = null;
using (var zip = ZipStorer.Open(args[0], FileAccess.Read))
{
    foreach (var entry in zip.ReadCentralDir())
    {
        zip.ExtractFile(entry, out var bytes);
        // The deps test must come before the plain .dll test, or a dependency would be taken as
        // the component.
        if (entry.FilenameInZip.StartsWith("deps/") && entry.FilenameInZip.EndsWith(".dll"))
            deps[Path.GetFileNameWithoutExtension(entry.FilenameInZip)] = bytes;
        else if (entry.FilenameInZip.StartsWith("Resources/"))
            languages[Path.GetFileNameWithoutExtension(entry.FilenameInZip)] = Encoding.UTF8.GetString(bytes);
        else if (entry.FilenameInZip.EndsWith(".dll"))
            componentBytes = bytes;
    }
}

// Assemblies the host lacks come from the package's deps/.
AssemblyLoadContext.Default.Resolving += (context, name) =>
    deps.TryGetValue(name.Name!, out var bytes) ? context.LoadFromStream(new MemoryStream(bytes)) : null;

// Without a component .dll, componentBytes is null and this throws.
var assembly = AssemblyLoadContext.Default.LoadFromStream(new MemoryStream(componentBytes!));
// Takes the first concrete BaseComponent subclass; First throws InvalidOperationException when
// there is none.
var type = assembly.GetTypes().First(t => typeof(BaseComponent).IsAssignableFrom(t) && !t.IsAbstract);
// The component type needs a public parameterless constructor.
var component = (BaseComponent)Activator.CreateInstance(type)!;
foreach (var language in languages)
    component.Languages.ToLoadLanguage(language.Key, language.Value);

component.BaseManager = new BaseComponentRunManager { Logger = new ComponentLogger(), Browser = new BrowserOperate() };
component.componentConfig = JToken.Parse(File.ReadAllText(args[1]));
// The input is handed over as the raw command-line string, or null when absent.
component.inputDatas = args.Length > 2 ? args[2] : null;
Console.WriteLine($"Running {component.Name} ({type.FullName})");
component.Execute();
Console.WriteLine("Output: " + JsonConvert.SerializeObject(component.outputDatas));
// Exit code 0 after a run, 1 for missing arguments.
return 0;
