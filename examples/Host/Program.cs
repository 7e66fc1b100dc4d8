/*
 * Main cuts the arguments into calls with Split and creates the target from the first call. For
 * each later call it finds the public method with that name and argument count, converts the
 * strings with Convert, invokes the method and prints the results with Show. It returns 2 when no
 * class is named, 1 when an invoked member throws, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lorronex.Vs.Php.RemoteServices;
using Lorronex.Vs.Php.Utils;
using PHPProjectExtLib;

namespace Lorronex.Vs.Php.Examples
{
    /// <summary>
    /// Does the host's part: creates the class named first (with any constructor arguments), then
    /// calls each member named after a "+" with the arguments that follow it, by name as the host
    /// calls these COM classes, and prints each result, ref value and Progress message.
    ///   Host RemoteServer + Init PRP_PROTOCOL_FTP 127.0.0.1 2121 lorronex secret /site "" /tmp/site + GetFileList /site
    /// "(null)" passes null; properties are called through their accessors (get_X, set_X).
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string[][] calls = Split(args);
            // Split always yields at least one call, so this catches an empty argument list or one
            // that starts with "+".
            if (calls.Length == 0 || calls[0].Length == 0)
            {
                Console.Error.WriteLine("usage: Host <Class> [constructor arguments] + <Member> [arguments] + ...");
                return 2;
            }
            Type type = new[] { typeof(RemoteServer).Assembly, typeof(BrowserTools).Assembly }
                .SelectMany(a => a.GetExportedTypes()).First(t => t.Name == calls[0][0]);
            // The constructor is picked by parameter count alone, so "RemoteServer" with no
            // further arguments gets the parameterless constructor and an empty argument array.
            object target = Activator.CreateInstance(type, Convert(type.GetConstructors()
                .First(c => c.GetParameters().Length == calls[0].Length - 1).GetParameters(), calls[0].Skip(1).ToArray()));

            DeployServer deploy = target as DeployServer;
            if (deploy != null)
                deploy.Progress += (string msg, int error, out int retVal) =>
                {
                    // retVal is an out parameter that the handler must assign; here it is always
                    // 0.
                    Console.WriteLine("Progress{0}: {1}", error == 0 ? "" : " (error)", msg);
                    retVal = 0;
                };

            try
            {
                foreach (string[] call in calls.Skip(1))
                {
                    string[] values = call.Skip(1).ToArray();
                    // Overloads are told apart only by argument count. Properties match through
                    // their get_ and set_ accessors, which GetMethods includes.
                    MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                        .First(m => m.Name == call[0] && m.GetParameters().Length == values.Length);
                    object[] arguments = Convert(method.GetParameters(), values);
                    // Invoke writes ref and out results back into arguments, and the loop below
                    // reads them from there by parameter position.
                    object result = method.Invoke(method.IsStatic ? null : target, arguments);
                    Console.WriteLine("{0} -> {1}", call[0], Show(result));
                    foreach (ParameterInfo p in method.GetParameters().Where(p => p.ParameterType.IsByRef))
                        Console.WriteLine("  {0} = {1}", p.Name, Show(arguments[p.Position]));
                }
            }
            catch (TargetInvocationException e)
            {
                // Only errors thrown inside an invoked member land here, and any calls after it
                // are skipped.
                Console.WriteLine("error: " + e.InnerException.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Cuts the arguments at each "+", so A x + M + N 1 gives [A x], [M] and [N 1].
        /// </summary>
        private static string[][] Split(string[] args)
        {
            List<List<string>> calls = new List<List<string>> { new List<string>() };
            foreach (string arg in args)
            {
                if (arg == "+")
                    calls.Add(new List<string>());
                else
                    calls[calls.Count - 1].Add(arg);
            }
            return calls.Select(call => call.ToArray()).ToArray();
        }

        private static object[] Convert(ParameterInfo[] parameters, string[] values)
        {
            object[] converted = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (type.IsByRef)
                    type = type.GetElementType();
                // Enum values are parsed case-sensitively by member name, e.g. PRP_PROTOCOL_FTP.
                // Any other value goes through Convert.ChangeType with the current culture, so
                // "2121" becomes the int 2121.
                converted[i] = values[i] == "(null)" ? null
                    : type.IsEnum ? Enum.Parse(type, values[i])
                    : System.Convert.ChangeType(values[i], type);
            }
            return converted;
        }

        private static string Show(object value)
        {
            if (value == null)
                return "(null)";
            System.Collections.IEnumerable list = value as System.Collections.IEnumerable;
            // Strings are enumerable too, so they are excluded and print whole. An int[] { 1, 2 }
            // prints as [1, 2].
            return list != null && !(value is string) ? "[" + string.Join(", ", list.Cast<object>()) + "]" : value.ToString();
        }
    }
}
