/*
 * Builds a bordered vertical form for one payment entry. Its controls bind by path to properties
 * of whatever data context they inherit, so the editing state lives in that bound object and not
 * in the controls. Allocations are rendered through an item template that builds a fresh panel per
 * row, and both buttons send their clicks to handlers on the window resolved from the builder
 * context.
 */
#nullable disable
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    private partial class ContentBuilder
    {
        public static object BuildPaymentCard(IServiceProvider serviceProvider)
        {
            // The window comes from the context's root object, and the item template and button
            // handlers below capture it, so it must be resolved before they are created.
            var context = CreateContext(serviceProvider);
            MainWindow window = context.RootObject;

            var border = new Border();
            border.Classes.Add(Localization.Messages.Ij());

            var panel = new StackPanel
            {
                Spacing = 8
            };
            border.Child = panel;

            // Three-state lets a null Received show as indeterminate and lets the user cycle back
            // to that state.
            var receivedBox = new CheckBox
            {
                IsThreeState = true,
                Content = Localization.Messages.NF()
            };
            // Edits flow back into Received, while the tooltip binding only reads SourceHint.
            receivedBox.Bind(ToggleButton.IsCheckedProperty, new Binding("Received") { Mode = BindingMode.TwoWay });
            receivedBox.Bind(ToolTip.TipProperty, new Binding("SourceHint"));
            panel.Children.Add(receivedBox);

            var invoiceNumberBox = new TextBox
            {
                PlaceholderText = Localization.Messages.Nf()
            };
            // No converter is set, so the bound properties receive raw text and handle any parsing
            // of dates or months.
            invoiceNumberBox.Bind(TextBox.TextProperty, new Binding("InvoiceNumber") { Mode = BindingMode.TwoWay });
            panel.Children.Add(invoiceNumberBox);

            var invoiceDateBox = new TextBox
            {
                PlaceholderText = Localization.Messages.NG()
            };
            invoiceDateBox.Bind(TextBox.TextProperty, new Binding("InvoiceDate") { Mode = BindingMode.TwoWay });
            panel.Children.Add(invoiceDateBox);

            var paymentDateBox = new TextBox
            {
                PlaceholderText = Localization.Messages.Ng()
            };
            paymentDateBox.Bind(TextBox.TextProperty, new Binding("PaymentDate") { Mode = BindingMode.TwoWay });
            ToolTip.SetTip(paymentDateBox, Localization.Messages.NH());
            panel.Children.Add(paymentDateBox);

            var paymentMonthBox = new TextBox
            {
                PlaceholderText = Localization.Messages.Nh()
            };
            paymentMonthBox.Bind(TextBox.TextProperty, new Binding("PaymentMonth") { Mode = BindingMode.TwoWay });
            panel.Children.Add(paymentMonthBox);

            var receiptReferenceBox = new TextBox
            {
                PlaceholderText = Localization.Messages.NI()
            };
            receiptReferenceBox.Bind(TextBox.TextProperty, new Binding("ReceiptReference") { Mode = BindingMode.TwoWay });
            panel.Children.Add(receiptReferenceBox);

            var allocationsList = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<ReceivedPaymentAllocationReviewRow>(
                    (_, _) => BuildAllocationPanel(window))
            };
            allocationsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Allocations"));
            panel.Children.Add(allocationsList);

            var buttonPanel = new WrapPanel();
            panel.Children.Add(buttonPanel);

            var addAllocationButton = new Button
            {
                Content = Localization.Messages.Ni()
            };
            addAllocationButton.Click += window.OnAddAllocationClicked;
            buttonPanel.Children.Add(addAllocationButton);

            var removePaymentButton = new Button
            {
                Content = Localization.Messages.NJ(),
                Margin = new Thickness(8, 0, 0, 0)
            };
            removePaymentButton.Click += window.OnRemovePaymentClicked;
            buttonPanel.Children.Add(removePaymentButton);

            return border;
        }
    }
}
