// Stand-in for the Prism 4 members the rewards module calls (Prism 4 is not served here): the
// navigation query, the event aggregator's event, region navigation, the module contract and its
// MEF export. IEventAggregator and IRegionManager are services the host hands in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;

namespace Microsoft.Practices.Prism
{
    /// <summary>Name and value pairs of a navigation URI's query.</summary>
    public class UriQuery : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        public UriQuery()
        {
        }

        /// <summary>Reads a query such as "?a=1&amp;b=2".</summary>
        public UriQuery(string query)
        {
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty);
            }
        }

        public string this[string name] => _entries.Where(x => x.Key == name).Select(x => x.Value).FirstOrDefault();

        public void Add(string name, string value)
        {
            _entries.Add(new KeyValuePair<string, string>(name, value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>The query text, "?" included, ready to follow a view name; empty without entries.</summary>
        public override string ToString()
        {
            return _entries.Count == 0
                ? string.Empty
                : "?" + string.Join("&", _entries.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value ?? string.Empty)));
        }
    }
}

namespace Microsoft.Practices.Prism.Events
{
    /// <summary>Hands out the application's events (host).</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    /// <summary>An event that delivers each published payload to its subscribers.</summary>
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>Navigates the host's regions to views by name (host).</summary>
    public interface IRegionManager
    {
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, string source);
    }

    /// <summary>How a navigation ended: true when it succeeded, or the error that stopped it.</summary>
    public class NavigationResult
    {
        public NavigationResult(bool? result, Exception error = null)
        {
            Result = result;
            Error = error;
        }

        public bool? Result { get; private set; }

        public Exception Error { get; private set; }
    }

    /// <summary>The URI a view is navigated to, with the parameters of its query.</summary>
    public class NavigationContext
    {
        public NavigationContext(Uri uri)
        {
            Uri = uri;
            var text = uri.OriginalString;
            var query = text.IndexOf('?');
            Parameters = new UriQuery(query < 0 ? string.Empty : text.Substring(query));
        }

        public Uri Uri { get; private set; }

        public UriQuery Parameters { get; private set; }
    }

    /// <summary>A view or view model that takes part in navigation.</summary>
    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>Declares, in XAML, the region an element hosts.</summary>
    public static class RegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager));

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);
    }
}

namespace Microsoft.Practices.Prism.Modularity
{
    /// <summary>A module the host initializes once it is loaded.</summary>
    public interface IModule
    {
        void Initialize();
    }
}

namespace Microsoft.Practices.Prism.MefExtensions.Modularity
{
    /// <summary>Exports a module to the host's MEF module catalog, with its type as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute
    {
        public ModuleExportAttribute(Type moduleType)
            : base(typeof(Microsoft.Practices.Prism.Modularity.IModule))
        {
            ModuleType = moduleType;
            ModuleName = moduleType.Name;
        }

        public Type ModuleType { get; private set; }

        public string ModuleName { get; private set; }
    }
}
