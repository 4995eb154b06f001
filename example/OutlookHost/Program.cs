// The host example: plays Outlook's part for the add-in, on the stand-in Outlook objects. It creates
// and starts the add-in as the VSTO runtime does, then does what its arguments say and prints what
// comes back.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using MELNORIX;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace OutlookHost
{
    internal class Program
    {
        /// <summary>
        /// Printed when there are no arguments or an unknown command is met. Each command reads its
        /// own following arguments, so commands and their arguments form one list, e.g. "ribbon
        /// Microsoft.Outlook.Explorer menu".
        /// </summary>
        private const string Usage = @"usage: OutlookHost.exe command [command ...]
  ribbon <ribbon id>           print the ribbon XML, e.g. Microsoft.Outlook.Explorer
  callback <name> <tag> [id]   call a ribbon callback for a control in the explorer
  menu                         show the dynamic menu of files to share
  select <file> ...            select a mail with these attachments in the explorer
  send <file> ...              write a mail with these attachments and send it";

        /// <summary>
        /// Passed to the add-in as its host services. It answers only a request for the Outlook
        /// Application type, with the application that Main creates, and returns null for any other
        /// type.
        /// </summary>
        private sealed class HostServices : IServiceProvider
        {
            private readonly OutlookApplication application;

            public HostServices(OutlookApplication application)
            {
                this.application = application;
            }

            public object GetService(Type serviceType) => serviceType == typeof(Microsoft.Office.Interop.Outlook.Application) ? application : null;
        }

        /// <summary>
        /// Stands in for the ribbon the add-in drives: Invalidate and InvalidateControl print a
        /// line instead of redrawing, so the output shows which controls the add-in asks to
        /// refresh.
        /// </summary>
        private sealed class RibbonUI : IRibbonUI
        {
            public void Invalidate() => Console.WriteLine("[ribbon] invalidate all");
            public void InvalidateControl(string ControlID) => Console.WriteLine("[ribbon] invalidate " + ControlID);
        }

        /// <summary>
        /// Start-up runs in a fixed order: Initialize, then the ribbon object is requested by its
        /// interface GUID, RibbonLoaded is called with the RibbonUI, and FinishInitialization
        /// follows. The arguments are then handled left to right, and each case moves i past the
        /// arguments it consumes. An unknown command prints the usage and returns 1 without calling
        /// OnShutdown; otherwise the run ends with OnShutdown and 0.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 1;
            }
            var outlook = new OutlookApplication();
            var addIn = new ThisAddIn(new Factory(), new HostServices(outlook));
            IEntryPoint entryPoint = addIn;
            entryPoint.Initialize();
            var ribbon = (IRibbonExtensibility)entryPoint.RequestService(typeof(IRibbonExtensibility).GUID);
            // RibbonLoaded is found by name through reflection, so the add-in holds its IRibbonUI
            // before start-up finishes.
            Call(ribbon, "RibbonLoaded", new RibbonUI());
            entryPoint.FinishInitialization();
            Console.WriteLine("[host] add-in started");

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "ribbon":
                        Console.WriteLine(ribbon.GetCustomUI(args[++i]) ?? "(no ribbon)");
                        break;
                    case "callback":
                        string name = args[++i], tag = args[++i];
                        // The optional id is taken only if the next argument contains "_", which
                        // no command name does, so a following command is not consumed as an id.
                        // "callback GetLabel Share" uses id "TabMail_Share"; "callback GetLabel
                        // Share TabNewMailMessage_Share" uses the id as given.
                        string id = i + 1 < args.Length && args[i + 1].Contains("_") ? args[++i] : "TabMail_" + tag;
                        Print(Call(ribbon, name, new RibbonControl(id, tag, outlook.Explorer)));
                        break;
                    case "menu":
                        var menuControl = new RibbonControl("TabNewMailMessage_Dracoon_ShareDynamicMenu", "Dracoon_ShareDynamicMenu", outlook.Explorer);
                        // The result of the first call is dropped; only the second call, made two
                        // seconds later, is printed.
                        Call(ribbon, "GetDynamicMenuContent", menuControl);
                        System.Threading.Thread.Sleep(2000);
                        Print(Call(ribbon, "GetDynamicMenuContent", menuControl));
                        break;
                    case "select":
                    case "send":
                        string command = args[i];
                        var mail = new OutlookMailItem { Subject = "Files" };
                        mail.To.Add("recipient@example.com");
                        // Stops at the first argument that is not an existing file, and that
                        // argument is then read as the next command. With "send a.txt
                        // missing.txt", a.txt is attached and "missing.txt" reaches the default
                        // case, which prints the usage and returns 1.
                        while (i + 1 < args.Length && File.Exists(args[i + 1]))
                        {
                            mail.AttachedFiles.Add(args[++i]);
                        }
                        if (command == "select")
                        {
                            outlook.Explorer.Select(mail);
                            Console.WriteLine("[host] selected a mail with " + mail.AttachedFiles.Count + " attachments");
                        }
                        else
                        {
                            Console.WriteLine("[host] sending a mail with " + mail.AttachedFiles.Count + " attachments");
                            // True from Send means sent and false means the add-in set Cancel; an
                            // exception thrown inside the add-in is caught by Try and printed as
                            // an error.
                            Print(Try(() => outlook.Send(mail) ? "sent" : "not sent: the add-in cancelled it"));
                        }
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 1;
                }
            }

            entryPoint.OnShutdown();
            Console.WriteLine("[host] add-in shut down");
            return 0;
        }

        /// <summary>
        /// Returns the exception in place of a result, so one failing command does not end the run;
        /// Print tells the two apart.
        /// </summary>
        private static object Try(Func<object> action)
        {
            try
            {
                return action();
            }
            catch (System.Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Looks up a public method by name on the target's runtime type and invokes it with one
        /// argument. Exceptions thrown inside the method arrive wrapped in
        /// TargetInvocationException, and a name with no such method also ends as an exception
        /// returned by Try.
        /// </summary>
        private static object Call(object target, string method, object argument) =>
            Try(() => target.GetType().GetMethod(method).Invoke(target, new[] { argument }));

        private static void Print(object result)
        {
            // Unwrapped, so the printed error names the add-in's own exception and not
            // reflection's wrapper.
            if (result is TargetInvocationException invocation) result = invocation.InnerException;
            switch (result)
            {
                case System.Exception e:
                    Console.WriteLine("[error] " + e.GetType().Name + ": " + e.Message);
                    break;
                case Image image:
                    Console.WriteLine("[image] " + image.Width + "x" + image.Height);
                    break;
                case null:
                    Console.WriteLine("(null)");
                    break;
                default:
                    Console.WriteLine(result);
                    break;
            }
        }
    }
}
