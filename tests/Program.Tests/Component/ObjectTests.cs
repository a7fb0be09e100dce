/*
 * Tests named objects held by the run manager and shared between components under the name
 * "session". A component with ObjectType Create closes the object it replaces, while the default
 * Set type replaces without closing. CloseAllObjects closes and removes IBaseObject entries, but
 * keeps entries whose Close throws and values that are not IBaseObject.
 */
using ElviTor.Common;
using ElviTor.Component;
using ElviTor.Component.IComponents;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Component;

public class SessionHandle : IBaseObject
{
    public string Id { get; set; } = "";
    public int Closed { get; private set; }
    public bool FailOnClose { get; set; }

    public void Close()
    {
        // Counting before the throw lets a test see a close attempt that failed.
        Closed++;
        if (FailOnClose) throw new IOException("cannot close");
    }
}

/// <summary>Opens a shared session named "session" (ObjectType Create).</summary>
public class OpenSessionComponent : BaseComponent<string, bool, NoConfig>
{
    public OpenSessionComponent()
    {
        ObjectType = ObjectTypeEnum.Create;
        CurrentObjectNameConfig = new InputType("session");
    }

    protected override void ComponentRun(string source, out bool result) => result = SetObject(new SessionHandle { Id = source });
}

/// <summary>Uses the shared session (ObjectType Set, the default).</summary>
public class UseSessionComponent : BaseComponent<string, string, NoConfig>
{
    public UseSessionComponent()
    {
        CurrentObjectNameConfig = new InputType("session");
    }

    protected override void ComponentRun(string source, out string result) => result = GetObject<SessionHandle>().Id + "/" + source;
}

public class ObjectTests
{
    private readonly BaseComponentRunManager manager = new BaseComponentRunManager { Logger = new ComponentLogger() };

    /// <summary>
    /// Every run shares the one manager, so an object stored by one component is seen by the next.
    /// </summary>
    private T Run<T>(T component, string input) where T : BaseComponent
    {
        component.BaseManager = manager;
        component.Languages.ToLoadLanguage("zh", "{\"Name\":\"Session\"}");
        component.componentConfig = JToken.Parse("{}");
        component.inputDatas = input;
        component.CurrentInputType = "System.String";
        component.CurrentOutputType = "System.Object";
        component.Execute();
        return component;
    }

    [Fact]
    public void CreatedObjectIsSharedReplacedAndClosed()
    {
        Run(new OpenSessionComponent(), "first");
        var first = (SessionHandle)manager.GetObject("session");
        // This Create run replaces "first" and closes it, which is why first.Closed is already 1
        // before CloseAllObjects.
        Run(new OpenSessionComponent(), "second");
        var second = (SessionHandle)manager.GetObject("session");

        var used = Run(new UseSessionComponent(), "page");
        // Closes second and removes the "session" entry, so GetObject then returns null.
        manager.CloseAllObjects();

        Assert.Equal(1, first.Closed);
        Assert.Equal("second", second.Id);
        Assert.Equal("second/page", used.outputDatas);
        Assert.Equal(1, second.Closed);
        Assert.Null(manager.GetObject("session"));
    }

    [Fact]
    public void SetTypeNeedsTheObjectAndDoesNotCloseWhatItReplaces()
    {
        var user = new UseSessionComponent { BaseManager = manager };
        var creator = new OpenSessionComponent { BaseManager = manager };
        var old = new SessionHandle { Id = "old" };

        // A Set component finds no "session" object and fails with this exact message; the
        // Create-type creator gets null for the same missing object.
        var missing = Assert.Throws<Exception>(() => Run(new UseSessionComponent(), "page"));
        Assert.Equal("Not found session object.", missing.Message);
        Assert.Null(creator.GetObject<SessionHandle>());

        user.SetObject(old);
        user.SetObject(new SessionHandle { Id = "new" });
        Assert.Equal(0, old.Closed);
        Assert.Equal("new", user.GetObject<SessionHandle>().Id);

        // Storing null keeps the entry, so reading it fails with a different message than a
        // missing entry.
        user.SetObject(null);
        Assert.Equal("session object is null.", Assert.Throws<Exception>(() => user.GetObject<SessionHandle>()).Message);

        // DeleteObject removes the entry and reports true; reading afterwards throws again.
        Assert.True(user.DeleteObject());
        Assert.Throws<Exception>(() => user.GetObject<SessionHandle>());
    }

    [Fact]
    public void CloseAllObjectsKeepsWhatCannotBeClosed()
    {
        var stuck = new SessionHandle { Id = "stuck", FailOnClose = true };
        var creator = new OpenSessionComponent { BaseManager = manager };
        // The two-argument SetObject stores under an explicit name instead of the configured one.
        creator.SetObject("stuck", stuck);
        creator.SetObject("plain", "text");
        creator.SetObject("ok", new SessionHandle());

        manager.CloseAllObjects();

        Assert.Equal(1, stuck.Closed);
        // The throwing handle stays registered after its close attempt, the string is never
        // closed, and the working handle is removed.
        Assert.Same(stuck, manager.GetObject("stuck"));
        Assert.Equal("text", manager.GetObject("plain"));
        Assert.Null(manager.GetObject("ok"));
    }
}
