// Outlook stand-in: the in-memory objects behind the Outlook interop types that WelraTor calls.
// The default Contacts folder holds one subfolder shown as an address book; Display prints a
// contact to the stand-in's output, Save stores it in its folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class OutlookApplication : Application, NameSpace, IServiceProvider
    {
        readonly TextWriter output;
        public readonly ContactFolder Contacts;
        public readonly ContactExplorer Explorer = new ContactExplorer();

        public OutlookApplication(TextWriter output)
        {
            this.output = output;
            Contacts = new ContactFolder("\\\\Outlook\\Contacts", output);
            Contacts.SubFolders.Add(new ContactFolder(Contacts.FolderPath + "\\Team", output) { ShowAsOutlookAB = true });
        }

        public IEnumerable<ContactFolder> AllFolders
        {
            get { return new[] { Contacts }.Concat(Contacts.SubFolders); }
        }

        public object CreateItem(OlItemType ItemType)
        {
            return new Contact(null, output);
        }

        public NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI") throw new ArgumentException("unknown namespace " + Type);
            return this;
        }

        public Explorer ActiveExplorer()
        {
            return Explorer;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (FolderType != OlDefaultFolders.olFolderContacts) throw new ArgumentException("no such folder");
            return Contacts;
        }

        /// <summary>The host items an add-in asks the VSTO runtime for.</summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(Application) ? this : null;
        }
    }

    public class ContactFolder : MAPIFolder, Folders
    {
        readonly TextWriter output;
        public readonly List<ContactFolder> SubFolders = new List<ContactFolder>();
        public readonly List<Contact> Saved = new List<Contact>();

        public ContactFolder(string path, TextWriter output)
        {
            FolderPath = path;
            this.output = output;
        }

        public string Name
        {
            get { return FolderPath.Substring(FolderPath.LastIndexOf('\\') + 1); }
        }

        public string FolderPath { get; private set; }

        public bool ShowAsOutlookAB { get; set; }

        public Folders Folders
        {
            get { return this; }
        }

        public Items Items
        {
            get { return new ContactItems(this, output); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return SubFolders.GetEnumerator();
        }
    }

    public class ContactItems : Items
    {
        static readonly Regex Term = new Regex(@"\G\s*(?<or>or)?\s*\[(?<field>\w+)\]\s*=\s*'(?<value>(?:[^']|'')*)'", RegexOptions.IgnoreCase);
        readonly ContactFolder folder;
        readonly TextWriter output;

        public ContactItems(ContactFolder folder, TextWriter output)
        {
            this.folder = folder;
            this.output = output;
        }

        /// <summary>
        /// Evaluates a filter of [Field]='value' terms joined by "or", quotes doubled inside a value.
        /// </summary>
        public object Find(string Filter)
        {
            var terms = new List<KeyValuePair<string, string>>();
            int at = 0;
            for (Match match = Term.Match(Filter); match.Success; match = Term.Match(Filter, at))
            {
                if (match.Groups["or"].Success != (terms.Count > 0)) break;
                terms.Add(new KeyValuePair<string, string>(match.Groups["field"].Value, match.Groups["value"].Value.Replace("''", "'")));
                at = match.Index + match.Length;
            }
            if (terms.Count == 0 || Filter.Substring(at).Trim().Length > 0)
            {
                throw new ArgumentException("Cannot parse condition: " + Filter);
            }
            return folder.Saved.FirstOrDefault(c => terms.Any(t => c.Get(t.Key) == t.Value));
        }

        public object Add(object Type)
        {
            if (Type != null && !OlItemType.olContactItem.Equals(Type)) throw new ArgumentException("only contacts here");
            return new Contact(folder, output);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return folder.Saved.GetEnumerator();
        }
    }

    public class Contact : ContactItem
    {
        readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        readonly ContactFolder folder;
        readonly TextWriter output;

        public Contact(ContactFolder folder, TextWriter output)
        {
            this.folder = folder;
            this.output = output;
        }

        public string Get(string field)
        {
            string value;
            return fields.TryGetValue(field, out value) ? value : "";
        }

        public void Set(string field, string value)
        {
            fields[field] = value;
        }

        public override string ToString()
        {
            return string.Join(" ", fields.Where(f => !string.IsNullOrEmpty(f.Value)).Select(f => f.Key + "=" + f.Value.Replace("\r\n", "\\r\\n")));
        }

        public void Display(object Modal)
        {
            bool isNew = folder == null || !folder.Saved.Contains(this);
            output.WriteLine("display {0}{1}: {2}", folder == null ? "(no folder)" : folder.FolderPath, isNew ? " (new)" : "", this);
        }

        public void Save()
        {
            if (folder != null && !folder.Saved.Contains(this)) folder.Saved.Add(this);
            output.WriteLine("saved {0}: {1}", folder == null ? "(no folder)" : folder.FolderPath, this);
        }

        public string Body { get { return Get("Body"); } set { Set("Body", value); } }
        public string AssistantTelephoneNumber { get { return Get("AssistantTelephoneNumber"); } set { Set("AssistantTelephoneNumber", value); } }
        public string Business2TelephoneNumber { get { return Get("Business2TelephoneNumber"); } set { Set("Business2TelephoneNumber", value); } }
        public string BusinessTelephoneNumber { get { return Get("BusinessTelephoneNumber"); } set { Set("BusinessTelephoneNumber", value); } }
        public string CallbackTelephoneNumber { get { return Get("CallbackTelephoneNumber"); } set { Set("CallbackTelephoneNumber", value); } }
        public string CarTelephoneNumber { get { return Get("CarTelephoneNumber"); } set { Set("CarTelephoneNumber", value); } }
        public string CompanyMainTelephoneNumber { get { return Get("CompanyMainTelephoneNumber"); } set { Set("CompanyMainTelephoneNumber", value); } }
        public string GovernmentIDNumber { get { return Get("GovernmentIDNumber"); } set { Set("GovernmentIDNumber", value); } }
        public string Home2TelephoneNumber { get { return Get("Home2TelephoneNumber"); } set { Set("Home2TelephoneNumber", value); } }
        public string HomeFaxNumber { get { return Get("HomeFaxNumber"); } set { Set("HomeFaxNumber", value); } }
        public string HomeTelephoneNumber { get { return Get("HomeTelephoneNumber"); } set { Set("HomeTelephoneNumber", value); } }
        public string ISDNNumber { get { return Get("ISDNNumber"); } set { Set("ISDNNumber", value); } }
        public string MobileTelephoneNumber { get { return Get("MobileTelephoneNumber"); } set { Set("MobileTelephoneNumber", value); } }
        public string OrganizationalIDNumber { get { return Get("OrganizationalIDNumber"); } set { Set("OrganizationalIDNumber", value); } }
        public string OtherFaxNumber { get { return Get("OtherFaxNumber"); } set { Set("OtherFaxNumber", value); } }
        public string OtherTelephoneNumber { get { return Get("OtherTelephoneNumber"); } set { Set("OtherTelephoneNumber", value); } }
        public string PagerNumber { get { return Get("PagerNumber"); } set { Set("PagerNumber", value); } }
        public string PrimaryTelephoneNumber { get { return Get("PrimaryTelephoneNumber"); } set { Set("PrimaryTelephoneNumber", value); } }
        public string RadioTelephoneNumber { get { return Get("RadioTelephoneNumber"); } set { Set("RadioTelephoneNumber", value); } }
        public string TelexNumber { get { return Get("TelexNumber"); } set { Set("TelexNumber", value); } }
        public string TTYTDDTelephoneNumber { get { return Get("TTYTDDTelephoneNumber"); } set { Set("TTYTDDTelephoneNumber", value); } }
    }

    public class ContactExplorer : Explorer
    {
        object[] selected = new object[0];

        public void Select(params object[] items)
        {
            selected = items;
        }

        public Selection Selection
        {
            get { return new ItemSelection(selected); }
        }
    }

    public class ItemSelection : Selection
    {
        readonly object[] items;

        public ItemSelection(object[] items)
        {
            this.items = items;
        }

        /// <summary>Numbered from 1, as Outlook does; out of range throws.</summary>
        public object this[object Index]
        {
            get { return items[(int)Index - 1]; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
