/*
 * Hosts small components in memory to check the component base classes. Host gives each one a run
 * manager with a logger, a zh language loaded from a JSON string, a config JSON, an input and the
 * names of the current input and output types. Each test then calls Execute and checks IsValid,
 * outputDatas, Runs or language texts. The components cover one input with a config, two or three
 * inputs picked by CurrentInputType, and three outputs picked by CurrentOutputType.
 */
using ElviTor.Common;
using ElviTor.Component.Exceptions;
using ElviTor.Component.IComponents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Component;

public class GreetConfig
{
    public string Greeting { get; set; } = "";
    /// <summary>
    /// Number of copies ComponentRun joins with spaces; a config without Times leaves it 0, and
    /// Repeat then yields nothing, so the result is an empty string.
    /// </summary>
    public int Times { get; set; }
}

/// <summary>One input, one output, a config and a text from the loaded language.</summary>
public class GreetComponent : BaseComponent<string, string, GreetConfig>
{
    /// <summary>
    /// Refuse makes CheckRunValidator throw a ValidatorException and Break makes it throw another
    /// exception, so one test can cover both paths.
    /// </summary>
    public bool Refuse { get; set; }
    public bool Break { get; set; }
    /// <summary>
    /// Counts ComponentRun calls, so a test can prove the validator stopped the run before the body
    /// executed.
    /// </summary>
    public int Runs { get; private set; }
    private string greeting = "";

    /// <summary>
    /// Only Greeting is copied here; Times is read later through ComponentConfig when the component
    /// runs.
    /// </summary>
    protected override void ComponentInit(GreetConfig config) => greeting = config.Greeting;

    protected override void CheckRunValidator()
    {
        if (Refuse) throw new ValidatorException("refused");
        if (Break) throw new InvalidOperationException("broken");
    }

    protected override void ComponentRun(string source, out string result)
    {
        Runs++;
        // "mark" is "!" in the language Host loads, so Greeting "Hello" with source "World" gives
        // "Hello World!".
        var text = $"{greeting} {source}{Resources["mark"]}";
        // With Times 2 the text appears twice: "Hello World! Hello World!".
        result = string.Join(" ", Enumerable.Repeat(text, ComponentConfig.Times));
    }
}

/// <summary>Two inputs: a text or a list of numbers.</summary>
public class LengthComponent : BaseComponentInput<string, List<int>, int, NoConfig>
{
    protected override void ComponentRun(string source, out int result) => result = source.Length;

    /// <summary>
    /// Sums the list, so the test's [1,2,3,4] gives 10 rather than its count of 4, which tells the
    /// two overloads apart.
    /// </summary>
    protected override void ComponentRun(List<int> source, out int result) => result = source.Sum();
}

/// <summary>Three inputs: a text, a whole number or a fraction.</summary>
public class DescribeComponent : BaseComponentInput<string, int, double, string, NoConfig>
{
    protected override void ComponentRun(string source, out string result) => result = "text " + source;

    protected override void ComponentRun(int source, out string result) => result = "int " + source;

    /// <summary>
    /// Invariant culture keeps 2.5 as "2.5" under a comma-decimal culture, because the test
    /// compares the exact text.
    /// </summary>
    protected override void ComponentRun(double source, out string result) => result = "double " + source.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>One input, three outputs.</summary>
public class SplitComponent : BaseComponentResult<string, string, int, List<string>, NoConfig>
{
    protected override void ComponentRun(string source, out string result) => result = source.ToUpperInvariant();

    /// <summary>
    /// "a,b,c" splits into 3 parts, the value the Int32 case of the theory expects.
    /// </summary>
    protected override void ComponentRun(string source, out int result) => result = source.Split(',').Length;

