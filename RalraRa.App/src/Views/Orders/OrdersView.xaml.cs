/*
 * Code-behind for the orders view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalraRa.App.Views.Orders;

public partial class OrdersView : UserControl
{
    public OrdersView()
    {
        InitializeComponent();
    }
}
