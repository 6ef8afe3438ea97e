/*
 * Runs a step-by-step guided tour over the main window's controls, plus two update-related
 * handlers. StartTour collects the visible targets into tourSteps, shows the RightGrid overlay and
 * hooks UpdateCutout to its layout passes. ShowCurrentStep fills the texts and buttons for
 * TourStepIndex, and UpdateCutout sizes LeftGrid's first column and row so that its second cell
 * lines up with the target control. Next, previous, close and Escape either move the index or call
 * EndTour, which unhooks the layout handler before clearing tourSteps.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns false and changes nothing while busy or while SecondaryBorder or the overlay is
    /// showing, so a tour cannot start over another one.
    /// </summary>
    private bool StartTour()
    {
        if (IsBusy || SecondaryBorder.IsVisible || RightGrid.IsVisible)
        {
            return false;
        }

        var entries = new[]
        {
            new ControlEntry(IssuesGrid, Localization.Messages.FR(), Localization.Messages.Fr()),
            new ControlEntry(ProfileComboBox, Localization.Messages.FS(), Localization.Messages.Fs()),
            new ControlEntry(SummaryBorder, Localization.Messages.FT(), Localization.Messages.Ft()),
            new ControlEntry(TagsWrapPanel, Localization.Messages.FU(), Localization.Messages.Fu()),
            new ControlEntry(LineItemsBorder, Localization.Messages.FV(), Localization.Messages.Fv()),
            new ControlEntry(ConfirmCheckBox, Localization.Messages.FW(), Localization.Messages.Fw()),
            new ControlEntry(BottomGrid, Localization.Messages.FX(), Localization.Messages.Fx()),
        };
        // Hidden controls are dropped so every step has an on-screen target. If none remain, the
        // tour does not start.
        tourSteps = entries.Where(entry => entry.GetControl().IsVisible).ToArray();
        if (tourSteps.Length == 0)
        {
            return false;
        }

        TourStepIndex = 0;
        IsUpdateCheckRunning = true;
        RightGrid.IsVisible = true;
        // Re-run the cutout after every layout pass so the highlight follows its control through
        // resizes; EndTour must unhook this before emptying tourSteps.
        RightGrid.LayoutUpdated += UpdateCutout;
        ShowCurrentStep();
        TertiaryButton.Focus();
        return true;
    }

    private void ShowCurrentStep()
    {
        var entry = tourSteps[TourStepIndex];
        // For index 2 of 7 steps this puts "3" and "7" between the localized message parts.
        RightTextBlock.Text = $"{Localization.Messages.FY()}{TourStepIndex + 1}{Localization.Messages.dz()}{tourSteps.Length}";
        LeftTextBlock.Text = entry.GetName();
        CenterTextBlock.Text = entry.GetTag();
        SecondaryButton.IsEnabled = TourStepIndex > 0;
        TertiaryButton.Content = TourStepIndex + 1 == tourSteps.Length
            ? Localization.Messages.FZ()
            : Localization.Messages.Fy();
        // Called directly so the cutout moves to the new target even when no layout pass follows.
        UpdateCutout(null, EventArgs.Empty);
    }

    private void UpdateCutout(object? sender, EventArgs e)
    {
        var target = tourSteps[TourStepIndex].GetControl();
        // If the target's origin cannot be mapped into RightGrid, the previous cutout stays as it
        // is.
        if (target.TranslatePoint(default, RightGrid) is not { } origin)
        {
            return;
        }

        // Example: overlay 800x600 and target at (-20, 50) sized 100x40 give left 0, top 50, right
        // 80, bottom 90. Clamping right and bottom against left and top keeps the spans
        // non-negative.
        var left = Math.Clamp(origin.X, 0d, RightGrid.Bounds.Width);
        var top = Math.Clamp(origin.Y, 0d, RightGrid.Bounds.Height);
        var right = Math.Clamp(origin.X + target.Bounds.Width, left, RightGrid.Bounds.Width);
        var bottom = Math.Clamp(origin.Y + target.Bounds.Height, top, RightGrid.Bounds.Height);
        LeftGrid.ColumnDefinitions[0].Width = new GridLength(left);
        LeftGrid.ColumnDefinitions[1].Width = new GridLength(right - left);
        LeftGrid.RowDefinitions[0].Height = new GridLength(top);
        LeftGrid.RowDefinitions[1].Height = new GridLength(bottom - top);
    }

    private void OnCloseClicked2(object? sender, RoutedEventArgs e)
    {
        EndTour();
    }

    private void EndTour()
    {
        // Must precede clearing tourSteps, because UpdateCutout indexes that array.
        RightGrid.LayoutUpdated -= UpdateCutout;
        RightGrid.IsVisible = false;
        tourSteps = Array.Empty<ControlEntry>();
        RefreshButton.Focus();
    }

    private void OnNextClicked(object? sender, RoutedEventArgs e)
    {
        // Next on the last step ends the tour instead of indexing past the array.
        if (TourStepIndex + 1 >= tourSteps.Length)
        {
            EndTour();
            return;
        }

        TourStepIndex++;
        ShowCurrentStep();
    }

    private void OnPreviousClicked(object? sender, RoutedEventArgs e)
    {
        if (TourStepIndex == 0)
        {
            return;
        }

        TourStepIndex--;
        ShowCurrentStep();
    }

    private void OnEnterKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape)
        {
            return;
        }

        // Marking the key handled keeps Escape from reaching other handlers.
        e.Handled = true;
        EndTour();
    }

    private void OnCancelClicked2(object? sender, RoutedEventArgs e)
    {
        cancellationSource?.Cancel();
    }

    private void OnApplyUpdateClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy || IsUpdateOperationRunning || !IsUpdateDownloaded || UpdateService == null)
        {
            return;
        }

        // Without the check box ticked, only a message is shown.
        if (SenaryCheckBox.IsChecked != true)
        {
            QuaternaryTextBlock.Text = Localization.Messages.Fz();
            return;
        }

        // IsBusy blocks reentry during the call. A thrown exception becomes a message, and finally
        // always clears the flag.
        IsBusy = true;
        try
        {
            UpdateService.ApplyAndRestart();
        }
        catch (Exception)
        {
            QuaternaryTextBlock.Text = Localization.Messages.fA();
        }
        finally
        {
            IsBusy = false;
        }
    }
}
