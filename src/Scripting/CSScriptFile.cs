/*
 * Compiles one C# source file in memory into a CSScript subclass and gives the script a back link
 * to this host. The file name without its extension serves as both namespace and class name. Call
 * looks up a public script method by name through reflection and invokes it. The script interrupts
 * use Call to reach their callbacks.
 */
using REDLib.Collections;
using REDLib.Debugging;
using REDLib.GameObjects.Mobs;
using REDLib.World;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZoneServer.Scripting
{
    public class CSScriptFile
    {
        public MapInstance Map { get; set; }
        public CSScript Script { get; set; } = null;

        public CSScriptFile(string path)
        {
            Log.Warn($"Loading CSScript at {path}");

            // "Scripts/Kq01.cs" yields "Kq01", so the compiled type must be Kq01.Kq01.
            bool success = Load(path, Path.GetFileNameWithoutExtension(path));

            if (!success)
            {
                Log.Warn($"Script load failed -> {path}");
            }
        }
        private bool Load(string filePath, string nameSpace)
        {
            try
            {
                string content = string.Empty;
                var script_lines = File.ReadAllLines(filePath);

                // Each line is re-joined with '\n', so the compiler's reported line numbers match
                // the file.
                content = script_lines.Aggregate(content, (current, t) => current + $"{t}\n");

                var provider = new Microsoft.CSharp.CSharpCodeProvider(new FastDictionary<string, string>() { { "CompilerVersion", "v4.0" } });
                var parms = new CompilerParameters()
                {
                    GenerateInMemory = true,
                    GenerateExecutable = false
                };

                // Referencing the server and library assemblies lets script source use CSScript
                // and the game types.
                parms.ReferencedAssemblies.Add(typeof(ZoneServer).Assembly.Location);
                parms.ReferencedAssemblies.Add(typeof(REDLib.Server).Assembly.Location);

                var results = provider.CompileAssemblyFromSource(parms, content);

                // On any compile error, every error is logged and Script stays null.
                if (results.Errors.Count != 0)
                {
                    Log.Error($"Failed to compile CSScript '{filePath}' with the following error(s): \n");

                    foreach (CompilerError e in results.Errors)
                    {
                        Log.Error($"#{e.ErrorNumber}: {e.ErrorText} at line {e.Line}");
                    }
                    return false;
                }

                // If the type is missing or is not a CSScript, the as-cast yields null. Assigning
                // Host then throws, and the catch below logs it and returns false.
                Script = results.CompiledAssembly.CreateInstance(nameSpace + "." + nameSpace) as CSScript;
                Script.Host = this;

                return true;
            }
            catch (Exception exc)
            {
                Log.Error(exc);
                return false;
            }
        }
        public void Call(string methodName, params object[] args)
        {
            // An unknown name or a null Script means nothing is invoked.
            MethodInfo method = LoadMethod(methodName);

            if (method != null)
                method.Invoke(Script, args);
        }
        private MethodInfo LoadMethod(string methodName)
        {
            try
            {
                if(Script == null) { return null;  }
                // GetMethod sees only public methods. An overloaded name throws
                // AmbiguousMatchException, which the catch turns into null.
                return Script.GetType().GetMethod(methodName);
            }
            catch { return null; }
        }
    }
}
