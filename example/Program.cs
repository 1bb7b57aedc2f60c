/*
 * Stands in for the native program that loads psHMAC.dll, as the export step runs only on Windows.
 * It finds the static method whose DllExport attribute names "ComputeHash", calls it with the key
 * and file path given on the command line, prints the status code and exits with it.
 */
using System;
using System.Linq;
using System.Reflection;

namespace example
{
    static class Program
    {
        static int Main(String[] args)
        {
            //Find the export by its name, as the native caller does
            MethodInfo export = Assembly.Load("psHMAC").GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .First(m => m.GetCustomAttributes(false).Any(a => "ComputeHash".Equals(a.GetType().GetProperty("ExportName")?.GetValue(a, null))));
            int status = (int)export.Invoke(null, new object[] { args[0], args[1] });
            Console.WriteLine(status);
            return status;
        }//End of Main()
    }//End of Class
}
