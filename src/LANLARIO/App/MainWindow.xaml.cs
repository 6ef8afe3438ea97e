/*
 * Builds, in code, the visual tree for one editable line-item card: a header with the line number,
 * a multi-line description and move/remove buttons, then a wrapping row of amount fields, a
 * wrapping row of adjustment fields and a hint, all inside a bordered panel. No binding names a
 * source, so every binding resolves against the DataContext the card receives where it is placed.
 * Button clicks go to the window taken from the creation context. Tags, labels and placeholders
 * all come from Messages.
 */
namespace LANLARIO.App;

using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Localization;

public sealed partial class MainWindow : Window
{
    private partial class ContentBuilder
    {
        /// <summary>
        /// Returns the finished card as an object for the caller to place.
        /// </summary>
        public static object Build2(IServiceProvider serviceProvider)
        {
            // Fetched first because the click handlers attached below need this window instance.
            var window = CreateContext(serviceProvider).RootObject;

            // Makes write-back explicit for every editable field instead of relying on each
            // property's default binding mode.
            static Binding TwoWay(string path) => new(path) { Mode = BindingMode.TwoWay };

            static TextBlock FieldLabel(string text)
            {
                var label = new TextBlock { Text = text };
                label.Classes.Add(Messages.Ih());
                return label;
            }

            // Each field passes its own tag and placeholder, and its text is bound two-way to the
            // given property path.
            static TextBox FieldTextBox(object tag, string path, string placeholder)
            {
                var textBox = new TextBox { Tag = tag, PlaceholderText = placeholder };
                textBox.Bind(TextBox.TextProperty, TwoWay(path));
                return textBox;
            }

            // Stacks the label above its editor. Every field in a row shares that row's margin
            // value.
            static StackPanel Field(Thickness margin, string label, Control editor) =>
                new() { Margin = margin, Children = { FieldLabel(label), editor } };

            var numberText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
            };
            // Display only, so a default binding is enough.
            numberText.Bind(TextBlock.TextProperty, new Binding("DisplayNumber"));

            // Placed in the star-sized middle column of the header, so it takes whatever width the
            // number and buttons leave.
            var descriptionBox = new TextBox
            {
                Tag = Messages.eQ(),
                PlaceholderText = Messages.mR(),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 70,
            };
            Grid.SetColumn(descriptionBox, 1);
            descriptionBox.Bind(ToolTip.TipProperty, new Binding("SourceHint"));
            descriptionBox.Bind(TextBox.TextProperty, TwoWay("Description"));

            var moveUpButton = new Button { Tag = Messages.Ci(), Content = Messages.mr() };
            // Gives the button an accessible name separate from its visible Content.
            AutomationProperties.SetName(moveUpButton, Messages.mS());
            // Both move buttons use the same handler. They differ only in Tag, Content and
            // automation name.
            moveUpButton.Click += window.OnMoveLineClicked;

            var moveDownButton = new Button { Tag = Messages.ms(), Content = Messages.mT() };
            AutomationProperties.SetName(moveDownButton, Messages.mt());
            moveDownButton.Click += window.OnMoveLineClicked;

            var removeButton = new Button { Content = Messages.mU() };
            removeButton.Click += window.OnRemoveLineClicked;

            var lineActions = new StackPanel
            {
                Spacing = 3,
                Children = { moveUpButton, moveDownButton, removeButton },
            };
            Grid.SetColumn(lineActions, 2);

            // Column 0 (the default) holds the number, column 1 the description and column 2 the
            // buttons. Auto columns size to their content.
            var lineHeader = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                ColumnSpacing = 12,
                Children = { numberText, descriptionBox, lineActions },
            };

            var unitComboBox = new ComboBox
            {
                Tag = Messages.cB(),
                PlaceholderText = Messages.by(),
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            unitComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("UnitOptions"));
            // SelectedItem is bound directly, so the entries in UnitOptions must be the same
            // values that UnitCode stores.
            unitComboBox.Bind(ComboBox.SelectedItemProperty, TwoWay("UnitCode"));

            var vatCategoryComboBox = new ComboBox
            {
                Tag = Messages.bT(),
                SelectedValueBinding = new Binding("Code"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            vatCategoryComboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("VatCategoryOptions"));
            // SelectedValueBinding picks each option's Code, so VatCategory receives that code
            // rather than the option object.
            vatCategoryComboBox.Bind(ComboBox.SelectedValueProperty, TwoWay("VatCategory"));

            var amountMargin = new Thickness(0, 0, 8, 0);
            // A fixed ItemWidth keeps the fields aligned as they wrap. Example: six fields at 106
            // each need 636 units to fit on one row. On a narrower card the rest move to the next
            // row.
            var amountFields = new WrapPanel
            {
                ItemWidth = 106,
                Children =
                {
                    Field(amountMargin, Messages.Du(), FieldTextBox(Messages.eo(), "Quantity", Messages.mu())),
                    Field(amountMargin, Messages.by(), unitComboBox),
                    Field(amountMargin, Messages.DV(), FieldTextBox(Messages.eP(), "UnitPrice", Messages.Jh())),
                    Field(amountMargin, Messages.CU(), FieldTextBox(Messages.ep(), "NetAmount", Messages.Jh())),
                    Field(amountMargin, Messages.Dx(), FieldTextBox(Messages.bq(), "VatRate", Messages.mV())),
                    Field(amountMargin, Messages.DY(), vatCategoryComboBox),
                },
            };

            // Held in a variable so the tooltip can be attached before it is wrapped in a Field.
            var priceBaseQuantityBox = FieldTextBox(Messages.cc(), "PriceBaseQuantity", Messages.mW());
            ToolTip.SetTip(priceBaseQuantityBox, Messages.mw());

            var adjustmentMargin = new Thickness(0, 8, 8, 0);
            // Five fields at 180 each need 900 units to fit on one row. The top margin of 8 spaces
            // the rows when they wrap.
            var adjustmentFields = new WrapPanel
            {
                ItemWidth = 180,
                Children =
                {
                    Field(adjustmentMargin, Messages.mv(), priceBaseQuantityBox),
                    Field(adjustmentMargin, Messages.Dv(), FieldTextBox(Messages.cd(), "Discount", Messages.mX())),
                    Field(adjustmentMargin, Messages.DW(), FieldTextBox(Messages.mx(), "DiscountReason", Messages.mY())),
                    Field(adjustmentMargin, Messages.Dw(), FieldTextBox(Messages.cE(), "Charge", Messages.my())),
                    Field(adjustmentMargin, Messages.DX(), FieldTextBox(Messages.mZ(), "ChargeReason", Messages.mz())),
                },
            };

            var hintText = new TextBlock
            {
                Text = Messages.NA(),
                TextWrapping = TextWrapping.Wrap,
            };
            hintText.Classes.Add(Messages.Ii());

            // Only the top edge gets a border, which gives a 2-unit accent line. The bottom margin
            // of 12 separates stacked cards.
            return new Border
            {
                Padding = new Thickness(14),
                Margin = new Thickness(0, 0, 0, 12),
                Background = new ImmutableSolidColorBrush(0xFFF5F7FA),
                BorderBrush = new ImmutableSolidColorBrush(0xFF9FB4C4),
                BorderThickness = new Thickness(0, 2, 0, 0),
                CornerRadius = new CornerRadius(4),
                Child = new StackPanel
                {
                    Spacing = 10,
                    Children = { lineHeader, amountFields, adjustmentFields, hintText },
                },
            };
        }
    }
}
