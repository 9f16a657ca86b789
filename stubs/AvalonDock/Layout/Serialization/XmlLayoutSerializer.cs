// Stand-in for AvalonDock 2.x, written for this project: only the members the project calls.
// Saves the contents of a DockingManager's layout as XML and loads them back, asking the
// LayoutSerializationCallback handler for the object each saved content shows.
//
// Format:
//   <LayoutRoot>
//     <LayoutAnchorable ContentId="..." IsSelected="true" IsActive="false"
//                       IsLastFocusedDocument="false" IsFloating="false" />
//     <LayoutDocument ContentId="..." ... />
//   </LayoutRoot>
// The element name tells the pane: LayoutDocument for the document pane, LayoutAnchorable for the
// tool panes. Contents are written in layout order.

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private const string RootElement = "LayoutRoot";
        private const string DocumentElement = "LayoutDocument";
        private const string AnchorableElement = "LayoutAnchorable";

        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        /// <summary>
        /// Raised by Deserialize once per saved content, with a fresh LayoutDocument or
        /// LayoutAnchorable that carries the saved values. The handler sets Content, or Cancel to
        /// drop the content.
        /// </summary>
        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(Stream stream)
        {
            var root = new XElement(RootElement);
            if (_manager.Layout != null)
            {
                foreach (LayoutContent content in _manager.Layout.Descendents().OfType<LayoutContent>())
                {
                    var element = new XElement(content is LayoutAnchorable ? AnchorableElement : DocumentElement);
                    if (!string.IsNullOrEmpty(content.ContentId))
                    {
                        element.SetAttributeValue(nameof(LayoutContent.ContentId), content.ContentId);
                    }

                    element.SetAttributeValue(nameof(LayoutContent.IsSelected), content.IsSelected);
                    element.SetAttributeValue(nameof(LayoutContent.IsActive), content.IsActive);
                    element.SetAttributeValue(nameof(LayoutContent.IsLastFocusedDocument), content.IsLastFocusedDocument);
                    element.SetAttributeValue(nameof(LayoutContent.IsFloating), content.IsFloating);
                    root.Add(element);
                }
            }

            var settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = new UTF8Encoding(false)
            };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                new XDocument(root).Save(writer);
            }
        }

        /// <summary>
        /// Clears the layout's contents, then raises LayoutSerializationCallback for each saved
        /// content and puts the ones that were not cancelled and got a Content into the layout. A
        /// content whose object is already in the layout (an item of the DockingManager's
        /// DocumentsSource or AnchorablesSource) is not added twice: the saved values go onto the
        /// content already there. Items of the sources that the file does not name are added
        /// at the end.
        /// </summary>
        public void Deserialize(Stream stream)
        {
            XDocument document = XDocument.Load(stream);
            if (_manager.Layout == null)
            {
                _manager.Layout = new LayoutRoot();
            }

            LayoutRoot layout = _manager.Layout;
            layout.BeginChange();
            try
            {
                _manager.ClearContents();
                foreach (XElement element in document.Root.Elements())
                {
                    LayoutContent model;
                    if (element.Name.LocalName == DocumentElement)
                    {
                        model = new LayoutDocument();
                    }
                    else if (element.Name.LocalName == AnchorableElement)
                    {
                        model = new LayoutAnchorable();
                    }
                    else
                    {
                        continue;
                    }

                    model.ContentId = (string)element.Attribute(nameof(LayoutContent.ContentId));
                    model.IsSelected = ReadBool(element, nameof(LayoutContent.IsSelected));
                    model.IsActive = ReadBool(element, nameof(LayoutContent.IsActive));
                    model.IsLastFocusedDocument = ReadBool(element, nameof(LayoutContent.IsLastFocusedDocument));
                    model.IsFloating = ReadBool(element, nameof(LayoutContent.IsFloating));

                    var args = new LayoutSerializationCallbackEventArgs(model);
                    LayoutSerializationCallback?.Invoke(this, args);
                    // A content with nothing to show is dropped like a cancelled one.
                    if (args.Cancel || args.Content == null)
                    {
                        continue;
                    }

                    model.Content = args.Content;
                    _manager.Restore(model);
                }
            }
            finally
            {
                _manager.ReconcileSources();
                layout.EndChange();
            }
        }

        private static bool ReadBool(XElement element, string name)
        {
            return (bool?)element.Attribute(name) ?? false;
        }
    }

    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model)
        {
            Model = model;
        }

        /// <summary>The content read from the file, with its saved values.</summary>
        public LayoutContent Model { get; }

        /// <summary>The object to show for Model; null until the handler sets it.</summary>
        public object Content { get; set; }
    }
}
