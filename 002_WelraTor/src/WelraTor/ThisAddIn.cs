/*
 * Hooks the add-in's lifecycle: startup begins listening, Outlook receives a ContactMenu as its
 * ribbon extension, and shutdown does nothing.
 */
using System;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Newtonsoft.Json;

namespace WelraTor
{
    public partial class ThisAddIn
    {
        #region Add-in initialization

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            // Startup fires after Initialize has set Application, so listening can use it.
            this.StartListening();
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new ContactMenu();
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
