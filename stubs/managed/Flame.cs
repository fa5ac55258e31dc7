// Stand-in for the host program's core framework (Flame.Core) members the rewards module calls:
// the view-model base, the MEF export of a view, a visual-tree helper, and the logger the host
// hands in.
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;

namespace Flame.Core
{
    /// <summary>The base of the host's view models.</summary>
    public class Bindable : ReactiveObject
    {
    }

    /// <summary>Exports a view under its name, with the region it shows in as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ViewExportAttribute : ExportAttribute
    {
        public ViewExportAttribute(string viewName)
            : base(viewName, typeof(object))
        {
            ViewName = viewName;
        }

        public string ViewName { get; private set; }

        public string RegionName { get; set; }
    }

    public static class DependencyObjectExtensions
    {
        /// <summary>The nearest ancestor of type T, through the visual tree, else the logical tree; null when none.</summary>
        public static T FindParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = Parent(element); parent != null; parent = Parent(parent))
            {
                var found = parent as T;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }
}

namespace Flame.Core.Logging
{
    /// <summary>The host's logger for the type T (host).</summary>
    public interface ILog<T>
    {
        void Info(object message);

        void InfoFormat(string format, params object[] args);

        void Warn(object message);

        void Error(object message);

        void ErrorFormat(string format, params object[] args);

        void FatalFormat(string format, params object[] args);
    }
}
