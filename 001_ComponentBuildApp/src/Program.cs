/*
 * Builds one component from components/<name> into a zip package. It reads package.json, fills
 * placeholder strings and the backend .cs sources with its values, and runs the bundled dotnet SDK
 * on the backend project. It then copies the dependency dlls listed in the build's .deps.json and
 * zips them with the main dll, pdb, package.json, Resources and dist files. ComponentBuild keeps a
 * fixed order because each step sets static state the next one reads: ignore lists, then name,
 * key, version and project paths, then build output, then the zip. Editor builds also load the
 * finished zip into this process and write a descriptor file beside it.
 */
namespace ComponentBuildApp;

using CommandLine;
using ElviTor.ComponentRun;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

internal class Program
{
    /// <summary>
    /// Used both as the -r runtime of the build and as the extra output folder of editor builds, so
    /// both places see the same value; an unrecognised OS keeps win-x64.
    /// </summary>
    private static string targetOS = "win-x64";
    #region 全局参数
    /// <summary>
    /// 项目运行目录
    /// </summary>
    private static string BasePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;

    private static readonly string tempPath = "temp";
    /// <summary>
    /// 组件名称
    /// </summary>
    public static string ComponentName { get; set; } = "{{dev_name}}";
    /// <summary>
    /// Key
    /// </summary>
    public static string ComponentKey { get; set; } = "{{key}}";
    /// <summary>
    /// 组件版本
    /// </summary>
    public static string ComponentVersion { get; set; } = "{{version}}";

    /// <summary>
    /// 项目路径
    /// </summary>
    static string ComponentProjectPath { get; set; } = "";
    /// <summary>
    /// 项目路径
    /// </summary>
    static string ComponentPackagePath { get; set; } = "";
    /// <summary>
    /// 项目csproj文件
    /// </summary>
    static string ComponentProjectFile { get; set; } = "";
    /// <summary>
    /// 项目csproj文件
    /// </summary>
    static string ComponentProjectFileName { get; set; } = "";
    #endregion
    /// <summary>
    /// 计时器
    /// </summary>
    private static Stopwatch sw = new Stopwatch();

    /// <summary>
    /// 黑名单dll
    /// </summary>
    static List<string> IgnoreDllListEditor = new List<string>() { 
        "ElviTor.Component/1.0.0.0",
        "ElviTor.Libs/1.0.0.0",
        "Spire.Pdf/8.9.16.0",
        "Scriban/1.0.0",
        "SqlSugar/5.1.4.167",
    };
    /// <summary>
    /// Entries use the "Name/Version" form of .deps.json target keys; LoadDefaultIgnoreDll appends
    /// to one of the two lists, and GetComponentDeps checks both.
    /// </summary>
    static List<string> IgnoreDllList = new List<string>() {
        "ElviTor.Component/1.0.0",
        "ElviTor.Libs/1.0.0",
        "Spire.Pdf/8.9.16.0",
        "Scriban/1.0.0",
        "SqlSugar/5.1.4.167",
    }; 

    #region 参数定义 
    /// <summary>
    /// Parsed from the command line by Main; every field has a default, so running with no
    /// arguments builds the default component in Debug as an editor package.
    /// </summary>
    public class Options
    {

        /// <summary>
        /// Combined with BasePath in ZipComponent; a relative value lands under the application
        /// directory, while an absolute value replaces BasePath as Path.Combine does.
        /// </summary>
        [Option('z', "zipPath", Required = false, HelpText = "Component zip path.")]
        public string ZipPath { get; set; } = "dist";

        /// <summary>
        /// Passed to "dotnet build -c" and also used as the folder name under backend/bin, so the
        /// zip and deps steps look where the build wrote its output.
        /// </summary>
        [Option('c', "configuration", Required = false, HelpText = "Default is Debug or Release")]
        public string Configuration { get; set; } = "Debug";

        /// <summary>
        /// Selects the folder under components/; the static ComponentName used in log lines and
        /// file names comes from dev_name in package.json instead.
        /// </summary>
        [Option('n', "name", Required = false, HelpText = "Component name.")]
        public string ComponentName { get; set; } = "InsertExcelData";

        /// <summary>
        /// Compared against the exact string "true" in every branch, so any other value, including
        /// "True", takes the non-editor path.
        /// </summary>
        [Option('i', "isEditor", Required = false, HelpText = "是否编辑器打包")]
        public string isEditor { get; set; } = "true";

