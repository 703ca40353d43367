/*
 * Editor dialog whose DialogResult comes from the editor view model's CloseRequested success flag.
 */
using System.Windows;
using RalraRa.App.ViewModels.Common;

namespace RalraRa.App.Views.Dialogs;

public partial class EditorDialog : Window
{
    public EditorDialog(EditorViewModel editor)
    {
        InitializeComponent();
        DataContext = editor;
        editor.CloseRequested += (_, success) => DialogResult = success;
    }
}
