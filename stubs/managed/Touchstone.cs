// Stand-in for the host program's infrastructure (Touchstone) members the rewards module calls:
// task continuations, the dialog notifications and the document-viewer dialog base, the dialog
// view base and the HTML document builder. The product version, network status, dialog
// interaction, document builder factory, clipboard and localized resources are services the host
// hands in, declared here as interfaces.
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reactive.Concurrency;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Flame.Core;
using Flame.Core.Logging;
using ReactiveUI;
using Touchstone.Infrastructure.Documents;

namespace Touchstone.Infrastructure
{
    /// <summary>The running client's version (host).</summary>
    public interface IProductVersion
    {
        Version ClientVersion { get; }
    }

    /// <summary>What the program was asked to do from its command line.</summary>
    public enum CommandLineActionType
    {
        GotoRewards = 1
    }
}

namespace Touchstone.Infrastructure.Extensions.Tasks
{
    public static class TaskResultExtension
    {
        public static Task<T> FromResult<T>(T value)
        {
            return Task.FromResult(value);
        }

        /// <summary>Continues with the next task-returning step once the task ends, whatever its outcome.</summary>
        public static Task<T> Then<T>(this Task<T> task, Func<Task<T>, Task<T>> next, bool executeSynchronously)
        {
            return task.ContinueWith(next, Options(executeSynchronously)).Unwrap();
        }

        /// <summary>Maps the ended task, whatever its outcome, to a result.</summary>
        public static Task<TResult> Select<T, TResult>(this Task<T> task, Func<Task<T>, TResult> selector, bool executeSynchronously)
        {
            return task.ContinueWith(selector, Options(executeSynchronously));
        }

        private static TaskContinuationOptions Options(bool executeSynchronously)
        {
            return executeSynchronously ? TaskContinuationOptions.ExecuteSynchronously : TaskContinuationOptions.None;
        }
    }
}

namespace Touchstone.Infrastructure.Net
{
    /// <summary>The machine's network (host).</summary>
    public interface INetworkStatus
    {
        bool IsAvailable();

        NetworkInterface[] GetAllNetworkInterfaces();
    }
}

namespace Touchstone.Infrastructure.IO
{
    /// <summary>The system clipboard's text, notifying its changes (host).</summary>
    public interface IClipboardFacade : INotifyPropertyChanged
    {
        string Text { get; set; }
    }
}

namespace Touchstone.Resources.Localization
{
    /// <summary>The host's localized strings (host).</summary>
    public interface ILocalizableResourceDictionary
    {
        string FindResource(string key);
    }
}

namespace Touchstone.Infrastructure.Documents
{
    /// <summary>Builds the document a dialog shows.</summary>
    public interface IFlowDocumentBuilder
    {
        Task<FlowDocument> BuildAsync();
    }

    /// <summary>Makes a document builder of type T for a source (host).</summary>
    public interface IFlowDocumentBuilderFactory
    {
        T Create<T>(object source) where T : IFlowDocumentBuilder;
    }

    /// <summary>An HTML page and the step that picks the content to show from it.</summary>
    public class HtmlFlowDocumentSource
    {
        public HtmlFlowDocumentSource(Uri uri, Func<string, string> contentPredicate = null)
        {
            Uri = uri;
            ContentPredicate = contentPredicate;
        }

        public Uri Uri { get; private set; }

        public Func<string, string> ContentPredicate { get; private set; }
    }

    /// <summary>Fetches the source's page, picks its content and shows it as plain text.</summary>
    public class HtmlFlowDocumentBuilder : IFlowDocumentBuilder
    {
        private readonly HtmlFlowDocumentSource _source;

        public HtmlFlowDocumentBuilder(HtmlFlowDocumentSource source)
        {
            _source = source;
        }

        public async Task<FlowDocument> BuildAsync()
        {
            string html;
            using (var client = new HttpClient())
            {
                html = await client.GetStringAsync(_source.Uri);
            }

            if (_source.ContentPredicate != null)
            {
                html = _source.ContentPredicate(html);
            }

            var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " "));
            return new FlowDocument(new Paragraph(new Run(Regex.Replace(text, @"\s+", " ").Trim())));
        }
    }
}

