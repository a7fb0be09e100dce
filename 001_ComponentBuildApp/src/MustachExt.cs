/*
 * Renders a string as a Mustache template against a data object, returning it unchanged unless it
 * contains both "{{" and "}}".
 */
namespace ComponentBuildApp;

using Mustache;

public static class MustachExt
{
	public static string ToTemplateCompile(this string template,object data)
	{
        if (template.Contains("{{") && template.Contains("}}"))
        {
            FormatCompiler compiler = new FormatCompiler();
            Generator generator = compiler.Compile(template);
            return generator.Render(data);
        }
        else return template;
    }
}
