/*
 * Tests PathHelper.Instance, a shared singleton, against a base folder nested at root/a/b/base in
 * a fresh temp tree. The constructor seeds taskconfigs and staticresources under the base and
 * points BasePath.CurrentBaseDirectory at it. Init then derives the user and app folders from the
 * base and copies those trees into the user folder. Dispose restores both saved base settings
 * because other tests share them.
 */
using ElviTor.Libs.Common;
using Xunit;

namespace Program.Tests.Libs;

public class PathHelperTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string _base;
    private readonly string _savedBaseDirectory = BasePath.CurrentBaseDirectory;
    private readonly string _savedBaseFolder = PathHelper.Instance.CurrentBaseFolder;

    public PathHelperTests()
    {
        _base = Path.Combine(_root, "a", "b", "base");
        Directory.CreateDirectory(Path.Combine(_base, "taskconfigs", "sub"));
        File.WriteAllText(Path.Combine(_base, "taskconfigs", "sub", "t1.json"), "{\"v\":1}");
        Directory.CreateDirectory(Path.Combine(_base, "staticresources"));
        File.WriteAllText(Path.Combine(_base, "staticresources", "s.resx"), "s");
        BasePath.CurrentBaseDirectory = _base;
    }

    public void Dispose()
    {
        BasePath.CurrentBaseDirectory = _savedBaseDirectory;
        PathHelper.Instance.CurrentBaseFolder = _savedBaseFolder;
        Directory.Delete(_root, true);
    }

    [Fact]
    public void InitLaysOutTheAppFoldersAndComponentFilesGoIntoComponents()
    {
        var paths = PathHelper.Instance;
        paths.Init();

        // users sits two levels above base, beside b under a, and the ElviTor folder sits there
        // too.
        var users = Path.Combine(_root, "a", "users");
        Assert.Equal(users, paths.UserDataPath);
        Assert.Equal(Path.Combine(_root, "a", "ElviTor"), paths.ElectronPath);
        Assert.Equal(Path.Combine(_base, "components"), paths.ComponentFolder);
        foreach (var folder in new[] { "taskconfigs", "caches", "dist", "appresources", "staticresources", "editor" })
        {
            Assert.True(Directory.Exists(Path.Combine(users, folder)), folder);
        }
        // Uploads are staged in the caches folder.
        Assert.Equal(Path.Combine(users, "caches"), paths.UploadTempFolder);
        Assert.Equal("{\"v\":1}", File.ReadAllText(Path.Combine(users, "taskconfigs", "sub", "t1.json")));
        Assert.True(File.Exists(Path.Combine(users, "staticresources", "s.resx")));

        var temp = Path.Combine(paths.UploadTempFolder, paths.GetTempFileName());
        // The temp name is 32 lowercase hex digits followed by a .tmp extension.
        Assert.Matches("^[0-9a-f]{32}\\.tmp$", Path.GetFileName(temp));
        File.WriteAllText(temp, "zip");
        // The temp file is moved rather than copied into components as name_version.hyyc, while
        // GetComponentFile reports the .zip path for the same name and version.
        paths.SaveComponentZip("qr", "1.0.0", temp);
        Assert.False(File.Exists(temp));
        Assert.Equal("zip", File.ReadAllText(Path.Combine(_base, "components", "qr_1.0.0.hyyc")));
        Assert.Equal(Path.Combine(_base, "components", "qr_1.0.0.zip"), paths.GetComponentFile("qr", "1.0.0"));
    }

    [Fact]
    public void InitAgainOverwritesCopiedFilesAndSaveComponentZipReplacesTheOldFile()
    {
        var paths = PathHelper.Instance;
        paths.Init();
        // Changing the source after the first Init shows that the second Init overwrites the copy
        // instead of skipping existing files.
        File.WriteAllText(Path.Combine(_base, "taskconfigs", "sub", "t1.json"), "{\"v\":2}");
        paths.Init();
        Assert.Equal("{\"v\":2}", File.ReadAllText(Path.Combine(paths.TaskRunConfigFolder, "sub", "t1.json")));

        foreach (var content in new[] { "old", "new" })
        {
            var temp = Path.Combine(paths.UploadTempFolder, paths.GetTempFileName());
            File.WriteAllText(temp, content);
            // Saving the same name and version twice leaves the later content.
            paths.SaveComponentZip("qr", "1.0.0", temp);
        }
        Assert.Equal("new", File.ReadAllText(Path.Combine(paths.ComponentFolder, "qr_1.0.0.hyyc")));
    }
}
