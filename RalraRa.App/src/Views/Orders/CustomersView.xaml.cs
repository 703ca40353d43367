/*
 * Code-behind for the customers view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace RalraRa.App.Views.Orders;

public partial class CustomersView : UserControl
{
    public CustomersView()
    {
        InitializeComponent();
    }
}