    protected override void ComponentRun(string source, out List<string> result) => result = source.Split(',').ToList();
}

public class ComponentRunTests
{
    /// <summary>
    /// Input may be a plain value or a JToken. Type names are full .NET names, with C#-style
    /// brackets for generics such as "System.Collections.Generic.List&lt;System.Int32&gt;". The
    /// default config "{}" leaves Times at 0.
    /// </summary>
    private static T Host<T>(T component, object input, string inputType, string outputType, string config = "{}")
        where T : BaseComponent
    {
        component.BaseManager = new BaseComponentRunManager { Logger = new ComponentLogger() };
        // The language JSON supplies both the component's Name and the "mark" text that
        // GreetComponent appends.
        component.Languages.ToLoadLanguage("zh", "{\"Name\":\"问候\",\"mark\":\"!\"}");
        component.componentConfig = JToken.Parse(config);
        component.inputDatas = input;
        component.CurrentInputType = inputType;
        component.CurrentOutputType = outputType;
        return component;
    }

    [Fact]
    public void HostRunsComponentWithConfigAndLanguage()
    {
        var c = Host(new GreetComponent(), "World", "System.String", "System.String", "{\"Greeting\":\"Hello\",\"Times\":2}");

        c.Execute();

        Assert.True(c.IsValid);
        Assert.Equal("Hello World! Hello World!", c.outputDatas);
        Assert.Equal("问候", c.Name);
        Assert.Equal("!", c.Resources["mark"]);
    }

    [Fact]
    public void ThreeInputComponentRunsTheOverloadOfTheCurrentInputType()
    {
        // The JSON input is converted to the third input type, which CurrentInputType names.
        var c = Host(new DescribeComponent(), JToken.Parse("2.5"), "System.Double", "System.String");

        c.Execute();

        Assert.True(c.IsValid);
        Assert.Equal("double 2.5", c.outputDatas);
    }

    [Fact]
    public void TwoInputComponentConvertsEachInputType()
    {
        var text = Host(new LengthComponent(), "abc", "System.String", "System.Int32");
        text.Execute();
        // A JArray with the List<Int32> type name selects the second overload, while "abc" with
        // System.String selects the first.
        var list = Host(new LengthComponent(), JArray.Parse("[1,2,3,4]"), "System.Collections.Generic.List<System.Int32>", "System.Int32");
        list.Execute();

        Assert.Equal(3, text.outputDatas);
        Assert.Equal(10, list.outputDatas);
    }

    [Theory]
    [InlineData("System.String", "\"A,B,C\"")]
    [InlineData("System.Int32", "3")]
    [InlineData("System.Collections.Generic.List<System.String>", "[\"a\",\"b\",\"c\"]")]
    public void ResultComponentWritesTheOutputOfTheCurrentOutputType(string outputType, string expectedJson)
    {
        // Only outputType changes between cases: System.String gives "A,B,C", System.Int32 gives 3
        // and List<String> gives the split parts.
        var c = Host(new SplitComponent(), "a,b,c", "System.String", outputType);

        c.Execute();

        Assert.True(c.IsValid);
        // Serializing to JSON compares the string, number and list results through one common
        // form.
        Assert.Equal(expectedJson, JsonConvert.SerializeObject(c.outputDatas));
    }

    [Fact]
    public void ExecuteEndsQuietlyOnValidatorOrUnknownTypeAndRethrowsOtherFaults()
    {
        var refused = Host(new GreetComponent { Refuse = true }, "x", "System.String", "System.String", "{\"Times\":1}");
        refused.Execute();
        // GreetComponent takes only a string, so "System.Int32" matches no input type; the test
        // expects Execute to end without running or throwing.
        var unmatched = Host(new GreetComponent(), "x", "System.Int32", "System.String", "{\"Times\":1}");
        unmatched.Execute();
        var broken = Host(new GreetComponent { Break = true }, "x", "System.String", "System.String", "{\"Times\":1}");

        Assert.Equal(0, refused.Runs);
        Assert.False(refused.IsValid);
        Assert.Null(refused.outputDatas);
        Assert.Equal(0, unmatched.Runs);
        Assert.False(unmatched.IsValid);
        // The validator's InvalidOperationException comes back out of Execute unchanged, and Runs
        // stays 0 because validation happens before ComponentRun.
        Assert.Equal("broken", Assert.Throws<InvalidOperationException>(() => broken.Execute()).Message);
        Assert.Equal(0, broken.Runs);
    }
}
