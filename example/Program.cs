// Stands in for the Media Center page: creates Obvibex.FlickrMCE by its name as the page's script does,
// asks its IObjectSafety for the options as the IE host does, then calls the methods named on standard input,
// one line "method arg arg..." at a time, and prints what each returns.
using System;
using System.Linq;
using System.Reflection;

class Program
{
    static void Main()
    {
        Type type = Type.GetType("Obvibex.FlickrMCE, FlickrMCE", true);
        object flickrMCE = Activator.CreateInstance(type);

        Guid iidObjectSafety = new Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064");
        Type objectSafety = type.GetInterfaces().First(i => i.GUID == iidObjectSafety);
        object[] options = { new Guid("00020400-0000-0000-C000-000000000046"), 0, 0 }; // IID_IDispatch, supported, enabled
        object result = objectSafety.GetMethod("GetInterfaceSafetyOptions").Invoke(flickrMCE, options);
        Console.WriteLine("GetInterfaceSafetyOptions: " + result + ", supported " + options[1] + ", enabled " + options[2]);
        result = objectSafety.GetMethod("SetInterfaceSafetyOptions").Invoke(flickrMCE, new object[] { options[0], options[1], options[2] });
        Console.WriteLine("SetInterfaceSafetyOptions: " + result);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == words[0] && m.GetParameters().Length == words.Length - 1);
            if (method == null)
            {
                Console.WriteLine("error: no method " + words[0] + " taking " + (words.Length - 1) + " arguments");
                continue;
            }
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                    args[i] = Convert.ChangeType(words[i + 1], parameters[i].ParameterType);
                Console.WriteLine(method.Invoke(flickrMCE, args));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + (ex.InnerException ?? ex).ToString());
            }
        }
    }
}
