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
}
