/*
 * Loads the saved choices into the dialog and writes them back on save. The constructor fills
 * every label from Strings and the boxes from BrabevoPreferencias, whose first use reads
 * preferences.txt. OnSave stores the three boxes and writes the file, then changes the language
 * only if it differs, and closes with DialogResult true. Cancel changes nothing.
 */
using System.Windows;
using AutoDimension.Core;

namespace AutoDimension.UI
{
    /// <summary>
    /// Preferências dos botões de fachada e de linha: o que cotar e o idioma. Salvar grava em
    /// <see cref="BrabevoPreferencias"/>; um idioma diferente passa por <see cref="Strings.SetCurrent"/>.
    /// </summary>
    public partial class PreferencesWindow : Window
    {
        public PreferencesWindow()
        {
            InitializeComponent();
            IconeDaJanela.Aplicar(this);
            Title = Strings.Get("app.prefsButton.label");
            TextIntro.Text = Strings.Get("prefs.intro");
            CheckIntersections.Content = Strings.Get("settings.checkIntersections.label");
            CheckOpenings.Content = Strings.Get("settings.checkOpenings.label");
            CheckGrids.Content = Strings.Get("settings.checkGrids.label");
            LabelLanguage.Text = Strings.Get("prefs.language");
            TextLanguageNote.Text = Strings.Get("prefs.language.note");
            ButtonSave.Content = Strings.Get("prefs.ok");
            ButtonCancel.Content = Strings.Get("prefs.cancel");
            ComboLanguage.ItemsSource = new[] { Strings.Get("prefs.language.pt"), Strings.Get("prefs.language.en") };

            CheckIntersections.IsChecked = BrabevoPreferencias.Intersecoes;
            CheckOpenings.IsChecked = BrabevoPreferencias.Aberturas;
            CheckGrids.IsChecked = BrabevoPreferencias.Eixos;
            // Index 0 is Portuguese and 1 is English, the order of ItemsSource above; OnSave reads
            // the index back the same way.
            ComboLanguage.SelectedIndex = Strings.Current == AppLanguage.English ? 1 : 0;
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so a box left undetermined is saved as false.
            BrabevoPreferencias.Intersecoes = CheckIntersections.IsChecked == true;
            BrabevoPreferencias.Aberturas = CheckOpenings.IsChecked == true;
            BrabevoPreferencias.Eixos = CheckGrids.IsChecked == true;
            BrabevoPreferencias.Salvar();
            var idioma = ComboLanguage.SelectedIndex == 1 ? AppLanguage.English : AppLanguage.Portuguese;
            if (idioma != Strings.Current) Strings.SetCurrent(idioma);
            // Closes the dialog, so ShowDialog returns true and the command reports Succeeded.
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
