/*
 * Runs window startup and supplies fixed brushes and a label text block for building content.
 * InitializeWindow loads the profile first. Then, only when CommercialAccess is set, it
 * initializes it and shows the returned license status, clearing the status text if either step
 * throws. Each ContentBuilder provider returns a new brush.
 */
#pragma warning disable AVLN3001
using Avalonia.Controls;
using Avalonia.Data;
using LANLARIO.Commercial;
using AvColor = Avalonia.Media.Color;
using AvImmutableSolidColorBrush = Avalonia.Media.Immutable.ImmutableSolidColorBrush;
using AvSolidColorBrush = Avalonia.Media.SolidColorBrush;
using AvTextBlock = Avalonia.Controls.TextBlock;
using AvTextTrimming = Avalonia.Media.TextTrimming;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>窗口启动：先加载配置档案，再初始化商业版授权状态。</summary>
    private async void InitializeWindow()
    {
        CheckForUpdatesAsync(true);
        // Awaited first, so license initialization only starts after the profile load completes.
        await LoadProfileAsync(null);
        // When CommercialAccess is null, startup ends here and the status text is left unchanged.
        if (CommercialAccess is not null)
        {
            try
            {
                // An exception from either call goes to the catch instead of escaping this async
                // void method.
                var status = await CommercialAccess.InitializeAsync();
                ShowLicenseStatus(status);
            }
            catch (Exception)
            {
                // 不阻塞免费版壳启动。
                ClearStatusText();
            }
        }
    }

    private static partial class ContentBuilder
    {
        /// <summary>
        /// Each call creates a separate mutable brush, so changing one caller's brush color does
        /// not affect the others.
        /// </summary>
        public static AvSolidColorBrush ProvideBrushOne()
        {
            return new AvSolidColorBrush { Color = AvColor.FromUInt32(0xFFE7F3F5u) };
        }

        public static AvSolidColorBrush ProvideBrushTwo()
        {
            return new AvSolidColorBrush { Color = AvColor.FromUInt32(0xFF598C99u) };
        }

        public static AvSolidColorBrush ProvideBrushThree()
        {
            return new AvSolidColorBrush { Color = AvColor.FromUInt32(0xFF163D6Au) };
        }

        public static AvSolidColorBrush ProvideBrushFour()
        {
            return new AvSolidColorBrush { Color = AvColor.FromUInt32(0xFF163D6Au) };
        }

        /// <summary>标签文本：超长省略，悬停提示显示完整内容。</summary>
        public static AvTextBlock BuildTextBlock()
        {
            AvTextBlock textBlock = new()
            {
                Foreground = new AvImmutableSolidColorBrush(0xFF172C43u),
                TextTrimming = AvTextTrimming.CharacterEllipsis,
            };
            // Both bindings use the same Label path on the DataContext, so the tooltip shows
            // whatever text the block shows.
            textBlock.Bind(AvTextBlock.TextProperty, new Binding("Label"));
            textBlock.Bind(ToolTip.TipProperty, new Binding("Label"));
            return textBlock;
        }
    }
}