        [Option('e', "env", Required = false, HelpText = "Edit/Debug")]
        public string Environment { get; set; } = "Debug";
    }
    #endregion


    static void Main(string[] args)
    {
        // Picks the runtime identifier for the current platform; it must be set before
        // ComponentBuild, which reads targetOS in the build arguments and the output paths.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            targetOS = "win-x64";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            targetOS = "linux-x64";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            targetOS = "osx-x64";
        }
        // UTF-8 console output lets the non-ASCII package values and the build lines echoed by
        // Process_OutputDataReceived print intact.
        Console.OutputEncoding = Encoding.UTF8;
        // ComponentBuild runs only when parsing succeeds; on bad or help arguments the default
        // parser prints its messages and nothing is built.
        CommandLine.Parser.Default.ParseArguments<Options>(args)
                       .WithParsed(o =>
                       {
                           ComponentBuild(o);
                       });
    }



    /// <summary>
    /// 构建组件
    /// </summary>
    static void ComponentBuild(Options o)
    {
        // Paths that end with Environment.Exit skip the closing timing line, so "Build Complete"
        // appears only when every step returns normally.
        sw.Start();
        // The ignore lists must be filled before GetComponentDeps runs inside ZipComponent, and
        // LoadComponentConfig must set the project file before the build starts.
        LoadDefaultIgnoreDll(o);
        LoadComponentConfig(o);
        DotnetPublishComponent(o);
        ZipComponent(o);
        sw.Stop();
        Console.WriteLine($"Build Complete {sw.ElapsedMilliseconds} ms");
    }

    /// <summary>
    ///  读取组件配置文件
    /// </summary>
    /// <param name="o"></param>
    static void LoadComponentConfig(Options o)
    {
        // Resolved from the application directory, not the working directory, so the components
        // folder has to sit beside the executable.
        ComponentPackagePath = Path.Combine(BasePath, "components", o.ComponentName, "package.json");
        if (!File.Exists(ComponentPackagePath))
        {
            Console.WriteLine("Error: Component " + o.ComponentName + " not exist.");
            // Nothing is built for a component that does not exist.
            Environment.Exit(1);
        }
        // The untyped deserialization result serves as render data for every placeholder below, in
        // this method's fields and in the source files.
        var package = JsonConvert.DeserializeObject(File.ReadAllText(ComponentPackagePath, Encoding.UTF8));
        // Each property starts as a placeholder such as "{{dev_name}}" and is rendered once here;
        // after that it holds plain text, which ToTemplateCompile passes through unchanged.
        ComponentName = ComponentName.ToTemplateCompile(package);
        ComponentKey = ComponentKey.ToTemplateCompile(package);
        ComponentVersion = ComponentVersion.ToTemplateCompile(package);


        // Parent of the package.json path is the component folder, which holds backend/, optional
        // dist/ and package.json itself.
        ComponentProjectPath = new DirectoryInfo(ComponentPackagePath).Parent.FullName;
        if (!Directory.Exists(ComponentProjectPath))
        {
            Console.WriteLine("not found  " + ComponentProjectPath + " ");
            return;
        }
        // Only .cs files directly in backend are rewritten, in place and line by line. Lines
        // lacking both "{{" and "}}" stay as they are, and a tag split across two lines is not
        // rendered. Because the files on disk are overwritten, a second run finds the placeholders
        // already replaced.
        var filepaths = Directory.GetFiles(Path.Combine(ComponentProjectPath, "backend"), "*.cs");
        
        foreach (var item in filepaths)
        {
            var lines = File.ReadAllLines(item, Encoding.UTF8);
            lines = lines.Select(u => u.ToTemplateCompile(package)).ToArray();
            File.WriteAllLines(item, lines, Encoding.UTF8);
        }
        // Takes the first .csproj in backend; its name without extension is the base name expected
        // for the built dll, pdb and .deps.json.
        ComponentProjectFile = Directory.GetFiles(Path.Combine(ComponentProjectPath, "backend"), "*.csproj").FirstOrDefault();
        ComponentProjectFileName = Path.GetFileNameWithoutExtension(ComponentProjectFile);
    }

    /// <summary>
    /// 编译组件
    /// </summary>
    /// <param name="o"></param>
    static void DotnetPublishComponent(Options o)
    {
        // Runs the dotnet executable from the sdk folder beside this program rather than one on
        // PATH.
        Process process = new Process();
        // Non-editor builds add AppendRuntimeIdentifierToOutputPath=false, so their output path
        // has no runtime folder; editor builds keep it, matching the paths composed in
        // ZipComponent and GetComponentDeps.
        process.StartInfo = new ProcessStartInfo
        {
            FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sdk", RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "dotnet.exe" : "dotnet"),
            Arguments = $"build -c {o.Configuration} -r {targetOS} {(o.isEditor == "true" ? "" : "-p:AppendRuntimeIdentifierToOutputPath=false")} \"{ComponentProjectFile}\"  -p:NoWarn=NU1605 --nowarn:MSB3277,MSB3202,NU1503,CS1591,CS0168",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
            CreateNoWindow = true,
        };
        // Without EnableRaisingEvents the Exited handler is never raised.
        process.EnableRaisingEvents = true;

        process.Exited += new EventHandler(Process_Exited);
        // Set after StartInfo is assigned but before Start, so the build's output is decoded as
        // UTF-8.
        process.StartInfo.StandardOutputEncoding = Encoding.UTF8;
        process.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);
        process.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);

        process.Start();

        // Asynchronous reads can only begin after Start. Reading both streams keeps the child from
        // stalling on a full pipe; error lines are read and dropped by their empty handler, and
        // only stdout is echoed.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        // A failed build stops here, so a dll left by an earlier build is never zipped.
        process.WaitForExit();
        // Any non-zero exit code ends this whole program with code 1.
        if (process.ExitCode != 0)
        {
            Console.WriteLine(ComponentName + "  Build failed. ");
            Environment.Exit(1);
        }

    }

    /// <summary>
    /// 打包组件
    /// </summary>
    /// <param name="o"></param>
    static void ZipComponent(Options o)
    {
        //构建输出路径
        string ComponentOutputPath = Path.Combine(ComponentProjectPath, "backend", "bin", o.Configuration);
        // Editor output lives under an extra runtime folder, which gets its own copy of
        // package.json (overwritten on each run) and is created if the build did not make it.
        if (o.isEditor == "true")
        {
            ComponentOutputPath = Path.Combine(ComponentOutputPath, targetOS);
            if (!Directory.Exists(ComponentOutputPath))
            {
                Directory.CreateDirectory(ComponentOutputPath);
            }
            File.Copy(Path.Combine(new DirectoryInfo(ComponentPackagePath).Parent.FullName, "package.json"), Path.Combine(ComponentOutputPath, "package.json"), true);
        }
        //构建依赖
        var deps = GetComponentDeps(o);
       
        // The deps folder is deleted and recreated on every run, so it only ever holds dlls copied
        // for this build.
        string tempOutputPath = Path.Combine(ComponentOutputPath, "deps");
        if (Directory.Exists(tempOutputPath)) Directory.Delete(tempOutputPath, true);
        Directory.CreateDirectory(tempOutputPath);

        var i = 0;
        // Polls until the new folder shows up: i runs 0 to 5, so at most 6 one-second sleeps
        // before moving on either way.
        while (!Directory.Exists(tempOutputPath) && i <= 5)
        {
            i++;
            System.Threading.Thread.Sleep(1000);
        }

        // deps is null when the .deps.json file is missing; the deps folder then stays empty and
        // the zip gets no deps entries.
        if (deps != null)
        {
            foreach (var item in deps)
            {
                // Each value is a bare dll file name; a dependency whose dll is not in the output
                // folder is skipped without a message.
                if (File.Exists(Path.Combine(ComponentOutputPath, item.Value)))
                {
                    Console.WriteLine("Copy deps:" + item.Value + " =>" + Path.Combine(tempOutputPath, item.Value));
                    File.Copy(Path.Combine(ComponentOutputPath, item.Value), Path.Combine(tempOutputPath, item.Value), true);
                }
            }
        }
        // Created if needed, then polled with the same six-try, one-second loop as the deps
        // folder.
        string packageOutPath = Path.Combine(BasePath, o.ZipPath);
        if (!Directory.Exists(packageOutPath)) Directory.CreateDirectory(packageOutPath);
        i = 0;
        while (!Directory.Exists(packageOutPath) && i <= 5)
        {
            i++;
            System.Threading.Thread.Sleep(1000);
        }

        if (File.Exists(Path.Combine(packageOutPath, ComponentName + "_" + ComponentVersion + ".zip"))) File.Delete(Path.Combine(packageOutPath, (ComponentName + "_" + ComponentVersion + ".zip")));
        i = 0;
        while (File.Exists(Path.Combine(packageOutPath, ComponentName + "_" + ComponentVersion + ".zip")) && i <= 5)
        {
            i++;
            System.Threading.Thread.Sleep(1000);
        }
        //构建
        if (!File.Exists(Path.Combine(ComponentOutputPath, ComponentProjectFileName + ".dll")))
        {
            // Returns normally rather than exiting, so no zip is made yet the run still prints
            // "Build Complete".
            Console.WriteLine(ComponentName + "  Build failed. ");
            return;
        }

        //压缩Zip! 
           
        using (ZipFile zipFile = ZipFile.Create(Path.Combine(packageOutPath, (ComponentKey + "_" + ComponentVersion + ".zip"))))
        {
            // Added files are staged and written into the archive only by CommitUpdate.
            zipFile.BeginUpdate();
            zipFile.Add(Path.Combine(ComponentOutputPath, ComponentProjectFileName + ".dll"), (ComponentProjectFileName + ".dll"));
            zipFile.Add(Path.Combine(ComponentOutputPath, ComponentProjectFileName + ".pdb"), (ComponentProjectFileName + ".pdb"));
            // Scans only the top level of the component folder, adding files whose names end in
            // package.json at the archive root.
            foreach (var file in Directory.GetFiles((Path.Combine(ComponentProjectPath))))
            {
                if(file.EndsWith("package.json"))
                    zipFile.Add(file, Path.GetFileName(file));
            }
            // Copied dependencies go under deps/, the prefix GetComponentHyyc uses to tell them
            // from the component dll.
            foreach (var item in Directory.GetFiles(tempOutputPath))
            {
                zipFile.Add(item, Path.Combine("deps", Path.GetFileName(item)));
            }
            // Resource files go under Resources/, where GetComponentHyyc reads each one as a
            // language JSON file.
            if (Directory.Exists(Path.Combine(ComponentProjectPath, "backend", "Resources")))
            { 
                foreach (var file in Directory.GetFiles(Path.Combine(ComponentProjectPath, "backend", "Resources")))
                {
                    zipFile.Add(file, Path.Combine("Resources", Path.GetFileName(file)));
                } 
            }

            // Every dist file except package.json is stored under ui/.
            if (Directory.Exists(Path.Combine(ComponentProjectPath , "dist")))
            {
                foreach (var file in Directory.GetFiles(Path.Combine(ComponentProjectPath, "dist")))
                {
                    if(!file.EndsWith("package.json"))
                        zipFile.Add(file, Path.Combine("ui", Path.GetFileName(file)));
                }
            }
            zipFile.CommitUpdate();
        }

        var zipPath = Path.Combine(packageOutPath, (ComponentKey + "_" + ComponentVersion + ".zip"));

        // For editor builds the printed path swaps ".zip" for ".hyyc", and it is printed whether
        // or not GetComponentHyyc wrote a file.
        if (o.isEditor == "true")
        {
            if (File.Exists(zipPath))
                GetComponentHyyc(zipPath, ComponentName, ComponentProjectFile);
            Console.WriteLine("OutPath: " + zipPath.Replace(".zip", ".hyyc"));
        }
        else
        {
            Console.WriteLine("OutPath: " + Path.Combine(packageOutPath, (ComponentKey + "_" + ComponentVersion + ".zip")));
        }

    }

    /// <summary>
    /// 加载工程信息
    /// 生成Hyyc
    /// </summary>
    /// <param name="zipPath"></param>
    /// <param name="componentName"></param>
    static void GetComponentHyyc(string zipPath, string componentName, string projectPath)
    {
        // Collects the descriptor fields while the archive is read; nothing is written unless a
        // component instance is created.
        var componentFile = new ElviTor.ComponentRun.ComponentConfigFile();


        string category = "";
        // Stays null unless a component type is instantiated. Any exception below leaves it null
        // or sets it null, and a null value skips writing the descriptor.
        ElviTor.Component.IComponents.BaseComponent baseComponent = null;
        // Starts empty and is replaced by package.json. An indexer lookup of a missing key such as
        // dev_name throws, while "??" only covers keys whose value is null.
        Dictionary<string, string> info = new Dictionary<string, string>();
        try
        {
            #region 压缩包!
            // Failures opening or closing the archive fall into an empty catch, leaving
            // baseComponent as it was.
            try
            {
                using (var zip = ElviTor.Libs.Common.ZipStorer.Open(zipPath, FileAccess.Read))
                {
                    try
                    {
                        //获取依赖
                        foreach (var entry in zip.ReadCentralDir())
                        {
                            var EntryFileName = entry.FilenameInZip;
                            //依赖
                            if (EntryFileName.EndsWith(".dll") && EntryFileName.StartsWith("deps/"))
                            {
                                // Loads dependency assemblies from bytes into the running domain
                                // before the component dll is inspected in a later pass.
                                zip.ExtractFile(entry, out var entryBytes);
                                AppDomain.CurrentDomain.Load(entryBytes);
                            }
                            //描述
                            if (EntryFileName.EndsWith("package.json"))
                            {
                                zip.ExtractFile(entry, out var entryBytes);
                                var content = Encoding.Default.GetString(entryBytes);

                                // Every value must convert to a string; a nested object or array
                                // makes this throw, which the catch below handles.
                                info = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);

                                componentFile.DevName = info["dev_name"] ?? "";

                            }
                            //描述
                            if (EntryFileName.EndsWith("locales.json"))
                            {
                                zip.ExtractFile(entry, out var entryBytes);
                                var content = Encoding.Default.GetString(entryBytes);
                                // Keeps the last line of the trimmed file with "name:" removed,
                                // for example "a\r\nname: Tools" becomes "Tools". The split is on
                                // each newline character, so blank pieces between \r and \n do not
                                // change the last element.
                                category = content.Trim().Split(Environment.NewLine.ToCharArray())[content.Trim().Split(Environment.NewLine.ToCharArray()).Length - 1];
                                category = category.Replace("name:", "").Trim();
                            }
                        }

                        //获取DLL
                        foreach (var entry in zip.ReadCentralDir())
                        {
                            var EntryFileName = entry.FilenameInZip;
                            //依赖
                            if (EntryFileName.EndsWith(".dll") && EntryFileName.StartsWith("deps"))
                            {
                                zip.ExtractFile(entry, out var entryBytes);
                                AppDomain.CurrentDomain.Load(entryBytes);
                            }
                        }
                        //加载组件文件
                        foreach (var entry in zip.ReadCentralDir())
                        {

                            var EntryFileName = entry.FilenameInZip;
                            #region 加载组件文件
                            // Any dll outside deps is treated as component code; if several
                            // contain a matching type, the last one read wins.
                            if (EntryFileName.EndsWith(".dll") && !EntryFileName.StartsWith("deps"))
                            {
                                zip.ExtractFile(entry, out var entryBytes);
                                var assembly = AppDomain.CurrentDomain.Load(entryBytes);

                                var assemblyTypes = assembly.GetTypes();
                                foreach (var t in assemblyTypes)
                                {
                                    // Takes the first type in the dll assignable to the component
                                    // base. An abstract or parameterless-constructor-less match
                                    // makes CreateInstance throw, and the catch then drops the
                                    // component.
                                    if (typeof(ElviTor.Component.IComponents.BaseComponent).IsAssignableFrom(t))
                                    {
                                        baseComponent = Activator.CreateInstance(t) as ElviTor.Component.IComponents.BaseComponent;
                                        baseComponent.DevName = info["dev_name"] ?? "";
                                        // The "1.0.0" fallback only applies when the key exists
                                        // with a null value; a missing key throws.
                                        baseComponent.Version = info["version"] ?? "1.0.0";
                                        baseComponent.Key = info["key"] ?? "";
                                        baseComponent.Category = info.ContainsKey("category") ? info["category"] : "Other";

                                        if (baseComponent.ObjectConfig != null)
                                            baseComponent.ObjectConfig.Category = baseComponent.Category.ToString();

                                        baseComponent.Tags = info.ContainsKey("tags") ? info["tags"] : "";
                                        // Parsed with decimal.Parse under the current culture; a
                                        // value that is not a number throws and drops the
                                        // component.
                                        baseComponent.SortId = info.ContainsKey("sort_id") ? decimal.Parse(info["sort_id"] ?? "0") : 0;
                                        baseComponent.UserId = 0;
                                        break;
                                    }
                                }

                            }

                            #endregion 加载组件文件
                        }
                        //加载语言
                        foreach (var entry in zip.ReadCentralDir())
                        {
                            // Every entry under Resources/ is read as a language file keyed by its
                            // file name, e.g. "Resources/en.json" gives "en" in both dictionaries.
                            // A non-JSON file throws, and so does a null baseComponent.
                            var language = "zh";
                            language = Path.GetFileName(entry.FilenameInZip).Replace(".json", "");
                            //获取 Resources
                            if (entry.FilenameInZip.StartsWith("Resources/"))
                            {
                                zip.ExtractFile(entry, out var entryBytes);
                                //读取Resources文件
                                var languageJson = Encoding.UTF8.GetString(entryBytes);
                                componentFile.Languages[language] = JsonConvert.DeserializeObject<Dictionary<string, string>>(languageJson);

                                language = Path.GetFileNameWithoutExtension(entry.FilenameInZip);
                                baseComponent.Languages.ToLoadLanguage(language, languageJson);
                            }
                        }
                        // The hash covers the whole zip file as written, stored as 64 lowercase
                        // hex characters, e.g. byte 0xAB becomes "ab".
                        var zipBytes = System.IO.File.ReadAllBytes(zipPath);
                        using (var sha = SHA256.Create())
                        {
                            var hash = sha.ComputeHash(zipBytes);
                            var sha256 = ToStringByByteArray(hash).ToLower();
                            componentFile.Datas["SHA256"] = sha256;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Load component zip " + zipPath + " error:"+componentName+" "+ex.Message+"！");
                        // A descriptor missing its languages or hash is not written.
                        baseComponent = null;
                    }
                    //关闭压缩句柄
                    zip.Close();
                }
            }
            catch (Exception)
            {
            }
            #endregion



        }
        catch (Exception)
        {
        }

        // A descriptor is produced only when a component was instantiated and every earlier step
        // succeeded.
        if (baseComponent != null)
        {
               
            //获取配置并保存hyyc文件
            componentFile.ComponentType = ElviTor.Libs.ComponentType.Component;
            componentFile.Key = baseComponent.Key;
            componentFile.SortId = baseComponent.SortId;
            componentFile.Category = baseComponent.Category.ToString();
            componentFile.Version = baseComponent.Version;
            componentFile.Tags = baseComponent.Tags;
            // The full zip bytes are embedded in the descriptor under
            // FileBytes["component"]["<Key>_<Version>"].
            var bytes = System.IO.File.ReadAllBytes(zipPath);

            // Input, output and default configuration are stored as JSON strings, not as objects.
            componentFile.ComponentInput = JsonConvert.SerializeObject(baseComponent.inputTypeConfigs);
            componentFile.ComponentOutput = JsonConvert.SerializeObject(baseComponent.outputTypeConfigs);
            componentFile.ComponentDefaultConfig = JsonConvert.SerializeObject(baseComponent.ComponentDefaultConfig);
            componentFile.UserId = baseComponent.UserId;
            // The descriptor is written only on Windows, so other platforms end with the zip
            // alone.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // TryAdd keeps an existing "component" map, so the indexer below adds to it or
                // overwrites the same key.
                componentFile.FileBytes.TryAdd("component", new Dictionary<string, byte[]>());
                componentFile.FileBytes["component"][$"{componentFile.Key}_{componentFile.Version}"] = bytes;
                // The path passed on has every ".zip" removed, e.g. "dist/k_1.0.0.zip" becomes
                // "dist/k_1.0.0".
                componentFile.ToWriteComponentConfigFile(zipPath.Replace(".zip", ""));
            }
        }
    }

    /// <summary>
    /// Formats each byte as two uppercase hex digits, e.g. 10 becomes "0A", so a 32-byte hash gives
    /// 64 characters; it also prints the result.
    /// </summary>
    public static string ToStringByByteArray(byte[] array)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            sb.Append(string.Format("{0:X2}", array[i]));
        }
        Console.WriteLine("SHA256:" + sb.ToString());
        return sb.ToString();
    }
    /// <summary>
    /// 获取组件依赖
    /// </summary>
    /// <param name="o"></param>
    static Dictionary<string, string> GetComponentDeps(Options o)
    {
        // Must compose the same output path as ZipComponent, because the dll names returned here
        // are looked up in that folder.
        string ComponentOutputPath = Path.Combine(ComponentProjectPath, "backend", "bin", o.Configuration);
        if (o.isEditor == "true")
        {
            ComponentOutputPath = Path.Combine(ComponentOutputPath, targetOS);
        }

        string depsFilePath = Path.Combine(ComponentOutputPath, ComponentProjectFileName + ".deps.json");
        if (!File.Exists(depsFilePath))
        {
            Console.WriteLine("File not exist " + depsFilePath);
            return null;
        }

        // Its runtimeTarget name is the key under targets whose entries list every library this
        // build resolved.
        var json = JObject.Parse(File.ReadAllText(depsFilePath, Encoding.UTF8));
        string targetKey = json["runtimeTarget"]["name"].ToString();

        var dependencies = json["targets"][targetKey];

        var deps = new Dictionary<string, string>();

        foreach (JProperty propertyjson in dependencies)
        {
     
            // Strips the "/Version" suffix so the project's own entry can be matched by name and
            // skipped.
            string packageName = propertyjson.Name;
            if (packageName.IndexOf("/") > -1)
            {
                packageName = packageName.Substring(0, packageName.IndexOf("/"));
            }
            if (packageName == ComponentProjectFileName)
            {
               continue;
            }
            // Editor builds load IgnoreDeps into IgnoreDllListEditor, other builds into
            // IgnoreDllList; exact name and version, such as "ElviTor.Libs/1.0.0", must match.
            if (IgnoreDllList.Contains(propertyjson.Name) || IgnoreDllListEditor.Contains(propertyjson.Name))
                continue;
            //复制依赖
            Console.WriteLine("Copy " + propertyjson.Name);
            if(propertyjson.Name.Contains("Scriban"))
                Console.WriteLine("=>" + propertyjson.Name);

            // Only libraries with a runtime section contribute, and only their first runtime
            // asset. For example, "Name/Version" with first asset "lib/<tfm>/Name.dll" yields the
            // entry "Name\Version" → "Name.dll".
            JObject obj = propertyjson.Value as JObject;
            if (obj.ContainsKey("runtime"))
            {
                if ( propertyjson.Name.Contains("AppBase"))
                {
                    Console.WriteLine("got");
                }
                var runtime = obj["runtime"].First as JProperty;
                Console.WriteLine(propertyjson.Name + ":" + runtime.Name);
                // Keys are unique target names, so Add does not meet duplicates; only the value is
                // used when copying files.
                deps.Add(propertyjson.Name.Replace("/", "\\"), Path.GetFileNameWithoutExtension(runtime.Name) + ".dll");
            }
        } 
        // Lists the count and full map so the chosen dependencies can be checked in the build log.
        Console.WriteLine(string.Format("deps：{0} :{1}", deps?.Count,JsonConvert.SerializeObject(deps)));
        return deps;
    }
    private static void Process_Exited(object sender, EventArgs e)
    {
    }

    private static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
    {
    }
    /// <summary>
    /// e.Data is null once the stream closes, which prints an empty line.
    /// </summary>
    private static void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
    {
        Console.WriteLine(e.Data);
    }
    /// <summary>
    /// 加载默认依赖文件
    /// </summary>
    static void LoadDefaultIgnoreDll(Options o)
    { 
        // Reads every .json under IgnoreDeps beside the executable; if that folder is missing,
        // GetFiles throws and the build stops before anything is compiled.
        DirectoryInfo folder = new DirectoryInfo(Path.Combine(BasePath, "IgnoreDeps"));
        FileInfo[] filesystemEntries = folder.GetFiles("*.json");
        foreach (FileInfo fsi in filesystemEntries)
        {
            if (string.IsNullOrEmpty(fsi.FullName) || !File.Exists(fsi.FullName)) continue;
            //添加到黑名单   
            var json = JObject.Parse(File.ReadAllText(fsi.FullName));
            var libraries = json["libraries"];
         
             
            foreach (JProperty propertyjson in libraries)
            {
                // Only package and reference-assembly libraries are ignored; project entries in
                // these files never join either list.
                if (propertyjson.Value["type"].ToString() == "package"||propertyjson.Value["type"].ToString() == "referenceassembly")
                {
                    if (o.isEditor == "true")
                    {
                        if(!IgnoreDllListEditor.Contains(propertyjson.Name))
                            IgnoreDllListEditor.Add(propertyjson.Name); 
                    }
                    else 
                    {
                        if(!IgnoreDllList.Contains(propertyjson.Name))
                            IgnoreDllList.Add(propertyjson.Name);
                    }
                }
            }
        }
        // Prints the size of IgnoreDllList; editor runs add to the other list, so there the count
        // stays at its five seeded entries.
        Console.WriteLine($"Load Default Assembly Count {(IgnoreDllList.Count)}");
    }
}
