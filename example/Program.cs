// The host's part: builds the devices from a description file, creates the services of
// ATV71SystemCommonServices as the framework does, runs the one asked for and prints its result.
//   Example.exe DESCRIPTION SERVICE [ARG...]
// An argument is a string, or int:N, text:FILE (the file's text), structure:FILE (a
// DeviceStructure read from its XML), element:BRICK|MDL#... (an element by its full path),
// enum:TYPE.VALUE (an enumeration value).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ArchitectureLayer.Architecture;
using ArchitectureLayer.Services;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe DESCRIPTION SERVICE [ARG...]");
                return 2;
            }
            Kernel kernel = Kernel.Load(args[0]);
            kernel.CreateServices(typeof(ATV71SystemCommonServices.Loader.LoaderGetProtocolID).Assembly);
            Service service = kernel.FindService(args[1]);
            if (service == null)
            {
                Console.Error.WriteLine("no service " + args[1]);
                return 2;
            }
            object[] arguments = args.Skip(2).Select(a => Argument(kernel, a)).ToArray();
            object[] result = service is AsynchronousService
                ? RunAsynchronous((AsynchronousService)service, arguments)
                : ((SynchronousService)service).Execute(arguments);
            foreach (object element in result ?? new object[0])
            {
                Console.WriteLine(element);
            }
            return 0;
        }

        /// <summary>Runs the service's loop on its own thread; the end of standard input requests its stop.</summary>
        private static object[] RunAsynchronous(AsynchronousService service, object[] arguments)
        {
            object[] result = null;
            Thread loop = new Thread(() => result = service.Run(arguments));
            loop.Start();
            Thread input = new Thread(() =>
            {
                Console.In.ReadToEnd();
                service.RequestStop();
            }) { IsBackground = true };
            input.Start();
            loop.Join();
            return result;
        }

        private static object Argument(Kernel kernel, string text)
        {
            int colon = text.IndexOf(':');
            string value = text.Substring(colon + 1);
            switch (colon < 0 ? string.Empty : text.Substring(0, colon))
            {
                case "int":
                    return int.Parse(value);
                case "text":
                    return File.ReadAllText(value);
                case "structure":
                    return DD.SysDev.System.DeviceStructure.Parse(File.ReadAllText(value));
                case "element":
                    return kernel.ElementsProvider.GetElement(value);
                case "enum":
                    int dot = value.LastIndexOf('.');
                    Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .First(t => t.IsEnum && t.Name == value.Substring(0, dot));
                    return Enum.Parse(type, value.Substring(dot + 1));
                default:
                    return text;
            }
        }
    }
}
