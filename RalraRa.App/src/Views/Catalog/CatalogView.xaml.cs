/*
 * Code-behind for the catalog user control; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace RalraRa.App.Views.Catalog;

public partial class CatalogView : UserControl
{
    public CatalogView() => InitializeComponent();
}
