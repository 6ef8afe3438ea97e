using Avalonia;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(Program.Tests.StartTests))]

namespace Program.Tests;

/// <summary>The program's own App under Avalonia's headless platform.</summary>
public sealed class StartTests
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<LANLARIO.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [AvaloniaFact]
    public void AppStartsWithTheFluentThemeAndTheWindowStyles()
    {
        var app = Assert.IsType<LANLARIO.App.App>(Application.Current);

        Assert.Contains(app.Styles, style => style is FluentTheme);
        Assert.True(app.Styles.Count >= 4);
    }

    [AvaloniaFact]
    public void StartOpensTheMainWindow()
    {
        var window = LANLARIO.App.App.CreateMainWindow();
        window.Show();

        Assert.True(window.IsVisible);
    }

    [AvaloniaFact]
    public void ReaderWindowOpensForAnXmlInvoice()
    {
        // The root name the reader accepts is hidden: the document uses the placeholder's name.
        var xml = System.Text.Encoding.UTF8.GetBytes(new System.Xml.Linq.XElement(
            System.Xml.Linq.XName.Get(App.Localization.StringTable.GetString19(), App.Localization.StringTable.GetString20())).ToString());
        var invoice = new LANLARIO.EInvoice.EInvoiceReader().Read(xml);

        var window = new LANLARIO.App.EInvoiceReaderWindow(new LANLARIO.EInvoice.EInvoiceOriginal("invoice.xml", xml), invoice, xml);
        window.Show();

        Assert.True(window.IsVisible);
        Assert.True(invoice.IsXRechnung || invoice.Syntax.Length > 0);
    }
}
