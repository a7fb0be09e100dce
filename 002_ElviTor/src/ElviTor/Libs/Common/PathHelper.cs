/*
 * Resolves and creates the folder layout the program works in. There is a base folder and a
 * user-data tree for task configs, upload caches, published components, app and static resources
 * and the editor, plus paths to the Electron binary and an SDK folder. One shared instance is
 * reached through Instance. Init must run first: SetBasePath fills CurrentBaseFolder, and
 * CheckFolder derives the other folders from it. CheckFolder also copies bundled folders into user
 * data and starts a one-minute timer that deletes stale upload files. InitServiceFileCopy clones
 * the core program under three service names.
 */
using ElviTor.Libs.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;

namespace ElviTor.Libs.Common
{
    /// <summary>
    /// 文件路径
    /// </summary>
    public class PathHelper
    {
        /// <summary>
        /// Created by CheckFolder. It is turned off during each sweep and back on afterwards.
        /// </summary>
        private System.Timers.Timer tempClearTimer;
        public string CurrentBaseFolder { get; set; } = "";
        /// <summary>
        /// Private, so the only instance is the static Instance.
        /// </summary>
        private PathHelper()
        {
        }

        public void Init()
        {
            // SetBasePath must run before CheckFolder, which combines its folders with
            // CurrentBaseFolder.
            SetBasePath();
            CheckFolder();
        }
        public void InitServiceFileCopy()
        {
            // Each name gets its own copy of the core program beside it. For example,
            // ElviTorCore.exe becomes RunTask.exe on Windows.
            List<string> fileNameFormats = new List<string>() { "RunTask", "Update", "UiInspect" };
            foreach (var file in fileNameFormats)
            {
                string dir = BasePath.CurrentBaseDirectory;
                // .exe on Windows and no extension elsewhere. When IsNetCoreRuntime is set, the
                // .dll is copied instead, on any OS.
                string fileExtension = Environment.OSVersion.Platform == PlatformID.Win32NT ? ".exe" : "";
                if (AppsettingsUtility.Config.IsNetCoreRuntime)
                    fileExtension = ".dll";
                var sourceFile = Path.Combine(dir, "ElviTorCore" + fileExtension);
                var desFile = Path.Combine(dir, file + fileExtension);
                // Copies happen only when the target is missing, so an existing RunTask, Update or
                // UiInspect file is not refreshed.
                if (!File.Exists(desFile))
                {
                    File.Copy(sourceFile, desFile, true);
                    if (AppsettingsUtility.Config.IsNetCoreRuntime)
                    {
                        // A framework-dependent .dll needs a runtimeconfig.json and a deps.json
                        // named after it for the .NET host to start it.
                        File.Copy(Path.Combine(dir, "ElviTorCore.runtimeconfig.json"), Path.Combine(dir, file + ".runtimeconfig.json"), true);
                        File.Copy(Path.Combine(dir, "ElviTorCore.deps.json"), Path.Combine(dir, file + ".deps.json"), true);
                    }
                }
            }
        }

