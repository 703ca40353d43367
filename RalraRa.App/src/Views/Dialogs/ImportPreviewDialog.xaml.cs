/*
 * Import preview dialog. The view model's CloseRequested flag, which says whether the preview was
 * saved, becomes the DialogResult.
 */
using System.Windows;
using RalraRa.App.ViewModels.Catalog;

namespace RalraRa.App.Views.Dialogs;

public partial class ImportPreviewDialog : Window
{
    public ImportPreviewDialog(ImportPreviewViewModel preview)
    {
        InitializeComponent();
        DataContext = preview;
        preview.CloseRequested += (_, saved) => DialogResult = saved;
    }
}
