// Stand-in for Telerik UI for Xamarin: RadPdfViewer (Telerik.XamarinForms.PdfViewer). It keeps the document it is
// given (the app gives the file's bytes); nothing is rendered.
using System;
using Telerik.XamarinForms.Common;
using Xamarin.Forms;

namespace Telerik.XamarinForms.PdfViewer
{
    public class DocumentSource
    {
        public DocumentSource(byte[] data) => Data = data ?? throw new ArgumentNullException(nameof(data));

        public byte[] Data { get; }

        public static implicit operator DocumentSource(byte[] data) => data == null ? null : new DocumentSource(data);
    }

    public class RadPdfViewer : View
    {
        public static readonly BindableProperty SourceProperty = Prop.Of<RadPdfViewer, DocumentSource>(nameof(Source));
        public DocumentSource Source { get => (DocumentSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }
}
