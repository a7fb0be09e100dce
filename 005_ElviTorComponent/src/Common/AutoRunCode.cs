/*
 * Compiles or scripts C# source text at run time and returns what it produces. GetCodeResult
 * compiles the text into an in-memory library against the loaded assemblies, loads it, finds a
 * class by simple name and invokes one method by reflection. Any failure is printed to the console
 * and gives null. Run instead evaluates the text as a script and reports any failure message
 * through its out parameter.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Scripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ElviTor.Component.Common
{
    /// <summary>
    /// 自动编译代码
    /// </summary>
    public static class AutoRunCode
    {
        /// <summary>
        /// The class is matched on Type.Name, not the full name, so the first type with that simple
        /// name wins when two namespaces share it. Any exception is caught and ends as null, so a
        /// failure looks the same as a method that returns null.
        /// </summary>
        public static object? GetCodeResult(string Code, string ClassName, string MethodName, object[] parameters, object BaseObj = null)
        {
            try
            {
                var assemblyName = "AutoRunTest.g";
                var tree = CSharpSyntaxTree.ParseText(Code);

                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                var references = new List<MetadataReference>();
                // An assembly without a file path makes CreateFromFile throw and is skipped, so
                // code that needs its types fails to compile.
                foreach (Assembly assembly in assemblies)
                {
                    try
                    {
                        references.Add(MetadataReference.CreateFromFile(assembly.Location));
                    }
                    catch (Exception)
                    {

                    }
                }
                var compilation = CSharpCompilation.Create(assemblyName)
                    .AddSyntaxTrees(tree)
                    .WithOptions(new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary))
                    .AddReferences(references);

                using var ms = new MemoryStream();

                var emitResult = compilation.Emit(ms);
                if (emitResult.Success)
                {
                    ms.Seek(0, SeekOrigin.Begin);
                    var assembly = Assembly.Load(ms.ToArray());
                    var type = assembly.GetTypes().FirstOrDefault(x => x.Name == ClassName);
                    if (type == null)
                    {
                        throw new Exception("未找到对应的类！");
                    }
                    // GetMethod by name alone throws AmbiguousMatchException when the class has
                    // overloads of that name, and the outer catch turns this into null.
                    var method = type.GetMethod(MethodName);
                    if (method == null)
                    {
                        throw new Exception("未找到对应的方法！");
                    }
                    // An instance is made only for an instance method called with no object. If
                    // the parameterless constructor fails, BaseObj stays null and Invoke throws,
                    // which also ends as null.
                    if (BaseObj == null && !method.IsStatic)
                    {
                        try
                        {
                            BaseObj = Activator.CreateInstance(type);
                        }
                        catch
                        {

                        }
                    }
                    return method.Invoke(BaseObj, parameters);
                }
                else
                {
                    throw new Exception($"代码编译错误 - {string.Join(";", emitResult.Diagnostics.Select(t => t.ToString()))}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AutoRunError: " + ex.Message);
            }
            return null;

        }

        /// <summary>
        /// Blocks on the script task. The script sees only the core library and the System
        /// namespace, with C# 8 syntax. On success error is empty; on failure it holds the
        /// exception message and null is returned.
        /// </summary>
        public static object? Run(string Code, out string error)
        {
            try
            {

                ScriptOptions options = ScriptOptions.Default
                    .AddReferences(MetadataReference.CreateFromFile(typeof(object).Assembly.Location))
                    .AddImports("System")
                    .WithLanguageVersion(LanguageVersion.CSharp8)
                    .WithOptimizationLevel(OptimizationLevel.Release)
                    .WithEmitDebugInformation(false)
                    .WithWarningLevel(4);

                var state = CSharpScript.RunAsync(Code, options).Result;
                error = "";
                return state.ReturnValue;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return null;
        }

        public static object? Run(string Code)
        {
            return Run(Code, out _);
        }
    }
}
