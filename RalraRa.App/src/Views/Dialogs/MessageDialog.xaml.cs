/*
 * Labels the buttons, caption and caption colour by message kind from localized strings.
 * SetChoices can then turn the dialog into a choice between two actions plus Cancel. The caller
 * reads DialogResult and IsSecondChosen to tell the outcomes apart.
 */
using System.Windows;
using RalraRa.App.Localization;

namespace RalraRa.App.Views.Dialogs;


/// <summary>Диалог сообщения: Info/Error — «OK», Question — «Да»/«Нет».</summary>
public partial class MessageDialog : Window
{
    public MessageDialog(string message, MessageKind kind)
    {
        InitializeComponent();
        var loc = Loc.Instance;
        MessageText.Text = message;
        if (kind == MessageKind.Question)
        {
            PrimaryButton.Content = loc[Keys.Yes];
            SecondaryButton.Content = loc[Keys.No];
            CaptionText.Text = loc[Keys.QuestionTitle];
            CaptionText.Foreground = (System.Windows.Media.Brush)FindResource("Brush.Accent.Sea");
        }
        else
        {
            PrimaryButton.Content = loc[Keys.Ok];
            SecondaryButton.Visibility = Visibility.Collapsed;
            // With the secondary button collapsed, Escape activates the only visible button.
            PrimaryButton.IsCancel = true;
            CaptionText.Text = loc[kind == MessageKind.Error ? Keys.ErrorTitle : Keys.InfoTitle];
            CaptionText.Foreground = (System.Windows.Media.Brush)FindResource(kind == MessageKind.Error ? "Brush.State.Error" : "Brush.Accent.Sea");
        }
    }

    /// <summary>
    /// True only when the caption button was chosen. It stays false for the primary button, cancel
    /// or close.
    /// </summary>
    public bool IsSecondChosen { get; private set; }

    /// <summary>
    /// Call after construction. It widens the maximum width, labels the primary and caption
    /// buttons, hides the caption button when second is null, and relabels the secondary button as
    /// Cancel.
    /// </summary>
    public void SetChoices(string first, string? second)
    {
        MaxWidth = 820;
        PrimaryButton.Content = first;
        CaptionButton.Content = second;
        CaptionButton.Visibility = second is null ? Visibility.Collapsed : Visibility.Visible;
        SecondaryButton.Content = Loc.Instance[Keys.Cancel];
    }

    /// <summary>
    /// Both this and Primary_Click return true, so callers tell them apart by IsSecondChosen.
    /// </summary>
    private void Caption_Click(object sender, RoutedEventArgs e)
    {
        IsSecondChosen = true;
        DialogResult = true;
    }

    private void Primary_Click(object sender, RoutedEventArgs e) => DialogResult = true;

    private void Secondary_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
