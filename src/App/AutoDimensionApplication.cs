/*
 * Builds the add-in's Revit ribbon: one tab with three panels (main commands; a pair panel with
 * facade, line and preferences; an account panel), where each button points to a command type in
 * this assembly. All texts come from Strings. Buttons and panels are kept in static lists so that
 * AtualizarIdiomaDaRibbon, hooked to Strings.IdiomaMudou, can rewrite them when the language
 * changes, and OnShutdown unhooks the handler and clears the lists. The line button is held apart,
 * because EstadoDoBotaoLinha switches its texts and icon between a normal and an armed state.
 * Icons are drawn on a 32-unit grid scaled to 32 or 16 px, most in a theme-dependent colour,
 * through shared helpers for the frame, the pens and the bitmap.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace AutoDimension.App
{
    public class AutoDimensionApplication : IExternalApplication
    {
        private const string TabName = "Brabevo";
        private const string HelpUrl = "https://docs.example/plugins/cotagem-automatica-revit/";

        /// <summary>
        /// Panel titles are read from Strings on each access. OnStartup stores every created panel
        /// with the same key, so AtualizarIdiomaDaRibbon can reset its title later.
        /// </summary>
        private static string PanelName => AutoDimension.Core.Strings.Get("app.panelName");
        private static string PairPanelName => AutoDimension.Core.Strings.Get("app.panelName.pair");
        private static string AccountPanelName => AutoDimension.Core.Strings.Get("app.panelName.account");

        // Cor do logo adapta-se ao tema do Revit: em tema claro
        // mantém o azul da marca; em tema escuro sobe para um azul mais claro, pra
        // continuar visível sobre o fundo escuro do ribbon. Fallback: azul da marca.
        private static readonly System.Windows.Media.Color BrabevoBlue = System.Windows.Media.Color.FromRgb(0x0B, 0x4F, 0xD8);
        /// <summary>
        /// A fixed colour that ignores the theme; the check icon and the inspect icon use it.
        /// </summary>
        private static readonly System.Windows.Media.Color BrabevoNavy = System.Windows.Media.Color.FromRgb(0x16, 0x19, 0x3B);
        private static readonly System.Windows.Media.Color BrabevoBlueLight = System.Windows.Media.Color.FromRgb(0x7C, 0xB2, 0xFF);

        /// <summary>
        /// The colour is read only when an icon is built, so an existing frozen bitmap keeps the
        /// colour of the theme that was active when it was drawn.
        /// </summary>
        private static System.Windows.Media.Color IconColor()
        {
            try
            {
                return Autodesk.Revit.UI.UIThemeManager.CurrentTheme == Autodesk.Revit.UI.UITheme.Dark ? BrabevoBlueLight : BrabevoBlue;
            }
            catch (System.Exception)
            {
                return BrabevoBlue; // versão do Revit sem UIThemeManager → azul padrão
            }
        }

        /// <summary>
        /// Botões traduzíveis do ribbon: guardados com o prefixo da chave (ex.: "app.mainButton") pra poder
        /// reaplicar textos quando o idioma mudar em runtime (Idioma: Automático).
        /// </summary>
        private static readonly System.Collections.Generic.List<(PushButton Botao, string ChaveBase)> _botoesTraduziveis = new System.Collections.Generic.List<(PushButton, string)>();
        /// <summary>
        /// Each entry pairs a panel with its title key, e.g. "app.panelName.pair", and
        /// AtualizarIdiomaDaRibbon assigns Strings.Get(key) to that panel's Title.
        /// </summary>
        private static readonly System.Collections.Generic.List<(RibbonPanel Painel, string Chave)> _paineisTraduziveis = new System.Collections.Generic.List<(RibbonPanel, string)>();

        // Referência ao botão da Linha — muda de aparência no modo "aguardando a linha de fim":
        // vira o check ✓ (clique novamente pra finalizar a cadeia).
        private static PushButton _botaoLinha;
        /// <summary>
        /// Holds the last armed state requested, even when _botaoLinha is null, so a language
        /// refresh restores the matching texts and icon.
        /// </summary>
        private static bool _botaoLinhaArmado;

        /// <summary>
        /// Takes the first embedded resource whose name ends with the given file name
        /// (case-insensitive), crops a fixed border and redraws the rest into a tamanho × tamanho
        /// bitmap. Returns null when no resource matches, when the stream is null or when any step
        /// throws.
        /// </summary>
        private static System.Windows.Media.ImageSource LoadBrandImage(string arquivo, int tamanho)
        {
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                string nome = null;
                foreach (var r in asm.GetManifestResourceNames())
                {
                    if (r.EndsWith(arquivo, System.StringComparison.OrdinalIgnoreCase)) { nome = r; break; }
                }
                if (nome == null) return null;
                using (var stream = asm.GetManifestResourceStream(nome))
                {
                    if (stream == null) return null;
                    var src = new System.Windows.Media.Imaging.BitmapImage();
                    src.BeginInit();
                    src.StreamSource = stream;
                    // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                    // when the using block ends.
                    src.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    src.EndInit();
                    // Corta 24% da largura em cada borda do quadro original antes de redimensionar.
                    int inset = (int)(src.PixelWidth * 0.24);
                    var cropped = new System.Windows.Media.Imaging.CroppedBitmap(
                        src, new System.Windows.Int32Rect(inset, inset, src.PixelWidth - inset * 2, src.PixelHeight - inset * 2));
                    var dv = new System.Windows.Media.DrawingVisual();
                    using (var dc = dv.RenderOpen())
                    {
                        // The target rect has the icon's size, so the crop is stretched to fill
                        // tamanho × tamanho whatever its pixel size.
                        dc.DrawImage(cropped, new System.Windows.Rect(0, 0, tamanho, tamanho));
                    }
                    var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(tamanho, tamanho, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                    rtb.Render(dv);
                    rtb.Freeze();
                    return rtb;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public Result OnStartup(UIControlledApplication application)
        {
            // Idioma padrão do plugin segue o idioma do Autodesk Revit do usuário (ControlledApplication.Language),
            // só quando ainda não há preferência gravada.
            AutoDimension.Core.Strings.InitializeDefaultIfUnset(application.ControlledApplication.Language);

            // Versão do Revit em execução, usada pelo serviço de licença.
            try { AutoDimension.Core.LicenseService.RevitVersion = application.ControlledApplication.VersionNumber; }
            catch (System.Exception) { }

            // CreateRibbonTab throws when the tab already exists; swallowing that lets the panels
            // below go onto the existing tab.
            try { application.CreateRibbonTab(TabName); } catch (System.Exception) { }

            // Each panel is added to _paineisTraduziveis right after it is created, so its title
            // is included in later language refreshes.
            var panel = application.CreateRibbonPanel(TabName, PanelName);
            _paineisTraduziveis.Add((panel, "app.panelName"));
            var data = new PushButtonData(
                "AutoDimensionRun",
                AutoDimension.Core.Strings.Get("app.mainButton.label"),
                System.Reflection.Assembly.GetExecutingAssembly().Location,
                typeof(AutoDimensionCommand).FullName);

            // Only a PushButton result is configured and registered. The key base "app.mainButton"
            // lets the language refresh rebuild its label, tooltip and long description.
            if (panel.AddItem(data) is PushButton button)
            {
                button.ToolTip = AutoDimension.Core.Strings.Get("app.mainButton.tooltip");
                RegistrarBotao(button, "app.mainButton");
                button.LongDescription = AutoDimension.Core.Strings.Get("app.mainButton.longDescription");
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));

                button.LargeImage = CreateDimensionIcon(32);
                button.Image = CreateDimensionIcon(16);
            }
            // The inspect button goes into the same first panel, next to the main button.
            AddInspectButton(panel);

            // Par: Fachada | Linha | Preferências.
            var panelGestao = application.CreateRibbonPanel(TabName, PairPanelName);
            _paineisTraduziveis.Add((panelGestao, "app.panelName.pair"));
            AddFacadeButton(panelGestao);
            AddLineButton(panelGestao);
            AddPrefsButton(panelGestao);

            // Conta: painel à parte, mais à direita na aba.
            var panelAccount = application.CreateRibbonPanel(TabName, AccountPanelName);
            _paineisTraduziveis.Add((panelAccount, "app.panelName.account"));
            AddAccountButton(panelAccount);

            // Reaplica os textos do ribbon quando o usuário troca o idioma em runtime (Idioma: Automático).
            AutoDimension.Core.Strings.IdiomaMudou += AtualizarIdiomaDaRibbon;

            return Result.Succeeded;
        }

        /// <summary>
        /// Adds the facade button, linked to FacadeWallsCommand, and registers it under
        /// "app.facadeButton" for language refresh.
        /// </summary>
        private static void AddFacadeButton(RibbonPanel panel)
        {
            var data = new PushButtonData(
                "BrabevoFacadeWalls",
                AutoDimension.Core.Strings.Get("app.facadeButton.label"),
                System.Reflection.Assembly.GetExecutingAssembly().Location,
                typeof(FacadeWallsCommand).FullName);

            if (panel.AddItem(data) is PushButton button)
            {
                button.ToolTip = AutoDimension.Core.Strings.Get("app.facadeButton.tooltip");
                RegistrarBotao(button, "app.facadeButton");
                button.LongDescription = AutoDimension.Core.Strings.Get("app.facadeButton.longDescription");
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
                button.LargeImage = CreateFacadeIcon(32);
                button.Image = CreateFacadeIcon(16);
            }
        }

        /// <summary>Guarda o botão pra reaplicar os textos em runtime quando o idioma mudar (Idioma: Automático).</summary>
        private static void RegistrarBotao(PushButton botao, string chaveBase)
        {
            // A null button is skipped. Registering the same button twice only means it gets
            // retitled twice.
            if (botao != null) _botoesTraduziveis.Add((botao, chaveBase));
        }

        /// <summary>
        /// Reaplica os textos de todos os botões traduzíveis e dos painéis do ribbon pro idioma atual.
        /// </summary>
        internal static void AtualizarIdiomaDaRibbon()
        {
            // Key bases get fixed suffixes, e.g. "app.prefsButton" becomes
            // "app.prefsButton.label", ".tooltip" and ".longDescription". Each button has its own
            // try, so one failure does not stop the others.
            foreach (var (botao, chaveBase) in _botoesTraduziveis)
            {
                try
                {
                    botao.ItemText = AutoDimension.Core.Strings.Get(chaveBase + ".label");
                    botao.ToolTip = AutoDimension.Core.Strings.Get(chaveBase + ".tooltip");
                    botao.LongDescription = AutoDimension.Core.Strings.Get(chaveBase + ".longDescription");
                }
                catch (System.Exception) { /* ribbon em estado inesperado — pula esse botão */ }
            }
            foreach (var (painel, chave) in _paineisTraduziveis)
            {
                // A failing panel is skipped, the same way as a failing button.
                try { painel.Title = AutoDimension.Core.Strings.Get(chave); }
                catch (System.Exception) { }
            }
            // Re-aplica o estado "armado/desarmado" do botão da Linha com os novos textos.
            EstadoDoBotaoLinha(_botaoLinhaArmado);
        }

        /// <summary>
        /// Altera a aparência do botão da Linha: armado = "clique pra finalizar" (✓ + textos de
        /// finalizar); desarmado = estado normal (ícone da linha + textos normais).
        /// </summary>
        internal static void EstadoDoBotaoLinha(bool armado)
        {
            // The state is saved before the null check, so AtualizarIdiomaDaRibbon can reapply it
            // even when the button was never created.
            _botaoLinhaArmado = armado;
            if (_botaoLinha == null) return;
            try
            {
                // The armed state uses the keys ending in Finish, e.g.
                // "app.lineButton.labelFinish". The icons are rebuilt on every call, so they also
                // take the current theme colour.
                _botaoLinha.ItemText = AutoDimension.Core.Strings.Get(armado ? "app.lineButton.labelFinish" : "app.lineButton.label");
                _botaoLinha.ToolTip = AutoDimension.Core.Strings.Get(armado ? "app.lineButton.tooltipFinish" : "app.lineButton.tooltip");
                _botaoLinha.LongDescription = AutoDimension.Core.Strings.Get(armado ? "app.lineButton.longDescriptionFinish" : "app.lineButton.longDescription");
                _botaoLinha.LargeImage = armado ? CreateCheckIcon(32) : CreateLineIcon(32);
                _botaoLinha.Image = armado ? CreateCheckIcon(16) : CreateLineIcon(16);
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// This button is not passed to RegistrarBotao, because its texts depend on the armed
        /// state. A language refresh reaches it through EstadoDoBotaoLinha instead of the key-base
        /// list.
        /// </summary>
        private static void AddLineButton(RibbonPanel panel)
        {
            // Linha: os textos deste botão mudam conforme o estado (EstadoDoBotaoLinha).
            var data = new PushButtonData(
                "BrabevoLineDimension",
                AutoDimension.Core.Strings.Get("app.lineButton.label"),
                System.Reflection.Assembly.GetExecutingAssembly().Location,
                typeof(LineDimensionCommand).FullName);

            if (panel.AddItem(data) is PushButton button)
            {
                button.ToolTip = AutoDimension.Core.Strings.Get("app.lineButton.tooltip");
                button.LongDescription = AutoDimension.Core.Strings.Get("app.lineButton.longDescription");
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
                button.LargeImage = CreateLineIcon(32);
                button.Image = CreateLineIcon(16);
                // Keeping this reference lets EstadoDoBotaoLinha change the button later. If
                // AddItem does not yield a PushButton, it stays null and state changes only update
                // _botaoLinhaArmado.
                _botaoLinha = button;
            }
        }

        /// <summary>
        /// Adds the account button, linked to AccountCommand, to the separate account panel and
        /// registers it under "app.accountButton".
        /// </summary>
        private static void AddAccountButton(RibbonPanel panel)
        {
            var data = new PushButtonData(
                "BrabevoAccount",
                AutoDimension.Core.Strings.Get("app.accountButton.label"),
                System.Reflection.Assembly.GetExecutingAssembly().Location,
                typeof(AccountCommand).FullName);

            if (panel.AddItem(data) is PushButton button)
            {
                button.ToolTip = AutoDimension.Core.Strings.Get("app.accountButton.tooltip");
                RegistrarBotao(button, "app.accountButton");
                button.LongDescription = AutoDimension.Core.Strings.Get("app.accountButton.longDescription");
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
                button.LargeImage = CreateAccountIcon(32);
                button.Image = CreateAccountIcon(16);
            }
        }

        // Avatar: cabeça + ombros, no estilo do resto da marca (moldura arredondada, traço na cor do tema).
        private static System.Windows.Media.ImageSource CreateAccountIcon(int size)
        {
            // On the 32 grid the head is centred at (12, 16) with radius 3.2. The shoulder line
            // starts at 15.2, the head's right edge, and runs to 23, with two short drops at x 20
            // and 23.
            double k = size / 32.0;
            // Tracos returns the thicker frame pen and the thinner detail pen, both in the theme
            // colour.
            var (strokeAzul, strokePeq) = Tracos(k);
            var az = IconColor();
            var navyBrush = new System.Windows.Media.SolidColorBrush(az);
            navyBrush.Freeze();

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                Moldura(dc, size, k, strokeAzul);
                double cy = 16 * k;
                dc.DrawEllipse(null, strokePeq, new System.Windows.Point(12 * k, cy), 3.2 * k, 3.2 * k); // cabeça
                dc.DrawLine(strokePeq, new System.Windows.Point(15.2 * k, cy), new System.Windows.Point(23 * k, cy)); // ombros
                dc.DrawLine(strokePeq, new System.Windows.Point(20 * k, cy), new System.Windows.Point(20 * k, cy + 3.4 * k));
                dc.DrawLine(strokePeq, new System.Windows.Point(23 * k, cy), new System.Windows.Point(23 * k, cy + 2.4 * k));
            }
            return Finalizar(dv, size);
        }

        /// <summary>
        /// Adds the preferences button, linked to PreferencesCommand, and registers it under
        /// "app.prefsButton".
        /// </summary>
        private static void AddPrefsButton(RibbonPanel panel)
        {
            var data = new PushButtonData(
                "BrabevoPreferences",
                AutoDimension.Core.Strings.Get("app.prefsButton.label"),
                System.Reflection.Assembly.GetExecutingAssembly().Location,
                typeof(PreferencesCommand).FullName);

            if (panel.AddItem(data) is PushButton button)
            {
                button.ToolTip = AutoDimension.Core.Strings.Get("app.prefsButton.tooltip");
                RegistrarBotao(button, "app.prefsButton");
                button.LongDescription = AutoDimension.Core.Strings.Get("app.prefsButton.longDescription");
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
                button.LargeImage = CreatePrefsIcon(32);
                button.Image = CreatePrefsIcon(16);
            }
        }

        // Preferências: controles deslizantes (sliders) no estilo do resto da marca — moldura arredondada,
        // três faixas com marcador em posições diferentes.
        private static System.Windows.Media.ImageSource CreatePrefsIcon(int size)
        {
            double k = size / 32.0;
            var (strokeAzul, strokePeq) = Tracos(k);
            var az = IconColor();
            var navyBrush = new System.Windows.Media.SolidColorBrush(az);
            navyBrush.Freeze();

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                Moldura(dc, size, k, strokeAzul);
                // The three tracks run from x 10 to 22 at y 12.5, 16 and 19.5. Each knob sits at a
                // fraction of the 12-unit track: 0.32 places the first at 10 + 12 × 0.32 = 13.84
                // at 32 px.
                double xL = 10 * k, xR = 22 * k, r = 2.1 * k;
                double[] ys = { 12.5 * k, 16 * k, 19.5 * k };
                double[] pos = { 0.32, 0.66, 0.46 };
                for (int i = 0; i < ys.Length; i++)
                {
                    dc.DrawLine(strokePeq, new System.Windows.Point(xL, ys[i]), new System.Windows.Point(xR, ys[i]));
                    dc.DrawEllipse(navyBrush, null, new System.Windows.Point(xL + (xR - xL) * pos[i], ys[i]), r, r);
                }
            }
            return Finalizar(dv, size);
        }

        // Ícone "Fachada": moldura arredondada + retângulo (parede) + símbolo de cota acima dele.
        private static System.Windows.Media.ImageSource CreateFacadeIcon(int size)
        {
            // The wall spans x 10–22 and y 16–24. The dimension at y 11.5 runs x 10–22, so it sits
            // just above the wall and is exactly as wide.
            double k = size / 32.0;
            var (strokeAzul, strokePeq) = Tracos(k);

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                Moldura(dc, size, k, strokeAzul);
                // parede — retângulo
                dc.DrawRectangle(null, strokePeq, new System.Windows.Rect(10 * k, 16 * k, 12 * k, 8 * k));
                // cota — linha entre dois traços de extremidade
                SimboloDeCota(dc, strokePeq, k, 11.5 * k, 10 * k, 22 * k);
            }
            return Finalizar(dv, size);
        }

        // Ícone "Linha" — idem à Fachada (parede + símbolo de cota), com a cota cruzando a parede.
        private static System.Windows.Media.ImageSource CreateLineIcon(int size)
        {
            double k = size / 32.0;
            var (strokeAzul, strokePeq) = Tracos(k);

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                Moldura(dc, size, k, strokeAzul);
                // Here the wall spans y 11–22 and the dimension at y 16.5 runs x 8–24, 2 units
                // past each side of the wall, so it crosses it.
                dc.DrawRectangle(null, strokePeq, new System.Windows.Rect(10 * k, 11 * k, 12 * k, 11 * k));  // parede
                SimboloDeCota(dc, strokePeq, k, 16.5 * k, 8 * k, 24 * k);  // cota entre os traços de extremidade
            }
            return Finalizar(dv, size);
        }

        // Check ✓ (p/ o botão Linha armado): navy, sem moldura — o check basta.
        private static System.Windows.Media.ImageSource CreateCheckIcon(int size)
        {
            double k = size / 32.0;
            var navyBrush = new System.Windows.Media.SolidColorBrush(BrabevoNavy);
            navyBrush.Freeze();
            // The width 3.5 × k is 3.5 at 32 px and 1.75 at 16 px, with a floor of 1.5. Round caps
            // let the two strokes meet cleanly at (13, 23).
            var pen = new System.Windows.Media.Pen(navyBrush, System.Math.Max(1.5, 3.5 * k))
            {
                StartLineCap = System.Windows.Media.PenLineCap.Round,
                EndLineCap = System.Windows.Media.PenLineCap.Round
            };
            pen.Freeze();

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new System.Windows.Rect(0, 0, size, size));
                dc.DrawLine(pen, new System.Windows.Point(7 * k, 17 * k), new System.Windows.Point(13 * k, 23 * k));
                dc.DrawLine(pen, new System.Windows.Point(13 * k, 23 * k), new System.Windows.Point(25 * k, 9 * k));
            }
            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(dv);
            rtb.Freeze();
            return rtb;
        }

        private static void AddInspectButton(RibbonPanel panel)
        {
            var data = new PushButtonData(
                "AutoDimensionInspect",
                AutoDimension.Core.Strings.Get("app.inspectButton.label"),
                System.Reflection.Assembly.GetExecutingAssembly().Location,
                typeof(InspectDimensionCommand).FullName);

            if (panel.AddItem(data) is PushButton button)
            {
                button.ToolTip = AutoDimension.Core.Strings.Get("app.inspectButton.tooltip");
                RegistrarBotao(button, "app.inspectButton");
                button.LongDescription = AutoDimension.Core.Strings.Get("app.inspectButton.longDescription");
                button.SetContextualHelp(new ContextualHelp(ContextualHelpType.Url, HelpUrl));
                button.LargeImage = CreateInspectIcon(32);
                button.Image = CreateInspectIcon(16);
            }
        }

        // Ícone do Rastrear: simplificado de propósito p/ não competir com o ícone principal da aba —
        // uma lupa navy (lente + cabo).
        private static System.Windows.Media.ImageSource CreateInspectIcon(int size)
        {
            double k = size / 32.0;
            var navyBrush = new SolidColorBrush(BrabevoNavy);
            navyBrush.Freeze();
            // The stroke is 2 at 32 px and 1 at 16 px, with Math.Max keeping it at least 1.
            var pen = new System.Windows.Media.Pen(navyBrush, System.Math.Max(1, 2 * k));
            pen.Freeze();

            var dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Fundo transparente do tamanho inteiro do ícone.
                dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new Rect(0, 0, size, size));
                // Lente + cabo.
                dc.DrawEllipse(null, pen, new Point(13 * k, 13 * k), 8 * k, 8 * k);
                dc.DrawLine(pen, new Point(19 * k, 19 * k), new Point(28 * k, 28 * k));
            }
            var rtb = new RenderTargetBitmap(size, size, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(dv);
            rtb.Freeze();
            return rtb;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Unhooking the static event and clearing both lists drops the references these static
            // fields hold to the handler and to ribbon items.
            AutoDimension.Core.Strings.IdiomaMudou -= AtualizarIdiomaDaRibbon;
            _botoesTraduziveis.Clear();
            _paineisTraduziveis.Clear();
            return Result.Succeeded;
        }

        /// <summary>
        /// Clears the whole icon to transparent and draws a rounded frame inset by 3.5 units. At 32
        /// px it is a 25 × 25 rect at (3.5, 3.5) with corner radius 6; at 16 px it is 12.5 × 12.5
        /// with radius 3.
        /// </summary>
        private static void Moldura(DrawingContext dc, int size, double e, System.Windows.Media.Pen traco)
        {
            dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new System.Windows.Rect(0, 0, size, size));
            double off = 3.5 * e;
            var borda = new System.Windows.Rect(off, off, size - off * 2, size - off * 2);
            dc.DrawRoundedRectangle(null, traco, borda, 6 * e, 6 * e);
        }

        /// <summary>
        /// Draws two vertical end ticks of half-height 3 × e at esq and dir, joined by a horizontal
        /// line at y. Callers pass y, esq and dir already scaled.
        /// </summary>
        private static void SimboloDeCota(DrawingContext dc, System.Windows.Media.Pen traco, double e, double y, double esq, double dir)
        {
            double tick = 3 * e;
            dc.DrawLine(traco, new System.Windows.Point(esq, y - tick), new System.Windows.Point(esq, y + tick));
            dc.DrawLine(traco, new System.Windows.Point(dir, y - tick), new System.Windows.Point(dir, y + tick));
            dc.DrawLine(traco, new System.Windows.Point(esq, y), new System.Windows.Point(dir, y));
        }

        /// <summary>
        /// Rasterises at 96 DPI so one drawing unit equals one pixel, then freezes the bitmap so it
        /// is read-only and usable across threads.
        /// </summary>
        private static System.Windows.Media.ImageSource Finalizar(System.Windows.Media.DrawingVisual visual, int size)
        {
            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(visual);
            rtb.Freeze();
            return rtb;
        }

        /// <summary>
        /// Returns the frame pen (2.4 × e) and the detail pen (1.8 × e) in the theme colour. At 16
        /// px these are 1.2 and 0.9, and Math.Max raises the second to 1.
        /// </summary>
        private static (System.Windows.Media.Pen, System.Windows.Media.Pen) Tracos(double e)
        {
            var brush = new System.Windows.Media.SolidColorBrush(IconColor());
            brush.Freeze();
            var azul = new System.Windows.Media.Pen(brush, System.Math.Max(1, 2.4 * e)); azul.Freeze();
            var peq = new System.Windows.Media.Pen(brush, System.Math.Max(1, 1.8 * e)); peq.Freeze();
            return (azul, peq);
        }

        // Ícone do botão principal: moldura + símbolo de cota centralizado (cor conforme o tema — IconColor).
        private static System.Windows.Media.ImageSource CreateDimensionIcon(int size)
        {
            double k = size / 32.0;
            var brush = new System.Windows.Media.SolidColorBrush(IconColor());
            brush.Freeze();
            var penAzul = new System.Windows.Media.Pen(brush, System.Math.Max(1, 2.4 * k));
            penAzul.Freeze();
            // The detail pen here is 2.0 × k, thicker than the 1.8 × k detail pen from Tracos used
            // by the other framed icons.
            var penPeq = new System.Windows.Media.Pen(brush, System.Math.Max(1, 2.0 * k));
            penPeq.Freeze();

            var dv = new System.Windows.Media.DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                dc.DrawRectangle(System.Windows.Media.Brushes.Transparent, null, new System.Windows.Rect(0, 0, size, size));
                // At 32 px the frame is inset 3.5, the bar runs from x 10 to 22 at mid 16, and the
                // ticks reach 4 above and below. At 16 px mid is 8, the bar runs 5 to 11 and the
                // ticks reach 2.
                double margin = 3.5 * k;
                var borda = new System.Windows.Rect(margin, margin, size - margin * 2, size - margin * 2);
                dc.DrawRoundedRectangle(null, penAzul, borda, 6 * k, 6 * k);
                double mid = size / 2.0;
                double barLeft = 10 * k, barRight = size - 10 * k, bar = 4 * k;
                dc.DrawLine(penPeq, new System.Windows.Point(barLeft, mid - bar), new System.Windows.Point(barLeft, mid + bar));
                dc.DrawLine(penPeq, new System.Windows.Point(barRight, mid - bar), new System.Windows.Point(barRight, mid + bar));
                dc.DrawLine(penPeq, new System.Windows.Point(barLeft, mid), new System.Windows.Point(barRight, mid));
            }
            var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(size, size, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            rtb.Render(dv);
            rtb.Freeze();
            return rtb;
        }
    }
}