namespace Touchstone.Infrastructure.Dialogs
{
    public enum MessageBoxButtonType
    {
        Ok
    }

    /// <summary>How a dialog ended, and what it hands on.</summary>
    public class DialogResult
    {
        public MessageBoxResult Result { get; set; }

        public object DialogResultContext { get; set; }
    }

    /// <summary>Asks the host to open the named dialog view with some content.</summary>
    public class OpenDialogNotification
    {
        public OpenDialogNotification()
        {
            DialogResult = new DialogResult();
        }

        /// <summary>Raised when the dialog's content asks to be closed; the host closes the dialog.</summary>
        public event EventHandler CloseRequested;

        public string DialogContentViewName { get; set; }

        public object Content { get; set; }

        public DialogResult DialogResult { get; private set; }

        public void RequestClose()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A dialog that shows a built document, or the fallback text when it cannot be built.</summary>
    public class OpenDocumentViewerDialogNotification : OpenDialogNotification
    {
        public OpenDocumentViewerDialogNotification(IFlowDocumentBuilder documentBuilder, MessageBoxButtonType button = MessageBoxButtonType.Ok)
        {
            DocumentBuilder = documentBuilder;
            Button = button;
        }

        public IFlowDocumentBuilder DocumentBuilder { get; private set; }

        public MessageBoxButtonType Button { get; private set; }

        public string FallbackText { get; set; }
    }

    /// <summary>Opens dialogs and calls back when one closes (host).</summary>
    public interface IDialogInteraction
    {
        void TriggerOpenDialog(OpenDialogNotification notification, Action<OpenDialogNotification> callback);
    }
}

namespace Touchstone.Infrastructure.Dialogs.Content
{
    /// <summary>The base of the views hosted in a dialog.</summary>
    public class DialogContentViewBase : UserControl
    {
    }
}

namespace Touchstone.Infrastructure.Dialogs.Specialized
{
    /// <summary>
    /// The view model of a dialog that shows a document: on activation it builds the
    /// notification's document, or shows its fallback text when that fails, and it shares the
    /// notification's result.
    /// </summary>
    public class DocumentViewerViewModel : Bindable
    {
        private readonly ILog<DocumentViewerViewModel> _logger;
        private OpenDialogNotification _notification;
        private FlowDocument _document;
        private bool _isLoadingDocument;
        private bool _isDocumentLoadingFailed;

        public DocumentViewerViewModel(IFlowDocumentBuilderFactory documentBuilderFactory, IScheduler contextScheduler, ILog<DocumentViewerViewModel> logger)
        {
            _logger = logger;
            DialogResult = new DialogResult();
        }

        public FlowDocument Document
        {
            get { return _document; }
            private set { this.RaiseAndSetIfChanged(ref _document, value); }
        }

        public bool IsLoadingDocument
        {
            get { return _isLoadingDocument; }
            private set { this.RaiseAndSetIfChanged(ref _isLoadingDocument, value); }
        }

        public bool IsDocumentLoadingFailed
        {
            get { return _isDocumentLoadingFailed; }
            private set { this.RaiseAndSetIfChanged(ref _isDocumentLoadingFailed, value); }
        }

        public DialogResult DialogResult { get; private set; }

        /// <summary>Completes with the shown document; null when the context is no dialog notification.</summary>
        public virtual async Task<object> OnContentRegionActivated(object context = null)
        {
            _notification = context as OpenDialogNotification;
            if (_notification != null)
            {
                DialogResult = _notification.DialogResult;
            }

            var documentNotification = context as OpenDocumentViewerDialogNotification;
            if (documentNotification == null)
            {
                return null;
            }

            IsDocumentLoadingFailed = false;
            IsLoadingDocument = true;
            try
            {
                Document = await documentNotification.DocumentBuilder.BuildAsync();
            }
            catch (Exception e)
            {
                _logger?.ErrorFormat("Failed to load the dialog's document, {0}", e);
                Document = new FlowDocument(new Paragraph(new Run(documentNotification.FallbackText)));
                IsDocumentLoadingFailed = true;
            }
            finally
            {
                IsLoadingDocument = false;
            }

            return Document;
        }

        public void CloseDialog()
        {
            _notification?.RequestClose();
        }
    }
}
