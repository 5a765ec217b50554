// Example host: does the part of Edge.js in the desktop phone client that loads a module and
// calls its methods, and no more. One instance of the class serves the whole run.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EdgeHost
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: EdgeHost MODULE.dll Namespace.Class");
                return 2;
            }
            Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
            object module = Activator.CreateInstance(type);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                int space = line.IndexOf(' ');
                string name = space < 0 ? line : line.Substring(0, space);
                string json = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    Console.WriteLine("=> " + JsonConvert.SerializeObject(Call(module, name, json)));
                }
                catch (Exception e)
                {
                    while (e is TargetInvocationException || e is AggregateException) e = e.InnerException;
                    Console.WriteLine("fault: " + e.GetType().Name + ": " + e.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Passes the JSON as Edge marshals it: an array as object[] of strings and numbers, a
        /// string as a string; a method without parameters gets nothing.
        /// </summary>
        static object Call(object module, string name, string json)
        {
            MethodInfo method = module.GetType().GetMethod(name);
            if (method == null) throw new MissingMethodException(module.GetType().FullName, name);
            object input = json.Length == 0 ? null : ToEdge(JToken.Parse(json));
            object[] parameters = method.GetParameters().Length == 0 ? new object[0] : new[] { input };
            return ((Task<object>)method.Invoke(module, parameters)).GetAwaiter().GetResult();
        }

        static object ToEdge(JToken token)
        {
            if (token is JArray array) return array.Select(ToEdge).ToArray();
            return ((JValue)token).Value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : ((JValue)token).Value;
        }
    }
}
