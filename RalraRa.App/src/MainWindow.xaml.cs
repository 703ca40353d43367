/*
 * Main window bound to the injected MainViewModel. Its WPF Language follows Loc's current culture,
 * both at construction and on every LanguageChanged event.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using RalraRa.App.Localization;
using RalraRa.App.ViewModels;

namespace RalraRa.App;

public partial class MainWindow : Window
{
    public MainWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        ApplyLanguage();
        Loc.Instance.LanguageChanged += OnLanguageChanged;
    }

    private void ApplyLanguage()
        => Language = XmlLanguage.GetLanguage(Loc.Instance.Culture.IetfLanguageTag);

    private void OnLanguageChanged(object? sender, EventArgs e) => ApplyLanguage();
}
