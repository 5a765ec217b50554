// Outlook stand-in program: loads WelraTor's ThisAddIn as Office does (Initialize, data bindings,
// FinishInitialization, so Startup opens the add-in's listener; OnShutdown at exit) over the
// in-memory store, and takes typed commands on stdin:
//   add FOLDER Field=Value ...   a contact in Contacts or Team, saved
//   list                         the folders and their contacts
//   select FOLDER N              the explorer's selection: contact N of FOLDER (no args: nothing)
//   menu                         the contact menu's buttons whose getVisible says true
//   click ID                     that button's onAction
//   quit
// The ribbon is read as Office reads it: the XML from GetCustomUI, its onLoad, getVisible and
// onAction callbacks called on the add-in's ribbon object by the names the XML gives.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;

namespace OutlookStandIn
{
    public class OutlookHost
    {
        readonly TextWriter output;
        public readonly OutlookApplication Application;
        public readonly WelraTor.ThisAddIn AddIn;
        readonly IRibbonExtensibility ribbon;
        readonly XElement[] buttons = new XElement[0];

        public OutlookHost(TextWriter output)
        {
            this.output = output;
            Application = new OutlookApplication(output);
            AddIn = new WelraTor.ThisAddIn(new Factory(), Application);
            AddIn.Load();
            ribbon = AddIn.GetRibbonExtensibility();
            string xml = ribbon == null ? null : ribbon.GetCustomUI("Microsoft.Outlook.Explorer");
            if (xml != null)
            {
                XElement customUI = XElement.Parse(xml);
                if (customUI.Attribute("onLoad") != null) Callback(customUI.Attribute("onLoad").Value, new RibbonUI());
                buttons = customUI.Descendants(customUI.Name.Namespace + "contextMenu")
                    .Where(m => (string)m.Attribute("idMso") == "ContextMenuContactItem")
                    .Descendants(customUI.Name.Namespace + "button").ToArray();
            }
        }

        object Callback(string name, object argument)
        {
            return ribbon.GetType().GetMethod(name).Invoke(ribbon, new[] { argument });
        }

        /// <summary>The ids and labels of the contact menu's buttons that show now.</summary>
        public string[] Menu()
        {
            return buttons.Where(b => b.Attribute("getVisible") == null
                    ? (string)b.Attribute("visible") != "false"
                    : (bool)Callback(b.Attribute("getVisible").Value, new RibbonControl((string)b.Attribute("id"))))
                .Select(b => (string)b.Attribute("id") + ": " + (string)b.Attribute("label")).ToArray();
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
                    case "select":
                        Application.Explorer.Select(words.Length < 3 ? new object[0] : new object[] { Folder(words[1]).Saved[int.Parse(words[2]) - 1] });
                        break;
                    case "menu":
                        foreach (string button in Menu()) output.WriteLine(button);
                        break;
                    case "click":
                        XElement clicked = buttons.FirstOrDefault(b => (string)b.Attribute("id") == words[1]);
                        if (clicked == null) throw new ArgumentException("no button " + words[1]);
                        Callback((string)clicked.Attribute("onAction"), new RibbonControl(words[1]));
                        break;
                    case "quit":
                        return false;
                    default:
                        output.WriteLine("commands: add FOLDER Field=Value ..., list, select [FOLDER N], menu, click ID, quit");
                        break;
                }
            }
            catch (System.Exception e)
            {
                output.WriteLine("error: " + e.Message);
            }
            return true;
        }

        class RibbonUI : IRibbonUI
        {
        }

        class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; private set; }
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