        public void SetBasePath()
        {
            CurrentBaseFolder = BasePath.CurrentBaseDirectory;
            DirectoryInfo directoryInfo = new DirectoryInfo(CurrentBaseFolder);
            // ElectronResourcePath is the parent of the base folder: a base folder of
            // /opt/app/resources/core gives /opt/app/resources.
            var electronProcessWorkDir = directoryInfo.Parent;
            var electronResourcePath = electronProcessWorkDir.FullName;
            ElectronResourcePath = electronResourcePath;
            if (!Directory.Exists(CurrentBaseFolder))
                Directory.CreateDirectory(CurrentBaseFolder);
         
        }
        /// <summary>
        /// 检查文件夹
        /// </summary>
        private void CheckFolder()
        {
            //初始化组件目录
            ComponentFolder = Path.Combine(CurrentBaseFolder, "components");
            if (!Directory.Exists(ComponentFolder))
                Directory.CreateDirectory(ComponentFolder);

            // On Windows, user data lives under the process's working directory. Elsewhere it sits
            // two levels above the base folder, so /opt/app/resources/core gives /opt/app/users.
            // It falls back to the working directory when there are not two parents.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                UserDataPath = Path.Combine(Directory.GetCurrentDirectory(), "users");
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                UserDataPath = Path.Combine(new DirectoryInfo(Instance.CurrentBaseFolder)?.Parent?.Parent?.FullName ?? Directory.GetCurrentDirectory(), "users");
            else
                UserDataPath = Path.Combine(new DirectoryInfo(Instance.CurrentBaseFolder).Parent?.Parent?.FullName ?? Directory.GetCurrentDirectory(), "users");

            if (!Directory.Exists(UserDataPath))
            {
                Directory.CreateDirectory(UserDataPath);
            }


            //初始化任务目录
            TaskRunConfigFolder = Path.Combine(UserDataPath, "taskconfigs");
            if (!Directory.Exists(TaskRunConfigFolder))
                Directory.CreateDirectory(TaskRunConfigFolder);
            //从运行目录拷贝任务到任务目录
            var baseTaskRunConfigFolder = Path.Combine(CurrentBaseFolder, "taskconfigs");
            // Bundled task configurations beside the program are copied into the user folder
            // through IO.CopyDirectory each time CheckFolder runs.
            if (Directory.Exists(baseTaskRunConfigFolder))
                IO.CopyDirectory(baseTaskRunConfigFolder, TaskRunConfigFolder);

            //初始化上传缓存目录
            UploadTempFolder = Path.Combine(UserDataPath, "caches");
            if (!Directory.Exists(UploadTempFolder))
                Directory.CreateDirectory(UploadTempFolder);
            //初始化组件静态资源目录
            ComponentsPublishFolder = Path.Combine(UserDataPath, "dist");
            if (!Directory.Exists(ComponentsPublishFolder))
                Directory.CreateDirectory(ComponentsPublishFolder);
            //初始化应用资源目录
            ApplicationResourceFolder = Path.Combine(UserDataPath, "appresources");
            if (!Directory.Exists(ApplicationResourceFolder))
                Directory.CreateDirectory(ApplicationResourceFolder);
            var baseApplicationResourceFolder = Path.Combine(CurrentBaseFolder, "appresources");
            // Same copy step for bundled application resources.
            if (Directory.Exists(baseApplicationResourceFolder))
                IO.CopyDirectory(baseApplicationResourceFolder, ApplicationResourceFolder);
            //初始化静态资源目录
            StaticResourceFolder = Path.Combine(UserDataPath, "staticresources");
            if (!Directory.Exists(StaticResourceFolder))
                Directory.CreateDirectory(StaticResourceFolder);
            var baseStaticResourceFolder = Path.Combine(CurrentBaseFolder, "staticresources");
            if (Directory.Exists(baseStaticResourceFolder))
                IO.CopyDirectory(baseStaticResourceFolder, StaticResourceFolder);
            //初始化IDE静态资源目录
            EditorPublishFolder = Path.Combine(UserDataPath, "editor");
            if (!Directory.Exists(EditorPublishFolder))
            {
                Directory.CreateDirectory(EditorPublishFolder);
            }

            // Fires every 60 seconds. A new timer is created each time CheckFolder runs.
            tempClearTimer = new System.Timers.Timer
            {
                Interval = 60000,
            };
            tempClearTimer.Elapsed += new ElapsedEventHandler(TempClearTimer_Elapsed);
            tempClearTimer.Enabled = true;
        }

