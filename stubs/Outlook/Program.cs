// Outlook stand-in program: loads WelraTor's ThisAddIn as Office does (Initialize, data bindings,
// FinishInitialization, so Startup opens the add-in's listener; OnShutdown at exit) over the
// in-memory store, and takes typed commands on stdin:
//   add FOLDER Field=Value ...   a contact in Contacts or Team, saved
//   list                         the folders and their contacts
//   quit
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace OutlookStandIn
{
    public class OutlookHost
    {
        readonly TextWriter output;
        public readonly OutlookApplication Application;
        public readonly WelraTor.ThisAddIn AddIn;

        public OutlookHost(TextWriter output)
        {
            this.output = output;
            Application = new OutlookApplication(output);
            AddIn = new WelraTor.ThisAddIn(new Factory(), Application);
            AddIn.Load();
        }

        ContactFolder Folder(string name)
        {
            ContactFolder folder = Application.AllFolders.FirstOrDefault(f => f.Name == name);
            if (folder == null) throw new ArgumentException("no folder " + name);
            return folder;
        }

        /// <summary>Runs one typed command; false after quit.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            try
            {
                switch (words[0])
                {
                    case "add":
                        var contact = (Contact)Folder(words[1]).Items.Add(OlItemType.olContactItem);
                        foreach (string pair in words.Skip(2))
                        {
                            int eq = pair.IndexOf('=');
                            if (eq <= 0) throw new ArgumentException("not Field=Value: " + pair);
                            contact.Set(pair.Substring(0, eq), pair.Substring(eq + 1));
                        }
                        contact.Save();
                        break;
                    case "list":
                        foreach (ContactFolder folder in Application.AllFolders)
                        {
                            output.WriteLine("{0}{1}", folder.FolderPath, folder.ShowAsOutlookAB ? " (address book)" : "");
                            for (int i = 0; i < folder.Saved.Count; i++) output.WriteLine("  {0}: {1}", i + 1, folder.Saved[i]);
                        }
                        break;
                    case "quit":
                        return false;
                    default:
                        output.WriteLine("commands: add FOLDER Field=Value ..., list, quit");
                        break;
                }
            }
            catch (System.Exception e)
            {
                output.WriteLine("error: " + e.Message);
            }
            return true;
        }

        static void Main()
        {
            var host = new OutlookHost(Console.Out);
            Console.WriteLine("Outlook stand-in: add-in loaded");
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line))
            {
            }
            host.AddIn.Unload();
        }
    }
}
