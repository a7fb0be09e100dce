/*
 * Round-trips static resource packs through StaticResourceHelper. It writes
 * CommonFields.StaticFiles groups to files in a folder and reads them back into that shared
 * dictionary. It also reads icon names from Resources/icon/icon.json under
 * PathHelper.Instance.CurrentBaseFolder. The constructor swaps in empty shared dictionaries, and
 * Dispose restores the saved ones and the base folder, since other code reads these statics.
 */
using ElviTor.Libs.Common;
using ElviTor.Libs.Models;
using Xunit;

namespace Program.Tests.Libs;

public class StaticResourceTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string _savedBaseFolder = PathHelper.Instance.CurrentBaseFolder;
    private readonly Dictionary<string, Dictionary<string, StaticFiles>> _savedFiles = CommonFields.StaticFiles;
    private readonly Dictionary<string, string> _savedIcons = CommonFields.Icons;

    public StaticResourceTests()
    {
        Directory.CreateDirectory(_dir);
        CommonFields.StaticFiles = new Dictionary<string, Dictionary<string, StaticFiles>>();
        CommonFields.Icons = new Dictionary<string, string>();
    }

    public void Dispose()
    {
        PathHelper.Instance.CurrentBaseFolder = _savedBaseFolder;
        CommonFields.StaticFiles = _savedFiles;
        CommonFields.Icons = _savedIcons;
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void WriteResourceThenReadResourceRoundTripsThePackAndReadsIcons()
    {
        var packs = Path.Combine(_dir, "packs");
        Directory.CreateDirectory(packs);
        Directory.CreateDirectory(Path.Combine(_dir, "Resources", "icon"));
        File.WriteAllText(Path.Combine(_dir, "Resources", "icon", "icon.json"), "{\"home\":\"icon-home\"}");
        // ReadResource finds icon.json relative to this folder, not relative to the pack folder.
        PathHelper.Instance.CurrentBaseFolder = _dir;
        var created = new DateTime(2022, 5, 6, 7, 8, 9);
        CommonFields.StaticFiles["images"] = new Dictionary<string, StaticFiles>
        {
            ["logo.png"] = new StaticFiles { type = 1, name = "logo.png", size = 3, createDateTime = created, extension = ".png", base64 = "AQID", content = "图标" },
        };

        // The pack is written from the images group and the shared files are cleared; reading must
        // then restore every field, including the date and the non-ASCII content.
        StaticResourceHelper.WriteResource("images", packs);
        CommonFields.StaticFiles = new Dictionary<string, Dictionary<string, StaticFiles>>();
        StaticResourceHelper.ReadResource(packs);

        var file = CommonFields.StaticFiles["images"]["logo.png"];
        Assert.Equal((1, "logo.png", 3L, created, ".png", "AQID", "图标"), (file.type, file.name, file.size, file.createDateTime, file.extension, file.base64, file.content));
        Assert.Equal("icon-home", CommonFields.Icons["home"]);
        // ReadResourceRunTask returns the files directly instead of filling the shared dictionary.
        Assert.Equal("AQID", StaticResourceHelper.ReadResourceRunTask(packs)["logo.png"].base64);
    }

    [Fact]
    public void MissingFolderOrDamagedPackReadsAsEmpty()
    {
        Assert.Empty(StaticResourceHelper.ReadResourceRunTask(Path.Combine(_dir, "none")));
        File.WriteAllText(Path.Combine(_dir, "bad.resx"), "not an encrypted pack");
        // A file that is not a valid pack reads as empty instead of throwing.
        Assert.Empty(StaticResourceHelper.ReadResourceRunTask(_dir));
        PathHelper.Instance.CurrentBaseFolder = _dir;
        StaticResourceHelper.ReadResource(_dir);
        // The group key is the file name without .resx and is registered even when empty. No
        // icon.json exists here, so Icons stays empty.
        Assert.Empty(CommonFields.StaticFiles["bad"]);
        Assert.Empty(CommonFields.Icons);
    }
}
