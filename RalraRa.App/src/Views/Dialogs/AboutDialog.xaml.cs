/*
 * Dialog window that shows the given AboutViewModel through data binding.
 */
using System.Windows;
using RalraRa.App.ViewModels.Licence;
using RalraRa.Licensing;

namespace RalraRa.App.Views.Dialogs;

public partial class AboutDialog : Window
{
    public AboutDialog(AboutViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
