/*
 * Builds the two per-item editing panels for MainWindow: one for a tax allocation and one for a
 * supporting document. Every field binds by property name with no explicit source, so values
 * resolve against whatever DataContext the panel inherits, normally the item it is shown for. Each
 * panel ends with a remove button wired to a handler on the owning window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    private partial class ContentBuilder
    {
        /// <summary>
        /// Each call returns a new, independent StackPanel. Binding paths are plain strings, so
        /// renaming a property on the bound item breaks that field at runtime rather than at
        /// compile time.
        /// </summary>
        public static Control BuildAllocationPanel(MainWindow owner)
        {
            var panel = new StackPanel
            {
                Spacing = 6d,
                Margin = new Thickness(0d, 0d, 0d, 10d)
            };

            var taxCategoryBox = new ComboBox
            {
                PlaceholderText = Localization.Messages.Nj()
            };
            // The options list comes from the item's TaxOptions, and the selection writes back to
            // SelectedTaxCategory because the binding is two-way.
            taxCategoryBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("TaxOptions"));
            taxCategoryBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedTaxCategory") { Mode = BindingMode.TwoWay });
            panel.Children.Add(taxCategoryBox);

            var vatRateBox = new TextBox
            {
                Tag = Localization.Messages.bq(),
                PlaceholderText = Localization.Messages.NK()
            };
            // The two-way text binding relies on Avalonia's binding conversion between the text
            // and the VatRate property's type.
            vatRateBox.Bind(TextBox.TextProperty, new Binding("VatRate") { Mode = BindingMode.TwoWay });
            panel.Children.Add(vatRateBox);

            var netAmountBox = new TextBox
            {
                Tag = Localization.Messages.ep(),
                PlaceholderText = Localization.Messages.Nk()
            };
            netAmountBox.Bind(TextBox.TextProperty, new Binding("NetAmount") { Mode = BindingMode.TwoWay });
            // A one-way tooltip shows the item's SourceHint when the pointer rests on the net
            // amount box.
            netAmountBox.Bind(ToolTip.TipProperty, new Binding("SourceHint"));
            panel.Children.Add(netAmountBox);

            var taxAmountBox = new TextBox
            {
                PlaceholderText = Localization.Messages.NL()
            };
            // Tax and gross amounts are separate two-way fields; nothing in this panel computes
            // one from the other.
            taxAmountBox.Bind(TextBox.TextProperty, new Binding("TaxAmount") { Mode = BindingMode.TwoWay });
            panel.Children.Add(taxAmountBox);

            var grossAmountBox = new TextBox
            {
                PlaceholderText = Localization.Messages.Nl()
            };
            grossAmountBox.Bind(TextBox.TextProperty, new Binding("GrossAmount") { Mode = BindingMode.TwoWay });
            panel.Children.Add(grossAmountBox);

            var exemptionReasonBox = new TextBox
            {
                PlaceholderText = Localization.Messages.NM()
            };
            // The exemption reason and its code are bound to separate properties, ExemptionReason
            // and ExemptionReasonCode.
            exemptionReasonBox.Bind(TextBox.TextProperty, new Binding("ExemptionReason") { Mode = BindingMode.TwoWay });
            panel.Children.Add(exemptionReasonBox);

            var exemptionReasonCodeBox = new TextBox
            {
                PlaceholderText = Localization.Messages.Nm()
            };
            exemptionReasonCodeBox.Bind(TextBox.TextProperty, new Binding("ExemptionReasonCode") { Mode = BindingMode.TwoWay });
            panel.Children.Add(exemptionReasonCodeBox);

            var removeButton = new Button
            {
                Content = Localization.Messages.NN(),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // Each built panel adds its own subscription to the owner's handler. The button
            // inherits the panel's DataContext, so the sender carries the item it belongs to.
            removeButton.Click += owner.OnRemoveAllocationClicked;
            panel.Children.Add(removeButton);

            return panel;
        }

        /// <summary>
        /// Builds a panel with the same construction pattern as the allocation panel, but for a
        /// supporting document, with a 12-unit bottom margin instead of 10.
        /// </summary>
        public static Control BuildSupportingDocumentPanel(MainWindow owner)
        {
            var panel = new StackPanel
            {
                Spacing = 6d,
                Margin = new Thickness(0d, 0d, 0d, 12d)
            };

            var sizeLabel = new TextBlock();
            // SizeLabel is bound one-way into a TextBlock, so the size is display-only and cannot
            // be edited here.
            sizeLabel.Bind(TextBlock.TextProperty, new Binding("SizeLabel"));
            // The style class name comes from the localized messages; a style targeting that class
            // must match it.
            sizeLabel.Classes.Add(Localization.Messages.Ii());
            panel.Children.Add(sizeLabel);

            var referenceBox = new TextBox
            {
                PlaceholderText = Localization.Messages.Nn()
            };
            referenceBox.Bind(TextBox.TextProperty, new Binding("Reference") { Mode = BindingMode.TwoWay });
            // The reference box shows the item's SourceHint as a tooltip, as the net amount box
            // does in the allocation panel.
            referenceBox.Bind(ToolTip.TipProperty, new Binding("SourceHint"));
            panel.Children.Add(referenceBox);

            var descriptionBox = new TextBox
            {
                Tag = Localization.Messages.eQ(),
                PlaceholderText = Localization.Messages.NO(),
                TextWrapping = TextWrapping.Wrap
            };
            descriptionBox.Bind(TextBox.TextProperty, new Binding("Description") { Mode = BindingMode.TwoWay });
            panel.Children.Add(descriptionBox);

            var fileNameBox = new TextBox
            {
                PlaceholderText = Localization.Messages.No()
            };
            fileNameBox.Bind(TextBox.TextProperty, new Binding("FileName") { Mode = BindingMode.TwoWay });
            panel.Children.Add(fileNameBox);

            var removeButton = new Button
            {
                Content = Localization.Messages.NP(),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // The handler receives a click from whichever document panel raised it, through the
            // same per-panel subscription used for allocations.
            removeButton.Click += owner.OnRemoveSupportingDocumentClicked;
            panel.Children.Add(removeButton);

            return panel;
        }
    }
}
