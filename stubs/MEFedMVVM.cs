// Replacement for MEFedMVVM, which no registry serves: only the members that the trade bar calls, on the
// real MEF (System.ComponentModel.Composition). A view model is exported under its name; the locator
// keeps one container for the process over the assemblies in the application's folder.
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace MEFedMVVM.ViewModelLocator
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ExportViewModelAttribute : ExportAttribute
    {
        public ExportViewModelAttribute(string name)
            : base(name, typeof(object))
        {
        }
    }

    public static class LocatorBootstrapper
    {
        private static CompositionContainer _container;

        public static CompositionContainer EnsureLocatorBootstrapper()
        {
            if (_container == null)
                _container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory));

            return _container;
        }
    }
}

namespace MEFedMVVM.Common
{
    public static class Designer
    {
        public static bool IsInDesignMode
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }
    }
}
