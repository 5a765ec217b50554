// Stand-in for the VSTO runtime: just the members that WelraTor's ThisAddIn and Globals use, and
// Load / GetRibbonExtensibility / Unload, through which a host (the Outlook stand-in) drives the
// add-in's life as Office does. An Outlook add-in has no cached data, form regions or task panes
// here: DataHost is null and the collections stay empty.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}

namespace Microsoft.Office.Tools
{
    /// <summary>The document data cache of a customization; add-ins have none.</summary>
    public interface ICachedDataHost
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    public sealed class CustomTaskPaneCollection : IDisposable
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public sealed class RibbonFactory
    {
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; private set; }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public interface IFormRegion
    {
    }

    public abstract class FormRegionCollectionBase
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list)
        {
            Items = list;
        }

        public IList<IFormRegion> Items { get; private set; }
    }

    public class Factory
    {
        readonly Ribbon.RibbonFactory ribbonFactory = new Ribbon.RibbonFactory();

        public Ribbon.RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(object host, object container, string primaryCookie, string identifier, object containerComponent)
        {
            return new CustomTaskPaneCollection();
        }
    }

    public abstract class OutlookAddInBase
    {
        readonly IServiceProvider serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;

        public event EventHandler Shutdown;

        public ICachedDataHost DataHost
        {
            get { return null; }
        }

        /// <summary>Starts the add-in as Office does when it loads it.</summary>
        public void Load()
        {
            Initialize();
            InitializeDataBindings();
            FinishInitialization();
        }

        /// <summary>What Office asks the add-in for before it reads the ribbon XML.</summary>
        public Microsoft.Office.Core.IRibbonExtensibility GetRibbonExtensibility()
        {
            return CreateRibbonExtensibilityObject();
        }

        /// <summary>Stops the add-in as Office does when it closes.</summary>
        public void Unload()
        {
            OnShutdown();
        }

        public IList<IFormRegion> GetFormRegions()
        {
            return new List<IFormRegion>();
        }

        public object GetFormRegions(object windowObject, Type collectionType)
        {
            return Activator.CreateInstance(collectionType, GetFormRegions());
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>The host's object, such as Outlook's Application, from the host's services.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        protected void BeginInit()
        {
        }

        protected void EndInit()
        {
        }
    }
}
