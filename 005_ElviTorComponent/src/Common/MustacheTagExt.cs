/*
 * Custom Mustache tags for the shared compiler. ui and join write a string collection argument
 * joined with comma and space. The first tag renders its block, parses the output as a JSON array
 * and writes the first element as JSON again. First2TagDefinition is an inline tag, also named
 * first, that writes the collection's first string.
 */
using Mustache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElviTor.Component.Common;

public class FormTagDefinition : InlineTagDefinition
{
    public FormTagDefinition() : base("ui") { }

    protected override IEnumerable<TagParameter> GetParameters()
    {
        return
            new[] {
            new TagParameter("collection")
            };
    }

    public override void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
    {
        // The argument is cast to IEnumerable<string>, so a collection of another element type,
        // such as a list of numbers, throws InvalidCastException during rendering.
        var collection = (IEnumerable<string>)arguments["collection"];
        var result = string.Join(", ", collection.Select(o => o.ToString()));

        writer.Write(result);
    }
}

public class FirstTagDefinition : ContentTagDefinition
{
    public FirstTagDefinition() : base("first") { }


    public override IEnumerable<NestedContext> GetChildContext(TextWriter writer, Scope keyScope, Dictionary<string, object> arguments, Scope contextScope)
    {
        // The block renders into its own StringWriter, and WriterNeedsConsidated makes the library
        // pass that text to ConsolidateWriter.
        var context = new NestedContext { KeyScope = keyScope, Writer = new StringWriter(), WriterNeedsConsidated = true };

        yield return context;
    }

    public override IEnumerable<TagParameter> GetChildContextParameters()
    {
        return new[] {
        new TagParameter("collection")
        };
    }

    public override string ConsolidateWriter(TextWriter writer, Dictionary<string, object> arguments)
    {


        // Example: block output [{"a":1},{"a":2}] is written as {"a":1}; an empty array is written
        // as null.
        return Newtonsoft.Json.JsonConvert.SerializeObject(JsonConvert.DeserializeObject<JArray>(writer.ToString()).FirstOrDefault());
    }
}

public class First2TagDefinition : InlineTagDefinition
{
    public First2TagDefinition() : base("first") { }

    protected override IEnumerable<TagParameter> GetParameters()
    {
        return
            new[] {
            new TagParameter("collection")
            };
    }

    public override void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
    {
        var collection = (IEnumerable<string>)arguments["collection"];
        // An empty collection writes nothing, since FirstOrDefault gives null.
        var result = collection.Select(o => o.ToString()).FirstOrDefault();

        writer.Write(result);
    }
}

public class JoinTagDefinition : InlineTagDefinition
{
    public JoinTagDefinition() : base("join") { }

    protected override IEnumerable<TagParameter> GetParameters()
    {
        return
            new[] {
            new TagParameter("collection")
            };
    }

    public override void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
    {
        var collection = (IEnumerable<string>)arguments["collection"];
        // Example: ["a","b"] is written as "a, b".
        var result = string.Join(", ", collection.Select(o => o.ToString()));

        writer.Write(result);
    }
}
