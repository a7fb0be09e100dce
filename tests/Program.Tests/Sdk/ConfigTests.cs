/*
 * Covers config handling in components: ValidatorConfig rule checks, UI references in templates
 * and conditions, custom Mustache tags, and the template fill a component runs over its JSON
 * config. UI references are resolved through a callback. NewValidator builds a rule set with one
 * nested child set, reached through typeDics. CombineStep fills its config from AppResources and
 * AppUIPropertiesFunc before handing it out as output. Tests that change
 * BasePath.CurrentBaseDirectory or the loaded UI labels restore them in finally blocks.
 */
using ElviTor.Common;
using ElviTor.Component;
using ElviTor.Component.Common;
using ElviTor.Component.Exceptions;
using ElviTor.Component.IComponents;
using ElviTor.IComponents;
using ElviTor.Libs;
using ElviTor.Libs.Common;
using ElviTor.Libs.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests.Sdk
{
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// Only the UI test creates this folder, and Dispose deletes it when present.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A component that fills its config's templates before reading it, as an author would.</summary>
        private sealed class CombineStep : BaseComponent<string, JObject, JObject>
        {
            protected override void ComponentRun(string source, out JObject result)
            {
                // The fill runs before ComponentConfig is read, so the output holds the filled
                // values.
                ToCombineComponentConfigValue((JToken)componentConfig);
                result = ComponentConfig;
            }
        }

        private static ValidatorConfig NewValidator()
        {
            var validator = new ValidatorConfig();
            validator.BaseValidator["name"] = new ConfigValidatorAttribute { Required = true };
            validator.BaseValidator["title"] = new ConfigValidatorAttribute { NotNull = true };
            validator.BaseValidator["count"] = new ConfigValidatorAttribute { MinValue = 1, MaxValue = 10 };
            validator.BaseValidator["mode"] = new ConfigValidatorAttribute { SelectList = "a|b" };
            validator.BaseValidator["tags"] = new ConfigValidatorAttribute { SelectList = "x|y", MultiSelect = true };
            // An empty rule; its checks come from the Proxy child set that typeDics names.
            validator.BaseValidator["proxy"] = new ConfigValidatorAttribute();
            // Maps the proxy key to the child set's name in ChildValidator.
            validator.typeDics["proxy"] = "Proxy";
            var proxy = new ValidatorConfig();
            proxy.BaseValidator["port"] = new ConfigValidatorAttribute { MinValue = 1, MaxValue = 65535 };
            validator.ChildValidator["Proxy"] = proxy;
            return validator;
        }

        [Fact]
        public void ValidatorCollectsEveryFaultOrThrowsTheFirst()
        {
            var good = JObject.Parse("{\"name\":\"n\",\"title\":\"t\",\"count\":10,\"mode\":\"b\",\"tags\":\"x|y\",\"proxy\":{\"port\":8080}}");
            var none = new List<string>();
            // With a list, faults are collected instead of thrown; the overload without a list
            // must not throw for valid input.
            NewValidator().Validator(good, none);
            Assert.Empty(none);
            NewValidator().Validator(good);

            // Six faults: name is missing, title is null, count 11 is above 10, mode c is not in
            // a|b, tags holds z, and proxy port 0 is below 1.
            var bad = JObject.Parse("{\"title\":null,\"count\":11,\"mode\":\"c\",\"tags\":\"x|z\",\"proxy\":{\"port\":0}}");
            var errors = new List<string>();
            NewValidator().Validator(bad, errors);
            Assert.Equal(6, errors.Count);
            // The missing required name is reported first.
            Assert.Contains("name", errors[0]);
            Assert.Contains(errors, e => e.Contains("[this.title]"));
            Assert.Contains(errors, e => e.Contains("[this.count]") && e.Contains("[11]"));
            Assert.Contains(errors, e => e.Contains("[this.mode]") && e.Contains("[c]"));
            // For a multi-select, only the unlisted item z is named, not the valid x.
            Assert.Contains(errors, e => e.Contains("[this.tags]") && e.Contains("[z]") && !e.Contains("[x]"));
            // Nested faults carry the full path from this.
            Assert.Contains(errors, e => e.Contains("[this.proxy.port]"));

            // Without a list, the first fault is thrown as a ValidatorException.
            var ex = Assert.Throws<ValidatorException>(() => NewValidator().Validator(bad));
            Assert.StartsWith("验证错误：", ex.Message);
            Assert.Contains("name", ex.Message);
        }

        [Fact]
        public void UiReferencesResolveThroughTheCallbackWithTheLoadedLabels()
        {
            var oldBase = BasePath.CurrentBaseDirectory;
            var oldLabels = ApplicatinComponent.UIComponentLanguages;
            try
            {
                Directory.CreateDirectory(folder);
                // InitAppUILanguages reads key-to-label pairs from this file in the base
                // directory; this pair maps the key name to the label used in the templates below.
                File.WriteAllText(Path.Combine(folder, "System.Component.Language.dll"), "{\"name\":\"姓名\"}");
                BasePath.CurrentBaseDirectory = folder;
                ApplicatinComponent.InitAppUILanguages();

                var asked = new List<FormEventConfig>();
                Func<FormEventConfig, object> ui = c =>
                {
                    asked.Add(new FormEventConfig { operation = c.operation, form = c.form, layer = c.layer, key = c.key });
                    // Unknown keys return null, which renders as empty text.
                    return c.key == "name" ? "Ann" : null;
                };

                // The label in the two-part path resolves back to the key name, with an empty
                // layer. The three-part path is read as form, layer and key, and age, which has no
                // label, is passed as written.
                Assert.Equal("Hi Ann and !", "Hi {{UI.login.姓名}} and {{UI.login.panel.age}}!".ToCompileMustacheUiPathConfig(ui));
                Assert.Equal(("get", "login", "", "name"), (asked[0].operation, asked[0].form, asked[0].layer, asked[0].key));
                Assert.Equal(("login", "panel", "age"), (asked[1].form, asked[1].layer, asked[1].key));

                asked.Clear();
                // The condition compiles to the callback's value for the referenced field, here
                // "Ann".
                Assert.Equal("Ann", "UI.login.姓名 == 'Ann'".ToCompileConditionUiPathConfig(ui));
                Assert.Equal(("get", "login", "", "name"), (asked[0].operation, asked[0].form, asked[0].layer, asked[0].key));
                // A three-part path in a condition passes panel as the layer.
                Assert.Equal("Ann", "UI.login.panel.姓名 == 'Ann'".ToCompileConditionUiPathConfig(ui));
                Assert.Equal("panel", asked[1].layer);

                // Empty input throws in both forms.
                Assert.Throws<Exception>(() => "".ToCompileMustacheUiPathConfig(ui));
                Assert.Throws<Exception>(() => "".ToCompileConditionUiPathConfig(ui));
            }
            finally
            {
                BasePath.CurrentBaseDirectory = oldBase;
                ApplicatinComponent.UIComponentLanguages = oldLabels;
            }
        }

        [Fact]
        public void TemplateTagsJoinAndFirstRenderAfterRegistration()
        {
            // The custom tags must be registered before rendering.
            MustacheExt.initRegisterTags();
            var vars = new Vars();
            vars.FlowVar["list"] = new List<string> { "a", "b", "c" };
            vars.FlowVar["json"] = "[\"p\",\"q\"]";

            // join writes the list items separated by a comma and a space, and ui gives the same
            // joined text.
            Assert.Equal("[a, b, c]", "[{{#join FlowVar.list}}]".ToMustacheCombine(new IdConfig(), vars));
            Assert.Equal("a, b, c", "{{#ui FlowVar.list}}".ToMustacheCombine(new IdConfig(), vars));
            // first parses the JSON string as an array and renders its first item as JSON, quotes
            // included.
            Assert.Equal("\"p\"", "{{#first FlowVar.json}}{{json}}{{/first}}".ToMustacheCombine(new IdConfig(), vars));
        }

        [Fact]
        public void CombiningFillsResourcesAndUiReferencesIntoTheConfig()
        {
            var step = new CombineStep();
            step.BaseManager = new BaseComponentRunManager
            {
                Logger = new ComponentLogger(),
                Browser = new BrowserOperate(),
                AppResources = new Dictionary<string, StaticFiles>
                {
                    ["tpl"] = new StaticFiles { content = "hello" },
                    ["logo"] = new StaticFiles { base64 = "QUJD" }
                },
                AppUIPropertiesFunc = c => c.form + "." + c.key
            };
            step.Languages.ToLoadLanguage("zh", "{\"Name\":\"Combine\"}");
            // Templates are filled inside nested objects too, while plain holds no template.
            step.componentConfig = JToken.Parse("{\"text\":\"<{{resource.tpl}}>\",\"more\":{\"img\":\"{{resource.logo}}\",\"who\":\"{{UI.login.user}}\",\"gone\":\"{{resource.none}}\"},\"plain\":\"x\"}");
            step.inputDatas = "in";
            step.Execute();

            var output = (JObject)step.outputDatas;
            Assert.Equal("<hello>", (string)output["text"]);
            // tpl has content, which fills text; logo has only base64, so its base64 is used.
            Assert.Equal("QUJD", (string)output["more"]["img"]);
            // The UI callback here returns the form and the key joined by a dot.
            Assert.Equal("login.user", (string)output["more"]["who"]);
            // An unknown resource leaves its placeholder unchanged.
            Assert.Equal("{{resource.none}}", (string)output["more"]["gone"]);
            Assert.Equal("x", (string)output["plain"]);
        }
    }
}
