// Stand-in for the VSTO runtime (Microsoft.Office.Tools.*, Microsoft.VisualStudio.Tools.Applications.Runtime):
// the add-in base class and the factory types that ThisAddIn.Designer.cs and its generated glue use,
// with the life cycle the host drives through IEntryPoint: Initialize, RequestService (the ribbon),
// FinishInitialization (Startup), OnShutdown (Shutdown). Not a rebuild of the runtime.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index) { }
    }

    /// <summary>What the host calls on the add-in, in this order.</summary>
    public interface IEntryPoint
    {
        void Initialize();
        object RequestService(Guid serviceGuid);
        void FinishInitialization();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory { }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory) { }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    /// <summary>Made by the host; the add-in gets it in its constructor.</summary>
    public class Factory
    {
        private readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => ribbonFactory;
    }

    public interface IFormRegion { }

    public abstract class FormRegionCollectionBase
    {
        protected FormRegionCollectionBase(IList<IFormRegion> list)
        {
            FormRegions = list;
        }

        protected IList<IFormRegion> FormRegions { get; }
    }

    public abstract class OutlookAddInBase : IEntryPoint
    {
        private readonly IServiceProvider serviceProvider;

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The host objects (the Outlook application) come from the host's service provider.</summary>
        protected T GetHostItem<T>(Type type, string cookie) => (T)serviceProvider.GetService(type);

        /// <summary>This add-in has no form regions.</summary>
        public IList<IFormRegion> GetFormRegions() => new List<IFormRegion>();

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);
        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject() => null;

        protected virtual object RequestService(Guid serviceGuid) =>
            serviceGuid == typeof(IRibbonExtensibility).GUID ? CreateRibbonExtensibilityObject() : null;

        void IEntryPoint.Initialize() => Initialize();
        object IEntryPoint.RequestService(Guid serviceGuid) => RequestService(serviceGuid);
        void IEntryPoint.FinishInitialization() => FinishInitialization();
        void IEntryPoint.OnShutdown() => OnShutdown();
    }
}