        private void TempClearTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Turning the timer off first keeps a slow sweep from overlapping the next tick.
                // The finally block re-enables it even after an error.
                tempClearTimer.Enabled = false;
                // 删除符合条件的文件
                FileInfo[] files = new DirectoryInfo(UploadTempFolder).GetFiles();
                // A file goes once its last access is more than five minutes old. A file last read
                // at minute 0 survives a sweep at minute 4 and is removed by the first sweep after
                // minute 5.
                foreach (var f in files)
                    if (f.LastAccessTime.AddMinutes(5) < DateTime.Now)
                    {
                        try
                        {
                            // A file that cannot be deleted, such as one still open, is skipped
                            // and tried again on the next sweep.
                            f.Delete();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                tempClearTimer.Enabled = true;
            }
        }
        public void SaveComponentZip(string key, string version, string temp_path)
        {
            var fileName = key + "_" + version;
            // Key "chart" with version "1.2" gives ComponentFolder/chart_1.2.hyyc.
            var targetFile = Path.Combine(ComponentFolder, fileName + ".hyyc");
            //删除旧版本

            if (File.Exists(targetFile))
            {
                try
                {
                    // A failed delete is ignored. File.Move then throws because the target still
                    // exists, so the error reaches the caller and the temp file stays where it
                    // was.
                    File.Delete(targetFile);
                }
                catch { }
            }
            //重命令名
            File.Move(temp_path, targetFile);
        }

        public string GetTempFileName()
        {
            // 32 lowercase hex digits from a new GUID plus ".tmp". This is only a name: there is
            // no folder and nothing is created.
            return Guid.NewGuid().ToString().ToLower().Replace("-", "") + ".tmp";
        }
        public string GetComponentFile(string key, string version)
        {
            // Builds only the path, with a .zip extension, and does not check that the file
            // exists.
            return Path.Combine(ComponentFolder, key + "_" + version + ".zip");
        }

        public string UserDataPath { get; set; }

        public string TaskRunConfigFolder { get; private set; }

        public string ComponentFolder { get; private set; }

        public string UploadTempFolder { get; private set; }

        public string EditorPublishFolder { get; set; }

        public string ComponentsPublishFolder { get; set; }

        public string ApplicationResourceFolder { get; set; }

        public string StaticResourceFolder { get; set; }

        private string _electronPath { get; set; }
        public string ElectronPath
        {
            get
            {
                // Computed on first read and cached. On a platform other than Windows, Linux or
                // macOS it stays null and is recomputed on every read.
                if (string.IsNullOrEmpty(_electronPath))
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(CurrentBaseFolder);
                        var electronProcessWorkDir = directoryInfo.Parent;
                        var electronResourcePath = electronProcessWorkDir?.Parent;
                        // Two levels above the base folder: /opt/app/resources/core gives
                        // /opt/app/ElviTor, or ElviTor.exe on Windows.
                        _electronPath = Path.Combine(electronResourcePath.FullName, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "ElviTor.exe" : "ElviTor");
                    }
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        // On macOS the path points into the Frameworks folder two levels above the
                        // base folder.
                        _electronPath = Path.Combine(new DirectoryInfo(Instance.CurrentBaseFolder).Parent.Parent.FullName, "Frameworks", "Electron Framework.framework", "Versions", "A", "Electron Framework");
                    }
                }
                return _electronPath;
            }
        }

        public string ElectronResourcePath { get; set; }

        private string _SDKPath { get; set; }
        public string SDKPath
        {
            get
            {
                // The first read builds parentOfBaseFolder/sdk and creates it if missing. Later
                // reads return the cached path without checking the disk again.
                if (string.IsNullOrEmpty(_SDKPath))
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(CurrentBaseFolder);
                    var electronProcessWorkDir = directoryInfo.Parent;
                    _SDKPath = Path.Combine(electronProcessWorkDir.FullName, "sdk");
                    if (!Directory.Exists(_SDKPath))
                    {
                        Directory.CreateDirectory(_SDKPath);
                    }
                }
                return _SDKPath;
            }
        }

        /// <summary>
        /// The constructor does nothing, so the folder properties stay unset until Init runs.
        /// </summary>
        public static PathHelper Instance { get; } = new PathHelper();
    }
}
