/*
 * Runs a modal WPF form where the user sets up automatic wall dimensioning, then reports the
 * choices back to the caller through its public properties. The constructor fills every control
 * from the saved DimensionSettings and the initial ScopeOptions, and only then sets _ready so that
 * events raised while filling are ignored. Each change to scope, filter, minimum length, unit or
 * policy calls UpdateCount, which asks the supplied callback for wall counts and enables or
 * disables controls from the result. Run, Pick and a language change all go through
 * TryBuildSettings first, which validates the numbers and converts millimetres to feet. The dialog
 * then closes with a true or false DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using AutoDimension.Core;

namespace AutoDimension.UI
{
    public partial class DimensionSettingsWindow : Window
    {
        /// <summary>
        /// Millimetres in one foot. Lengths in DimensionSettings are held in feet, so every value
        /// going in or out of the form is scaled by this constant.
        /// </summary>
        private const double MmPerFoot = 304.8;
        private enum DisplayUnit { Millimeters, Meters }

        /// <summary>
        /// Pairs an enum value with its translated label. The combos show Label through
        /// DisplayMemberPath, and the Selected* properties cast SelectedItem back to the matching
        /// Option&lt;T&gt; to read Value.
        /// </summary>
        private sealed class Option<T>
        {
            public T Value { get; }
            public string Label { get; }

            public Option(T value, string label)
            {
                Value = value;
                Label = label;
            }
        }

        /// <summary>
        /// Filled on the UI thread once the background update check finds a newer release. The
        /// notice click handler reads it.
        /// </summary>
        private UpdateInfo? _availableUpdate;
        /// <summary>
        /// Callback supplied by the caller that counts walls for a given scope and
        /// existing-dimension policy. UpdateCount calls it on every relevant change.
        /// </summary>
        private readonly Func<ScopeOptions, ExistingDimensionPolicy, WallCountInfo> _countWalls;
        /// <summary>
        /// Unit the three length text boxes are currently written in. MmToDisplay and DisplayToMm
        /// convert through it, so it must only change after those boxes have been rewritten.
        /// </summary>
        private DisplayUnit _unit = DisplayUnit.Millimeters;
        /// <summary>
        /// Stays false until the constructor has filled every control, so the selection and text
        /// events raised along the way do not count walls or react to language and unit changes.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Set while UpdateCount changes the filter selection itself, so a nested UpdateCount call
        /// returns at once instead of running again.
        /// </summary>
        private bool _updating;

        public DimensionSettings Settings { get; private set; } = new DimensionSettings();
        public ScopeOptions ScopeOptions { get; private set; } = new ScopeOptions();
        /// <summary>
        /// Fall back to the active view and to all walls when ScopeOptions is null.
        /// </summary>
        public WallScope Scope => ScopeOptions?.Scope ?? WallScope.ActiveView;
        public WallFilter Filter => ScopeOptions?.Filter ?? WallFilter.All;
        public bool PickRequested { get; private set; }
        public bool LanguageChanged { get; private set; }

        public DimensionSettingsWindow(DimensionSettings current, ScopeOptions initialScope,
            List<DimensionTypeOption> dimensionTypes,
            Func<ScopeOptions, ExistingDimensionPolicy, WallCountInfo> countWalls)
        {
            // The named controls only exist after InitializeComponent, so it has to run before
            // anything touches them.
            InitializeComponent();
            _countWalls = countWalls;

            // Preenche o formulário com o que já estava salvo.
            RadioFacadeMode.IsChecked = current.ConsolidateByFacade;
            RadioPerWallMode.IsChecked = !current.ConsolidateByFacade;
            // The saved offset is in feet and is shown in mm, because _unit still holds its
            // Millimeters default here. For example, 0.984 ft × 304.8 ≈ 300 mm, shown as "300".
            TextOffset.Text = FormatDisplay(MmToDisplay(current.DimensionOffsetFeet * MmPerFoot));
            TextTierSpacing.Text = FormatDisplay(MmToDisplay(current.TierSpacingFeet * MmPerFoot));
            // Default for the minimum length box. A positive value from the initial scope replaces
            // it further down.
            TextMinLength.Text = "0";
            CheckIntersections.IsChecked = current.IncludeWallIntersections;
            CheckGrids.IsChecked = current.IncludeGrids;
            Settings = current;
            CheckOpenings.IsChecked = current.IncludeOpenings;
            RadioWidths.IsChecked = current.OpeningMode == OpeningDimensionMode.Widths;
            RadioCenters.IsChecked = current.OpeningMode == OpeningDimensionMode.Centers;
            PanelOpeningMode.IsEnabled = current.IncludeOpenings;

            // The order of the items in each array has to match the index helpers below.
            // IndexOfScope, IndexOfFilter and IndexOfExistingPolicy return 0, 1 and 2 in this same
            // order.
            ComboScope.ItemsSource = new[]
            {
                new Option<WallScope>(WallScope.ActiveView, Strings.Get("option.scope.activeView")),
                new Option<WallScope>(WallScope.Level,      Strings.Get("option.scope.level")),
                new Option<WallScope>(WallScope.Selection,  Strings.Get("option.scope.selection")),
            };
            ComboFilter.ItemsSource = new[]
            {
                new Option<WallFilter>(WallFilter.All,       Strings.Get("option.filter.all")),
                new Option<WallFilter>(WallFilter.Exterior,  Strings.Get("option.filter.exterior")),
                new Option<WallFilter>(WallFilter.Interior,  Strings.Get("option.filter.interior")),
            };
            ComboSide.ItemsSource = new[]
            {
                new Option<OffsetSide>(OffsetSide.ExteriorFace,  Strings.Get("option.side.exteriorFace")),
                new Option<OffsetSide>(OffsetSide.AwayFromCenter, Strings.Get("option.side.awayFromCenter")),
                new Option<OffsetSide>(OffsetSide.TowardCenter,   Strings.Get("option.side.towardCenter")),
            };
            ComboUnit.ItemsSource = new[]
            {
                new Option<DisplayUnit>(DisplayUnit.Millimeters, Strings.Get("option.unit.mm")),
                new Option<DisplayUnit>(DisplayUnit.Meters,      Strings.Get("option.unit.m")),
            };
            ComboExistingPolicy.ItemsSource = new[]
            {
                new Option<ExistingDimensionPolicy>(ExistingDimensionPolicy.Replace,          Strings.Get("option.policy.replace")),
                new Option<ExistingDimensionPolicy>(ExistingDimensionPolicy.SkipIfDimensioned, Strings.Get("option.policy.skip")),
                new Option<ExistingDimensionPolicy>(ExistingDimensionPolicy.AlwaysAdd,        Strings.Get("option.policy.always")),
            };
            ComboLanguage.ItemsSource = new[]
            {
                new Option<AppLanguage>(AppLanguage.Portuguese, Strings.Get("option.language.pt")),
                new Option<AppLanguage>(AppLanguage.English,    Strings.Get("option.language.en")),
            };

            ComboScope.DisplayMemberPath = "Label";
            ComboFilter.DisplayMemberPath = "Label";
            ComboSide.DisplayMemberPath = "Label";
            ComboUnit.DisplayMemberPath = "Label";
            ComboExistingPolicy.DisplayMemberPath = "Label";
            ComboLanguage.DisplayMemberPath = "Label";

            ComboDimensionType.ItemsSource = dimensionTypes;
            ComboDimensionType.DisplayMemberPath = "Label";
            // Selects the saved dimension type when the list contains it and the first entry when
            // it does not. With an empty list the combo is disabled and a hint is shown, and
            // TryBuildSettings then stores InvalidElementId.
            if (dimensionTypes.Count > 0)
            {
                int typeIndex = dimensionTypes.FindIndex(
                    dt => dt.Id == current.DimensionTypeId);
                ComboDimensionType.SelectedIndex = typeIndex >= 0 ? typeIndex : 0;

                // Dica explicativa de cada tipo aparece como tooltip ao parar o mouse no item do dropdown.
                Style itemStyle = new Style(typeof(ComboBoxItem));
                // Binds each dropdown item's tooltip to the Tooltip property of its
                // DimensionTypeOption.
                itemStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, new System.Windows.Data.Binding("Tooltip")));
                ComboDimensionType.ItemContainerStyle = itemStyle;
            }
            else
            {
                ComboDimensionType.IsEnabled = false;
                TextTypeHint.Text = Strings.Get("settings.hint.noLinearType");
                TextTypeHint.Visibility = Visibility.Visible;
            }

            ComboScope.SelectedIndex = IndexOfScope(initialScope.Scope);
            ComboFilter.SelectedIndex = IndexOfFilter(initialScope.Filter);
            CheckMainBlock.IsChecked = initialScope.MainBlockOnly;
            // A minimum length of zero or less leaves the box at "0".
            if (initialScope.MinLengthMm > 0)
                TextMinLength.Text = FormatDisplay(MmToDisplay(initialScope.MinLengthMm));

            // Maps the saved side onto the ComboSide order: AwayFromCenter is 1, TowardCenter is
            // 2, and any other value selects ExteriorFace at 0.
            ComboSide.SelectedIndex =
                current.OffsetSide == OffsetSide.AwayFromCenter ? 1 :
                current.OffsetSide == OffsetSide.TowardCenter ? 2 : 0;
            // Selecting mm here raises no conversion, because OnUnitChanged returns while _ready
            // is false.
            ComboUnit.SelectedIndex = 0;

            ComboExistingPolicy.SelectedIndex = IndexOfExistingPolicy(current.ExistingDimensions);
            CheckAllowFallback.IsChecked = current.AllowFallbackMode;

            RadioWallCenterline.IsChecked = current.WallReferences == WallReferenceMode.WallCenterline;
            RadioWallFaces.IsChecked = current.WallReferences == WallReferenceMode.WallFaces;
            RadioCoreCenter.IsChecked = current.WallReferences == WallReferenceMode.CoreCenter;
            RadioCoreFaces.IsChecked = current.WallReferences == WallReferenceMode.CoreFaces;

            // Index 1 is English and index 0 is Portuguese, matching the ComboLanguage items.
            // Since _ready is still false, OnLanguageChanged ignores this selection.
            ComboLanguage.SelectedIndex = Strings.Current == AppLanguage.English ? 1 : 0;
            ApplyStaticText();
            UpdateTierSpacingEnabled();

            // _ready is set only after all controls are filled, so the first count runs once
            // against the complete form.
            _ready = true;
            UpdateCount();
            // Started without awaiting, so the window opens without waiting for the update check.
            _ = CheckForUpdateAsync();
        }

        private async Task CheckForUpdateAsync()
        {
            var installed = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // With ConfigureAwait(false) the code after the await may run on a thread-pool thread.
            // That is why the UI changes below go through Dispatcher.Invoke.
            var update = await UpdateChecker.CheckAsync(installed).ConfigureAwait(false);
            if (update == null) return;
            try
            {
                // Any exception from marshalling onto the UI thread is caught and dropped, and the
                // notice stays hidden.
                Dispatcher.Invoke(() =>
                {
                    _availableUpdate = update;
                    TextUpdateNotice.Text = Strings.Get("update.available", update.Version);
                    TextUpdateNotice.Visibility = Visibility.Visible;
                });
            }
            catch
            {
            }
        }

        private void OnUpdateNoticeClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing unless an update with a non-empty download target has been found.
            if (string.IsNullOrEmpty(_availableUpdate?.Download)) return;
            try
            {
                // UseShellExecute hands the target to the operating system, which opens it with
                // its default handler. If that fails, the click does nothing.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = _availableUpdate.Download,
                    UseShellExecute = true,
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets every caption, header and tooltip from the strings of the current language. The
        /// constructor calls it once after choosing the language index.
        /// </summary>
        private void ApplyStaticText()
        {
            Title = Strings.Get("settings.windowTitle");
            ButtonRun.Content = Strings.Get("settings.button.run");
            ButtonCancel.Content = Strings.Get("settings.button.cancel");
            GroupMode.Header = Strings.Get("settings.group.mode");
            RadioFacadeMode.Content = Strings.Get("settings.mode.facade.label");
            RadioFacadeMode.ToolTip = Strings.Get("settings.mode.facade.tooltip");
            HintFacadeMode.Text = Strings.Get("settings.mode.facade.hint");
            RadioPerWallMode.Content = Strings.Get("settings.mode.perWall.label");
            RadioPerWallMode.ToolTip = Strings.Get("settings.mode.perWall.tooltip");
            HintPerWallMode.Text = Strings.Get("settings.mode.perWall.hint");
            GroupWhat.Header = Strings.Get("settings.group.what");
            LabelWallsOf.Text = Strings.Get("settings.label.wallsOf");
            ComboScope.ToolTip = Strings.Get("settings.scope.tooltip");
            LabelInclude.Text = Strings.Get("settings.label.include");
            TextFilterHint.Text = Strings.Get("settings.filterHint");
            LabelIgnoreBelow.Text = Strings.Get("settings.label.ignoreBelow");
            CheckMainBlock.Content = Strings.Get("settings.checkMainBlock.label");
            CheckMainBlock.ToolTip = Strings.Get("settings.checkMainBlock.tooltip");
            ButtonPick.Content = Strings.Get("settings.button.pick");
            GroupReferences.Header = Strings.Get("settings.group.references");
            CheckOpenings.Content = Strings.Get("settings.checkOpenings.label");
            CheckOpenings.ToolTip = Strings.Get("settings.checkOpenings.tooltip");
            RadioCenters.Content = Strings.Get("settings.radioCenters.label");
            RadioCenters.ToolTip = Strings.Get("settings.radioCenters.tooltip");
            RadioWidths.Content = Strings.Get("settings.radioWidths.label");
            RadioWidths.ToolTip = Strings.Get("settings.radioWidths.tooltip");
            CheckIntersections.Content = Strings.Get("settings.checkIntersections.label");
            CheckIntersections.ToolTip = Strings.Get("settings.checkIntersections.tooltip");
            CheckGrids.Content = Strings.Get("settings.checkGrids.label");
            CheckGrids.ToolTip = Strings.Get("settings.checkGrids.tooltip");
            GroupPreference.Header = Strings.Get("settings.group.preference");
            RadioWallCenterline.Content = Strings.Get("settings.radioWallCenterline.label");
            RadioWallCenterline.ToolTip = Strings.Get("settings.radioWallCenterline.tooltip");
            RadioWallFaces.Content = Strings.Get("settings.radioWallFaces.label");
            RadioWallFaces.ToolTip = Strings.Get("settings.radioWallFaces.tooltip");
            RadioCoreCenter.Content = Strings.Get("settings.radioCoreCenter.label");
            RadioCoreCenter.ToolTip = Strings.Get("settings.radioCoreCenter.tooltip");
            RadioCoreFaces.Content = Strings.Get("settings.radioCoreFaces.label");
            RadioCoreFaces.ToolTip = Strings.Get("settings.radioCoreFaces.tooltip");
            CheckAllowFallback.Content = Strings.Get("settings.checkAllowFallback.label");
            CheckAllowFallback.ToolTip = Strings.Get("settings.checkAllowFallback.tooltip");
            GroupAppearance.Header = Strings.Get("settings.group.appearance");
            LabelDimType.Text = Strings.Get("settings.label.dimType");
            LabelUnit.Text = Strings.Get("settings.label.unit");
            ComboUnit.ToolTip = Strings.Get("settings.comboUnit.tooltip");
            LabelOffsetFromWall.Text = Strings.Get("settings.label.offsetFromWall");
            LabelTierSpacing.Text = Strings.Get("settings.label.tierSpacing");
            TextTierSpacing.ToolTip = Strings.Get("settings.tierSpacing.tooltip");
            LabelSide.Text = Strings.Get("settings.label.side");
            LabelExistingDimensions.Text = Strings.Get("settings.label.existingDimensions");
            LabelLanguage.Text = Strings.Get("settings.label.language");
        }

        // ---------- mapeamento de escolhas <-> enums ----------
        private static int IndexOfScope(WallScope scope)
        {
            // Unknown values map to index 0, the first option of each combo.
            return scope == WallScope.Level ? 1 : scope == WallScope.Selection ? 2 : 0;
        }
        private static int IndexOfFilter(WallFilter filter)
        {
            return filter == WallFilter.Exterior ? 1 : filter == WallFilter.Interior ? 2 : 0;
        }
        private static int IndexOfExistingPolicy(ExistingDimensionPolicy policy)
        {
            return policy == ExistingDimensionPolicy.SkipIfDimensioned ? 1
                : policy == ExistingDimensionPolicy.AlwaysAdd ? 2 : 0;
        }

        private WallScope SelectedScope => ((Option<WallScope>)ComboScope.SelectedItem).Value;
        private WallFilter SelectedFilter => ((Option<WallFilter>)ComboFilter.SelectedItem).Value;
        private OffsetSide SelectedSide => ((Option<OffsetSide>)ComboSide.SelectedItem).Value;
        private DisplayUnit SelectedUnit => ((Option<DisplayUnit>)ComboUnit.SelectedItem).Value;
        private ExistingDimensionPolicy SelectedExistingPolicy => ((Option<ExistingDimensionPolicy>)ComboExistingPolicy.SelectedItem).Value;
        private bool IsFacadeMode => RadioFacadeMode.IsChecked == true;

        /// <summary>
        /// Checks the radio buttons in a fixed order and returns WallFaces when none of the first
        /// three is checked.
        /// </summary>
        private WallReferenceMode SelectedWallReference =>
            RadioWallCenterline.IsChecked == true ? WallReferenceMode.WallCenterline
            : RadioCoreCenter.IsChecked == true ? WallReferenceMode.CoreCenter
            : RadioCoreFaces.IsChecked == true ? WallReferenceMode.CoreFaces
            : WallReferenceMode.WallFaces;

        // ---------- eventos ----------
        private void OnScopeChanged(object sender, SelectionChangedEventArgs e) => UpdateCount();
        private void OnMinLengthChanged(object sender, TextChangedEventArgs e) => UpdateCount();
        private void OnScopeToggled(object sender, RoutedEventArgs e) => UpdateCount();

        // Espaçamento entre níveis só faz sentido com o modo "fachada" e várias camadas paralelas.
        private void OnDimensionModeChanged(object sender, RoutedEventArgs e) => UpdateTierSpacingEnabled();
        /// <summary>
        /// The tier spacing box is enabled only in facade mode. Otherwise its label turns gray so
        /// the disabled state is visible.
        /// </summary>
        private void UpdateTierSpacingEnabled()
        {
            bool facade = IsFacadeMode;
            TextTierSpacing.IsEnabled = facade;
            LabelTierSpacing.Foreground = facade
                ? SystemColors.ControlTextBrush
                : System.Windows.Media.Brushes.Gray;
        }
        private void OnOpeningsToggled(object sender, RoutedEventArgs e) =>
            PanelOpeningMode.IsEnabled = CheckOpenings.IsChecked == true;

        /// <summary>
        /// Switching language first validates and saves the form, so the typed values are not lost.
        /// It then changes the current language and closes with a false DialogResult and
        /// LanguageChanged set. Invalid input keeps the dialog open.
        /// </summary>
        private void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_ready) return;
            AppLanguage selected = ((Option<AppLanguage>)ComboLanguage.SelectedItem).Value;
            if (selected == Strings.Current) return;

            if (!TryBuildSettings()) return;

            Strings.SetCurrent(selected);
            LanguageChanged = true;
            DialogResult = false;
        }

        /// <summary>
        /// Switching units rewrites the three length boxes so they keep the same physical length.
        /// Each box is converted from the old _unit before _unit is updated, because DisplayToMm
        /// reads _unit.
        /// </summary>
        private void OnUnitChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_ready) return;
            DisplayUnit selected = SelectedUnit;
            if (selected == _unit) return;

            ReconvertField(TextMinLength, _unit, selected);
            ReconvertField(TextOffset, _unit, selected);
            ReconvertField(TextTierSpacing, _unit, selected);
            _unit = selected;

            string label = _unit == DisplayUnit.Meters ? "m" : "mm";
            TextUnitMinLength.Text = label;
            TextUnitOffset.Text = label;
            TextUnitTierSpacing.Text = label;

            UpdateCount();
        }

        // Reconverte o valor digitado quando o usuário troca a unidade, preservando o valor real.
        private void ReconvertField(TextBox box, DisplayUnit fromUnit, DisplayUnit toUnit)
        {
            // Text that cannot be parsed is left as it is. For example, "1,5" in meters gives 1500
            // mm and is rewritten as "1500".
            if (!TryParseNumber(box.Text, out double typed)) return;
            double mm = fromUnit == DisplayUnit.Meters ? typed * 1000.0 : typed;
            double inToUnit = toUnit == DisplayUnit.Meters ? mm / 1000.0 : mm;
            box.Text = FormatDisplay(inToUnit);
        }

        // Valores são sempre guardados em mm internamente; a unidade escolhida só afeta o que aparece na tela e a conversão ao entrar/sair.
        private double MmToDisplay(double mm) => _unit == DisplayUnit.Meters ? mm / 1000.0 : mm;
        private double DisplayToMm(double value) => _unit == DisplayUnit.Meters ? value * 1000.0 : value;

        /// <summary>
        /// MainBlockOnly is always false for the Selection scope, which matches CheckMainBlock
        /// being disabled in that case by UpdateCount.
        /// </summary>
        private ScopeOptions BuildScopeOptions()
        {
            bool selectionScope = SelectedScope == WallScope.Selection;
            return new ScopeOptions
            {
                Scope = SelectedScope,
                Filter = SelectedFilter,
                MinLengthMm = CurrentMinLengthMm,
                MainBlockOnly = !selectionScope && CheckMainBlock.IsChecked == true,
            };
        }

        private double CurrentMinLengthMm
        {
            get
            {
                // Empty, unreadable, zero or negative text gives 0. In meters, "0.25" gives 250
                // mm.
                return TryParseNumber(TextMinLength.Text, out double v) && v > 0
                    ? DisplayToMm(v) : 0.0;
            }
        }

        // Conta as paredes e atualiza os avisos. Roda sempre que algo do escopo/filtro muda.
        private void UpdateCount()
        {
            // Returns during construction and during a nested call. It also returns while any
            // combo it reads has no selection, since the Selected* casts would otherwise fail.
            if (!_ready || _updating) return;
            if (ComboScope.SelectedItem == null || ComboFilter.SelectedItem == null) return;
            if (ComboExistingPolicy.SelectedItem == null) return;

            bool selectionScope = SelectedScope == WallScope.Selection;
            // The filter is active only for a selection or when main block only is checked.
            bool filterEnabled = selectionScope || CheckMainBlock.IsChecked == true;

            // Com "bloco principal" desligado e o escopo sendo a vista/o pavimento, o corte
            // não faz nada (vale para todas as paredes do desenho). Limpamos para "Todas" e
            // deixamos o filtro inacessível para o usuário não se enganar.
            if (!filterEnabled && SelectedFilter != WallFilter.All)
            {
                _updating = true;
                // Changing the selection raises SelectionChanged. The _updating flag makes any
                // nested UpdateCount call return at once.
                ComboFilter.SelectedIndex = IndexOfFilter(WallFilter.All);
                _updating = false;
            }
            ComboFilter.IsEnabled = filterEnabled;
            TextFilterHint.Visibility = filterEnabled ? Visibility.Collapsed : Visibility.Visible;
            CheckMainBlock.IsEnabled = !selectionScope;

            // Counts are taken after the filter has been reset, so they reflect what the form now
            // shows.
            WallCountInfo info = _countWalls(BuildScopeOptions(), SelectedExistingPolicy);

            ButtonPick.IsEnabled = selectionScope;
            string originLabel = SelectedScope == WallScope.Selection ? Strings.Get("settings.scope.origin.selection")
                : SelectedScope == WallScope.Level ? Strings.Get("settings.scope.origin.level")
                : Strings.Get("settings.scope.origin.view");

            // Picks the summary text. Example: 12 walls in scope and 9 after filters gives
            // partialMatch with 12, the origin label, 9 and 3 excluded. A selection that contains
            // no walls at all gets its own "none" text.
            if (info.AfterFilters == 0)
            {
                TextScope.Text = (SelectedScope == WallScope.Selection && info.InScope == 0)
                    ? Strings.Get("settings.scope.none")
                    : Strings.Get("settings.scope.noneMatch", info.InScope, originLabel);
            }
            else if (info.AfterFilters == info.InScope)
            {
                TextScope.Text = Strings.Get("settings.scope.allMatch", info.AfterFilters, originLabel);
            }
            else
            {
                TextScope.Text = Strings.Get("settings.scope.partialMatch",
                    info.InScope, originLabel, info.AfterFilters, info.InScope - info.AfterFilters);
            }
            TextDiagnostic.Text = info.Diagnostic ?? string.Empty;
            // Running is allowed only when at least one wall passes the filters.
            ButtonRun.IsEnabled = info.AfterFilters > 0;
        }

        /// <summary>
        /// Validates and saves the settings, then closes with a false result and PickRequested set,
        /// so the caller can tell a pick request apart from a cancel.
        /// </summary>
        private void OnPick(object sender, RoutedEventArgs e)
        {
            if (!TryBuildSettings()) return;
            PickRequested = true;
            DialogResult = false;
        }

        /// <summary>
        /// Shows at most three decimals in the current culture. For example, 0.98425 becomes
        /// "0.984" or "0,984".
        /// </summary>
        private static string FormatDisplay(double value) =>
            value.ToString("0.###", CultureInfo.CurrentCulture);

        // Aceita vírgula ou ponto como separador decimal, independente da cultura.
        private static bool TryParseNumber(string? text, out double value)
        {
            // The current culture is tried first. If that fails, commas become points and the
            // invariant culture is tried. NumberStyles.Float allows no thousands separators, so
            // "1,5" under an English culture fails the first try and then reads as 1.5.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)) return true;
            return double.TryParse((text ?? string.Empty).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // Valida os campos numéricos e guarda tudo nas propriedades. Devolve false se algo estiver inválido (avisando o usuário).
        private bool TryBuildSettings()
        {
            // The offset may be negative, but its size must be at most 100000 mm (100 m) after
            // conversion. Only its absolute value is stored further down.
            if (!TryParseNumber(TextOffset.Text, out double offsetTyped)
                || Math.Abs(DisplayToMm(offsetTyped)) > 100000)
            {
                MessageBox.Show(this, Strings.Get("settings.validation.offset"), Strings.Get("settings.windowTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                TextOffset.Focus();
                TextOffset.SelectAll();
                return false;
            }
            // Tier spacing must fall between 0 and 100000 mm. In meters, a typed 150 becomes
            // 150000 mm and is rejected.
            if (!TryParseNumber(TextTierSpacing.Text, out double tierTyped)
                || DisplayToMm(tierTyped) < 0 || DisplayToMm(tierTyped) > 100000)
            {
                MessageBox.Show(this, Strings.Get("settings.validation.tierSpacing"), Strings.Get("settings.windowTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                TextTierSpacing.Focus();
                TextTierSpacing.SelectAll();
                return false;
            }

            // ScopeOptions is built only after both numbers pass, so a failed validation leaves
            // the earlier values in place.
            ScopeOptions = BuildScopeOptions();

            double offsetMm = DisplayToMm(offsetTyped);
            double tierMm = DisplayToMm(tierTyped);

            // Lengths are stored in feet. For example, an offset of 300 mm gives 300 / 304.8 ≈
            // 0.984 ft.
            // Starts from the current settings, so those the form does not show are kept.
            var s = Settings.WithWallReferences(SelectedWallReference);
            s.ConsolidateByFacade = IsFacadeMode;
            s.IncludeWallIntersections = CheckIntersections.IsChecked == true;
            s.IncludeGrids = CheckGrids.IsChecked == true;
            s.IncludeOpenings = CheckOpenings.IsChecked == true;
            s.OpeningMode = RadioCenters.IsChecked == true ? OpeningDimensionMode.Centers : OpeningDimensionMode.Widths;
            // The sign of the typed offset is dropped here.
            s.DimensionOffsetFeet = Math.Abs(offsetMm) / MmPerFoot;
            s.TierSpacingFeet = tierMm / MmPerFoot;
            s.OffsetSide = SelectedSide;
            s.AllowFallbackMode = CheckAllowFallback.IsChecked == true;
            s.ExistingDimensions = SelectedExistingPolicy;
            // With no dimension type selected, or none available, InvalidElementId is stored.
            s.DimensionTypeId = (ComboDimensionType.SelectedItem as DimensionTypeOption)?.Id ?? ElementId.InvalidElementId;
            Settings = s;
            return true;
        }

        /// <summary>
        /// Closes with a true DialogResult only when validation succeeds. On invalid input the
        /// dialog stays open, with focus on the bad field.
        /// </summary>
        private void OnRun(object sender, RoutedEventArgs e)
        {
            if (!TryBuildSettings()) return;
            DialogResult = true;
        }
    }
}
