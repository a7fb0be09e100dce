/*
 * Gives every plain {{name}} tag an explicit variable path, then renders the text with one shared
 * Mustache compiler. When ComplexWebFlowId is positive, STATIC. tags become FlowVar. tags and
 * other plain tags get a CurrentComplexVar. prefix. The render then uses a DeepClone copy whose
 * static and CurrentComplexVar members are filled in. Otherwise plain tags are routed to Objects.
 * or FlowVar. by their first name segment. Templates can use the ui, first and join tags only once
 * initRegisterTags has added them to the shared compiler.
 */
using ElviTor.Libs;
using ElviTor.Libs.Common;
using ElviTor.Libs.Models;
using Mustache;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElviTor.Component.Common
{
    public static class MustacheExt
    {
        internal readonly static FormatCompiler compiler = new FormatCompiler() { AreExtensionTagsAllowed = true };

        /// <summary>
        /// Matches a tag whose content does not start with a reserved prefix (FlowVar, Objects,
        /// STATIC, ARG, ENV, global, the registered tags, and others), and captures the content up
        /// to the first closing brace. The captured group is $1. {{item}} is excluded but
        /// {{item.name}} is matched, since item counts as reserved only before the closing braces.
        /// </summary>
        private static readonly Regex NotKeywordRegex = new Regex(
         @"\{\{(?!i\}\}|#ui|Objects|item\}\}|FLOW|FlowVar|CurrentComplexVar|STATIC|ARG|ENV|global|Exception\}\}|ExceptionType\}\}|#first|/first|#join)(?<field>[^\}]+?)\}\}");


        /// <summary>
        /// Captures the name after STATIC., e.g. {{STATIC.total}} gives total.
        /// </summary>
        private static readonly Regex StaticKeywordRegex = new Regex(@"\{{2}STATIC\.(?<field>[^\}{2}]\S*?)\}{2}");

        /// <summary>
        /// Captures the key after resource. up to the first closing braces, e.g. {{resource.logo}}
        /// gives logo.
        /// </summary>
        private static readonly Regex StaticResourceRegex = new Regex(@"\{\{resource.(?<field>.*?)\}\}");

        /// <summary>
        /// The true flag registers each tag at the top level, so templates can use it outside other
        /// tags.
        /// </summary>
        public static void initRegisterTags()
        {
            compiler.RegisterTag(new FormTagDefinition(), true);
            compiler.RegisterTag(new FirstTagDefinition(), true);
            compiler.RegisterTag(new JoinTagDefinition(), true);
        }

        /// <summary>
        /// Replaces each {{resource.x}} tag of a known static file with its text content, or its
        /// base64 where the content is empty.
        /// </summary>
        public static string ToToMustacheCombineStaticResource(this string input, Dictionary<string, StaticFiles> dic)
        {
            if (!(input.Contains("{{") && input.Contains("}}")))
            {
                return input;
            }
            var matches = StaticResourceRegex.Matches(input);
            if (matches.Any())
            {
                foreach (Match match in matches)
                {
                    string resource = match.Groups["field"].Value;
                    // A key that is not in the dictionary leaves its tag in place. Replace
                    // rewrites every copy of a tag at once, so a later repeat of the same match
                    // finds nothing left to replace.
                    if (dic.ContainsKey(resource))
                    {
                        var file = dic[resource];
                        input = input.Replace(match.Value, string.IsNullOrEmpty(file.content) ? file.base64 : file.content);
                    }
                }
            }
            return input;
        }

        public static string ToMustacheCombine(this string input, IdConfig id, Vars vars)
        {
            string output = string.Empty;
            try
            {
                if (!(input.Contains("{{") && input.Contains("}}")))
                {
                    return input;
                }
                output = input;
                var renderVars = vars;
                if (NotKeywordRegex.Matches(input).Count > 0)
                {
                    var field = NotKeywordRegex.Match(input).Result("$1");
                    var fields = field.Split('.');
                    if (fields.Count() > 1)
                    {
                        field = fields[0];
                    }
                    if (vars.ComplexVars.ContainsKey(id.ComplexWebFlowId.ToString()))
                    {
                        vars.ComplexVars[id.ComplexWebFlowId.ToString()].Where(i => i.Key == field).FirstOrDefault();

                    }
                }
                // A positive id selects complex-flow rewriting. Zero or a negative id uses the
                // Objects/FlowVar routing below.
                if (id.ComplexWebFlowId > 0)
                {
                    var staticMatches = StaticKeywordRegex.Matches(input);
                    if (staticMatches.Count > 0)
                    {
                        foreach (Match item in staticMatches)
                        {
                            string value = item.Value.Replace("STATIC.", "").Replace("{{", "").Replace("}}", "").Trim();
                            input = input.Replace(item.Value, "{{FlowVar." + value + "}}");
                        }
                    }
                    // Removing existing prefixes first means the next loop adds exactly one, so
                    // {{CurrentComplexVar.a}} and {{a}} both end as {{CurrentComplexVar.a}}.
                    input = input.Replace("CurrentComplexVar.", "");
                    var nameMatches = NotKeywordRegex.Matches(input);
                    if (nameMatches.Count > 0)
                    {
                        foreach (Match item in nameMatches)
                        {
                            string value = item.Value.Replace("{{", "").Replace("}}", "").Trim();
                            input = input.Replace(item.Value, "{{CurrentComplexVar." + value + "}}");
                        }
                    }
                    renderVars = vars.DeepClone();
                    if (vars.FlowVarConfigs.Count > 0)
                    {
                        // Only FlowVar entries whose config has AccessType STATIC, in any case,
                        // are exposed as static. Example: configs A (static) and B (private) with
                        // FlowVar {A:1,B:2} give static {A:1}.
                        List<string> staticVars = vars.FlowVarConfigs.Where((VarConfig u) => u.AccessType.ToUpper() == "STATIC").Select((VarConfig u) => u.Name).ToList();
                        renderVars.@static = renderVars.FlowVar.Where((KeyValuePair<string, object?> u) => staticVars.Contains(u.Key)).ToDictionary((KeyValuePair<string, object?> p) => p.Key, (KeyValuePair<string, object?> o) => o.Value);
                    }
                    if (renderVars.ComplexVars.ContainsKey(id.ComplexWebFlowId.ToString()))
                    {
                        renderVars.CurrentComplexVar = renderVars.ComplexVars[id.ComplexWebFlowId.ToString()];
                    }
                    if (renderVars.ComplexArgs.ContainsKey(id.ComplexWebFlowId.ToString()))
                    {
                        //只替换FlowVar 变量
                        foreach (var key in renderVars.ARG.Keys)
                        {
                            // An argument value that contains a plain tag is rewritten to FlowVar
                            // paths and rendered against vars straight away, so its tags hold text
                            // before the main render.
                            var arg = renderVars.ARG[key];
                            if (NotKeywordRegex.Match(arg.Value.ToString()).Success)
                            {
                                arg.Value = NotKeywordRegex.Replace(arg.Value, "{{FlowVar.$1}}");
                                var generator = compiler.Compile(arg.Value);
                                renderVars.ARG[key].Value = generator.Render(vars);
                            }
                        }
                    }
                }
                else
                {
                    // Outside a complex flow the prefixes are removed from plain tags and then
                    // re-added. Names that start with a known object key go to Objects.; every
                    // other name goes to FlowVar. A registered tag's arguments, as in
                    // {{#join FlowVar.list}}, keep their paths.
                    input = Regex.Replace(input, @"\{\{(?!#)[^\}]*\}\}", m => m.Value.Replace("FlowVar.", "").Replace("Objects.", ""));
                    var matches = NotKeywordRegex.Matches(input);
                    if (matches.Count > 0)
                    {
                        foreach (Match item in matches)
                        {
                            var value = item.Value.Replace("{{", "").Replace("}}", "").Trim();
                            // Example: with Objects holding "page", {{page.title}} becomes
                            // {{Objects.page.title}} and {{count}} becomes {{FlowVar.count}}.
                            var start = value.Split(".").FirstOrDefault();
                            if (vars.Objects.ContainsKey(start))
                            {
                                input = input.Replace(item.Value, "{{Objects." + value + "}}");
                            }
                            else
                            {
                                input = input.Replace(item.Value, "{{FlowVar." + value + "}}");
                            }
                        }
                    }

                }
                var generator1 = compiler.Compile(input);
                generator1.KeyNotFound += Generator_KeyNotFound;
                generator1.KeyFound += Generator_KeyFound;
                generator1.TagFormatted += Generator_TagFormatted;
                generator1.ValueRequested += Generator_ValueRequested;
                if (renderVars.IsParallel)
                {
                    // Each branch renders its own copy, so the caller's item is not overwritten.
                    if (renderVars == vars) renderVars = vars.DeepClone();
                    // This branch's element is found by CurrentParallelKey and set as item, which
                    // the {{item}} tag left unprefixed above reads.
                    renderVars.item = renderVars.CurrentParallelForEachItems[id.CurrentParallelKey];
                }
                output = generator1.Render(renderVars);
                return output;
            }
            catch (Exception ex)
            {
                // The caller gets text, not an exception. Output still holds the input as it was
                // before rewriting, or "" if the failure came before that assignment, with the
                // message added.
                return output + " Error:" + ex.Message;
            }
           
        }
        private static void Generator_ValueRequested(object sender, ValueRequestEventArgs e)
        {

        }
        private static void Generator_TagFormatted(object sender, TagFormattedEventArgs e)
        {
        }

        private static void Generator_KeyFound(object sender, KeyFoundEventArgs e)
        {

        }
        private static void Generator_KeyNotFound(object sender, KeyNotFoundEventArgs e)
        {
            // Logs the key without its FlowVar. prefix, so a missing FlowVar.count is logged as
            // count.
            Logger.Info("T text not found " + e.Key.Replace("FlowVar.", ""));
        }
    }
}
