/*
 * Builds the editing card for one adjustment as a vertical stack of inputs. The combo boxes and
 * text boxes are bound two-way, by property name, to whatever data context the card inherits. The
 * option lists and the SourceHint tooltip are bound one-way, so the card only displays them. The
 * card ends with a remove button whose click goes to the root object of a context built from the
 * service provider, so removal is handled outside the card.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace LANLARIO.App;

public sealed partial class MainWindow : Avalonia.Controls.Window
{
    private partial class ContentBuilder
    {
        public static object BuildAdjustmentCard(IServiceProvider serviceProvider)
        {
            // The context is used only for its RootObject, which receives the remove button's
            // click.
            var context = CreateContext(serviceProvider);

            // The bottom margin leaves 12 units of space below the card's last control.
            var panel = new StackPanel
            {
                Spacing = 6D,
                Margin = new Thickness(0D, 0D, 0D, 12D)
            };

            var kindComboBox = new ComboBox();
            panel.Children.Add(kindComboBox);
            // No Source is given, so each binding path resolves against the DataContext the panel
            // inherits from its parent.
            kindComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("KindOptions"));
            // TwoWay writes the chosen item back to Kind; a selection only shows when Kind holds
            // one of the KindOptions items.
            kindComboBox.Bind(ComboBox.SelectedItemProperty, new Binding("Kind") { Mode = BindingMode.TwoWay });
            kindComboBox.PlaceholderText = Localization.Messages.Na();

            var amountTextBox = new TextBox();
            panel.Children.Add(amountTextBox);
            amountTextBox.Bind(TextBox.TextProperty, new Binding("Amount") { Mode = BindingMode.TwoWay });
            amountTextBox.PlaceholderText = Localization.Messages.NB();
            // The tooltip follows SourceHint one-way, so a changed hint shows without rebuilding
            // the card.
            amountTextBox.Bind(ToolTip.TipProperty, new Binding("SourceHint"));

            var reasonTextBox = new TextBox();
            panel.Children.Add(reasonTextBox);
            reasonTextBox.Bind(TextBox.TextProperty, new Binding("Reason") { Mode = BindingMode.TwoWay });
            reasonTextBox.PlaceholderText = Localization.Messages.Nb();

            var reasonCodeTextBox = new TextBox();
            panel.Children.Add(reasonCodeTextBox);
            reasonCodeTextBox.Bind(TextBox.TextProperty, new Binding("ReasonCode") { Mode = BindingMode.TwoWay });
            reasonCodeTextBox.PlaceholderText = Localization.Messages.NC();

            var taxCategoryComboBox = new ComboBox();
            panel.Children.Add(taxCategoryComboBox);
            taxCategoryComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("TaxOptions"));
            taxCategoryComboBox.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedTaxCategory") { Mode = BindingMode.TwoWay });
            taxCategoryComboBox.PlaceholderText = Localization.Messages.Nc();

            // The VAT rate, base amount and percentage are edited as text, leaving the binding to
            // convert to and from the bound properties.
            var vatRateTextBox = new TextBox();
            panel.Children.Add(vatRateTextBox);
            vatRateTextBox.Tag = Localization.Messages.bq();
            vatRateTextBox.Bind(TextBox.TextProperty, new Binding("VatRate") { Mode = BindingMode.TwoWay });
            vatRateTextBox.PlaceholderText = Localization.Messages.ND();

            var baseAmountTextBox = new TextBox();
            panel.Children.Add(baseAmountTextBox);
            baseAmountTextBox.Bind(TextBox.TextProperty, new Binding("BaseAmount") { Mode = BindingMode.TwoWay });
            baseAmountTextBox.PlaceholderText = Localization.Messages.Nd();

            var percentageTextBox = new TextBox();
            panel.Children.Add(percentageTextBox);
            percentageTextBox.Bind(TextBox.TextProperty, new Binding("Percentage") { Mode = BindingMode.TwoWay });
            percentageTextBox.PlaceholderText = Localization.Messages.NE();

            var removeButton = new Button();
            panel.Children.Add(removeButton);
            // Direct and Bubble are registered so the handler runs for clicks raised on this
            // button.
            removeButton.AddHandler(
                Button.ClickEvent,
                new EventHandler<RoutedEventArgs>(context.RootObject.OnRemoveAdjustmentClicked),
                RoutingStrategies.Direct | RoutingStrategies.Bubble);
            removeButton.Content = Localization.Messages.Ne();
            removeButton.HorizontalAlignment = HorizontalAlignment.Left;

            return panel;
        }
    }
}
