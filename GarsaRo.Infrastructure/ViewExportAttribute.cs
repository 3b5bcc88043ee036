using System;
using System.ComponentModel.Composition;

namespace GarsaRo.Infrastructure
{
    /// <summary>
    /// Exports a view as object under its view name, the name regions navigate to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ViewExportAttribute : ExportAttribute
    {
        public ViewExportAttribute()
            : base(typeof(object))
        {
        }

        public ViewExportAttribute(string viewName)
            : base(viewName, typeof(object))
        {
        }
    }

    /// <summary>
    /// Exports a shell view as object under its view name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ShellViewExportAttribute : ExportAttribute
    {
        public ShellViewExportAttribute(string viewName)
            : base(viewName, typeof(object))
        {
        }
    }
}
