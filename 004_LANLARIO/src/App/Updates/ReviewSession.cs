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

    public byte[]? PdfBytes { get; set; }

    public byte[]? XmlBytes { get; set; }

    public ReadEInvoice? EInvoice { get; set; }

    public ReviewWorkspace? Workspace { get; set; }

    public ReviewSnapshot? ReviewStatus { get; set; }

    public string? StatusMessage { get; set; }

    public EInvoiceReaderWindow? ReaderWindow { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
