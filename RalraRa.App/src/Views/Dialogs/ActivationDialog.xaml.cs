/*
 * Activation dialog bound to its view model. The model's CloseRequested event sets DialogResult to
 * the accepted flag.
 */
using System.Windows;
using System.Windows.Controls;
using RalraRa.App.ViewModels.Licence;

namespace RalraRa.App.Views.Dialogs;

public partial class ActivationDialog : Window
{
    public ActivationDialog(ActivationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, accepted) => DialogResult = accepted;
    }
}
