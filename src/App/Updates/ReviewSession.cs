/*
 * Holds the state of one e-invoice review: a fixed name, a status text that notifies bindings when
 * it is set, and nullable slots for the PDF and XML bytes, the read invoice, the workspace, the
 * review snapshot, a status message and the reader window. Only StatusText raises PropertyChanged;
 * the other slots change without notification. DisplayName joins Name and StatusText through a
 * separator each time it is read.
 */
using System.ComponentModel;
using Localization;
using LANLARIO.App;
using LANLARIO.Application;
using LANLARIO.EInvoice;

namespace App.Updates;

internal sealed class ReviewSession : INotifyPropertyChanged
{
    private string statusText;

    public ReviewSession(string name)
    {
        Name = name;
        // Writes the field directly, so building a session raises no PropertyChanged; the status
        // starts at the localized default.
        statusText = Messages.DefaultStatusText;
    }

    public string Name { get; }

    public string StatusText
    {
        get => statusText;
        set
        {
            statusText = value;
            // Raised on every set, even for an unchanged value; the name must match StatusText for
            // bindings to refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Messages.StatusTextPropertyName));
        }
    }

    /// <summary>
    /// Computed on each read; no change event is raised for DisplayName itself.
    /// </summary>
    public string DisplayName => Name + Messages.DisplayNameSeparator + StatusText;

    /// <summary>
    /// The array reference is stored as given, not copied, so later writes to the array show
    /// through here.
    /// </summary>
    public byte[]? PdfBytes { get; set; }

    public byte[]? XmlBytes { get; set; }

    public ReadEInvoice? EInvoice { get; set; }

    public ReviewWorkspace? Workspace { get; set; }

    public ReviewSnapshot? ReviewStatus { get; set; }

    public string? StatusMessage { get; set; }

    public EInvoiceReaderWindow? ReaderWindow { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    // The window reads and writes the session through these.
    public byte[]? GetPdfBytes() => PdfBytes;
    /// <summary>
    /// These setters write the properties, so, like them, they raise no PropertyChanged.
    /// </summary>
    public void SetPdfBytes(byte[]? value) => PdfBytes = value;
    public byte[]? GetXmlBytes() => XmlBytes;
    public void SetXmlBytes(byte[]? value) => XmlBytes = value;
    public ReadEInvoice? GetEInvoice() => EInvoice;
    public void SetEInvoice(ReadEInvoice? value) => EInvoice = value;
    public ReviewWorkspace? GetWorkspace() => Workspace;
    public void SetWorkspace(ReviewWorkspace? value) => Workspace = value;
    public ReviewSnapshot? GetReviewStatus() => ReviewStatus;
    public void SetReviewStatus(ReviewSnapshot? value) => ReviewStatus = value;
    public string? GetStatusMessage() => StatusMessage;
    public void SetStatusMessage(string? value) => StatusMessage = value;
    public EInvoiceReaderWindow? GetReaderWindow() => ReaderWindow;
    public void SetReaderWindow(EInvoiceReaderWindow? value) => ReaderWindow = value;
}
