/*
 * Builds the header row for the orders list as a data template. Each use of the template creates a
 * bordered grid of eight columns, with text labels in columns 1 to 7 and column 0 left empty. The
 * "rowhead" class on the border is what styles select it by.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Text.Json;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Views.Pages
{
    public partial class OrdersView : UserControl
    {
        private static IDataTemplate CreateOrderHeadTemplate()
        {
            // Both lambda arguments are ignored, so every use yields a new, identical header
            // whatever the data item.
            return new FuncDataTemplate<object>((_, _) => BuildRowHeader());
        }

        private static Control BuildRowHeader()
        {
            // Column 0 (26 px) gets no cell. The last column is Auto, so it sizes to the 40 px
            // action label.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("26,2.4*,1.6*,128,96,104,96,Auto"),
                ColumnSpacing = 12
            };

            grid.Children.Add(CreateHeaderCell(1, "AÇIK ADRES"));
            grid.Children.Add(CreateHeaderCell(2, "MAĞAZA"));
            grid.Children.Add(CreateHeaderCell(3, "DURUM"));
            grid.Children.Add(CreateHeaderCell(4, "TUTAR"));
            grid.Children.Add(CreateHeaderCell(5, "KURYE"));
            grid.Children.Add(CreateHeaderCell(6, "TARİH"));

            var actionsHeader = CreateHeaderCell(7, "İŞLEM");
            actionsHeader.Width = 40;
            grid.Children.Add(actionsHeader);

            var border = new Border
            {
                Child = grid
            };
            border.Classes.Add("rowhead");
            return border;
        }

        private static TextBlock CreateHeaderCell(int column, string text)
        {
            var cell = new TextBlock
            {
                Text = text
            };
            // The column is set through the attached property, so the cell only takes effect once
            // it is added to a Grid.
            Grid.SetColumn(cell, column);
            return cell;
        }
    }
}
