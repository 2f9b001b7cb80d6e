/*
 * Keeps the add-in's interface language for the process and turns each text key into its
 * Portuguese or English wording. The language starts as Portuguese when the type loads.
 * InitializeDefaultIfUnset may then replace it with a choice saved in a per-user file, with
 * Revit's own language, or with the Windows UI culture when Revit reports Unknown. SetCurrent
 * records an explicit choice, raises IdiomaMudou and writes the choice to that file so later
 * starts read it first. Current, Detectado and _initialized are shared static state, and the first
 * call that reaches a firm decision settles the language. The table is filled with indexer
 * assignments, so a repeated key keeps its last value rather than throwing, and lookups compare
 * keys exactly and case-sensitively.
 */
namespace AutoDimension.Core;

/// <summary>
/// Idioma da interface: portugues (padrao) ou ingles.
/// </summary>
public static class Strings
{

    /// <summary>
    /// Becomes true after a saved-file read, after a known Revit language, or in SetCurrent. Once
    /// it is true, InitializeDefaultIfUnset returns at its first line, so the language stays fixed
    /// for the rest of the process unless SetCurrent runs again. It stays false after the Unknown
    /// branch, so a later call that carries a real Revit language can replace the Windows-based
    /// guess. The field is static, so it lasts as long as the loaded type and does not reset for
    /// each document or command.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Points to the per-user roaming application-data folder with two fixed subfolders under it.
    /// Only SetCurrent creates this folder. InitializeDefaultIfUnset checks for the file directly,
    /// so on a first run with no folder File.Exists returns false and the method falls through to
    /// Revit's language or to Windows.
    /// </summary>
    private static readonly string DataDir = System.IO.Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        "Brabevo", "AutoDimension");

    /// <summary>
    /// Holds a bare two-letter code. SetCurrent writes "en" for English and "pt" for anything else,
    /// with no line break. When read, the text is trimmed and compared to "en" exactly. A file
    /// edited by hand to "EN" or "english" therefore loads as Portuguese.
    /// </summary>
    private static readonly string LanguageFile = System.IO.Path.Combine(
        DataDir, "language.txt");

    /// <summary>
    /// Idioma efetivo. Portugues ao carregar o pacote: nao depende do
    /// Revit ter chegado nem do arquivo ter sido lido.
    /// </summary>
    public static AppLanguage Current { get; private set; } = AppLanguage.Portuguese;

    // Como a escolha foi tomada: arquivo salvo, Revit ou Windows.
    public static string Detectado { get; private set; } = "padrão";

    /// <summary>
    /// Indica se a interface do Windows esta em portugues.
    /// </summary>
    private static bool SistemaEmPortugues()
    {
        // The culture lookup sits inside a try so that a failure while reading the UI culture
        // returns false. The caller turns false into English, so initialization goes on instead of
        // stopping on the exception.
        try
        {
            // Compares only the two-letter ISO part and ignores case. Any Portuguese UI culture
            // counts, for example pt-BR and pt-PT, since both give "pt". A culture such as en-US
            // gives "en", and the method returns false.
            return System.Globalization.CultureInfo.CurrentUICulture
                .TwoLetterISOLanguageName.Equals("pt", System.StringComparison.OrdinalIgnoreCase);
        }
        catch (System.Exception) { return false; }
    }

    /// <summary>
    /// Avisa quando o idioma muda na sessao.
    /// </summary>
    public static event System.Action? IdiomaMudou;

    /// <summary>
    /// Escolhe o idioma a partir do Revit, se ainda nao foi escolhido.
    /// Uma escolha salva pelo usuario tem precedencia. Idioma desconhecido
    /// segue o Windows so nesta sessao, sem travar a escolha.
    /// </summary>
    public static void InitializeDefaultIfUnset(Autodesk.Revit.ApplicationServices.LanguageType revitLanguage)
    {
        // This guard stops the method from changing anything once a decision has been made.
        // Example: on the first call Revit reports Unknown, so the Windows choice is applied and
        // the flag stays false. The second call carries a known non-Portuguese language, passes
        // this guard and switches Current to English. A third call with Brazilian_Portuguese
        // returns here and changes nothing.
        if (_initialized) return;

        // Escolha salva pelo usuario vale mais que o idioma do Revit.
        if (System.IO.File.Exists(LanguageFile))
        {
            // Whitespace and any trailing newline are trimmed, so a file containing "en\r\n" still
            // reads as English. No try surrounds the read. An exception from File.ReadAllText goes
            // to the caller of InitializeDefaultIfUnset and leaves Current, Detectado and the flag
            // as they were.
            var salvo = System.IO.File.ReadAllText(LanguageFile).Trim();
            // Only the exact string "en" selects English. Any other content selects Portuguese,
            // including an empty file, "pt" or a misspelled code. This matches the two values
            // SetCurrent writes.
            Current = salvo == "en" ? AppLanguage.English : AppLanguage.Portuguese;
            // Setting the flag here makes the saved choice outrank Revit's language for the whole
            // session. Every later call stops at the guard, whatever language Revit passes.
            _initialized = true;
            // Detectado gets "salvo: " plus a code taken from Current, not the raw file text. A
            // file holding unrecognized content is therefore reported as "pt", the language
            // actually applied.
            Detectado = "salvo: " + (Current == AppLanguage.English ? "en" : "pt");
            return;
        }

        // Revit nao informou o idioma: segue o Windows, sem marcar como
        // inicializado, para a proxima chamada tentar de novo.
        if (revitLanguage == Autodesk.Revit.ApplicationServices.LanguageType.Unknown)
        {
            // Windows decides only for this call. The result is Portuguese when the UI culture's
            // two-letter name is "pt", and English otherwise, including when SistemaEmPortugues
            // catches an exception and returns false.
            Current = SistemaEmPortugues() ? AppLanguage.Portuguese : AppLanguage.English;
            // The appended name, such as "pt-BR", comes from a second read of CurrentUICulture,
            // made outside the try in SistemaEmPortugues. Like the other Detectado values, this
            // label is written in Portuguese whichever language Current holds.
            Detectado = "Revit não informou; Windows: "
                      + System.Globalization.CultureInfo.CurrentUICulture.Name;
            return;
        }

        // From here on, Revit's reported language counts as final for the session. Only a later
        // SetCurrent can override it within this process.
        _initialized = true;
        // Only Brazilian_Portuguese maps to Portuguese, and every other known LanguageType value
        // maps to English. Example: Revit running in any other non-Unknown language sets Current
        // to English, even though the type started out as Portuguese.
        Current = (revitLanguage == Autodesk.Revit.ApplicationServices.LanguageType.Brazilian_Portuguese)
            ? AppLanguage.Portuguese : AppLanguage.English;
        // ToString gives the enum member's name. With Brazilian_Portuguese, for example, Detectado
        // reads "Revit: Brazilian_Portuguese", which tells whoever reads it which branch chose the
        // language.
        Detectado = "Revit: " + revitLanguage.ToString();
    }

    /// <summary>
    /// Escolha explicita do usuario. Fica gravada e tem precedencia sobre o
    /// idioma do Revit nas proximas aberturas.
    /// </summary>
    public static void SetCurrent(AppLanguage language)
    {
        // Current is assigned before IdiomaMudou fires, so a handler that calls Get during the
        // event already gets text in the new language. Nothing checks whether the language
        // actually changed. Choosing the language already in use still notifies subscribers and
        // rewrites the file.
        Current = language;
        // Setting the flag makes any later InitializeDefaultIfUnset call in this process return at
        // its guard. Revit's language cannot undo the user's choice in this session, whether or
        // not the file is written below.
        _initialized = true;
        // A fixed label replaces Detectado, so after this call nothing records whether the earlier
        // language came from the saved file, Revit or Windows.
        Detectado = "escolhido pelo usuario";

        // The null-conditional invoke does nothing when no handler is subscribed. With several
        // subscribers, the multicast Invoke runs them in order and stops at the first one that
        // throws. The catch swallows that exception, so the handlers after it miss this change,
        // but the method still goes on to save the choice below.
        try { IdiomaMudou?.Invoke(); }
        catch (System.Exception) { /* um observador falho nao pode impedir o idioma de ser gravado */ }

        // CreateDirectory builds the whole path, including any missing intermediate folders, and
        // does nothing if the path already exists. This ensures the write below finds its folder
        // on a first run.
        System.IO.Directory.CreateDirectory(DataDir);
        // WriteAllText replaces any earlier content, leaving a file that holds exactly "en" or
        // "pt" for InitializeDefaultIfUnset to read on later starts. Neither this line nor the
        // directory creation is inside a try. If either fails, the exception reaches the caller
        // after Current, the flag and the event have already taken effect in memory, so the choice
        // holds for this session but is not saved for the next start.
        System.IO.File.WriteAllText(LanguageFile, language == AppLanguage.English ? "en" : "pt");
    }

    /// <summary>
    /// Texto por chave. Chave desconhecida devolve a propria chave: assim
    /// um erro obvio na tela em vez de uma excecao que derruba o comando.
    /// </summary>
    public static string Get(string key) =>
        Table.TryGetValue(key, out var pair)
            ? (Current == AppLanguage.English ? pair.En : pair.Pt)
            : key;

    /// <summary>
    /// Gets the template through Get(key), so it follows Current (pair.En for English, pair.Pt
    /// otherwise) and falls back to the key itself when the key is missing. The placeholders are
    /// then filled using CurrentCulture, so numbers follow the Windows regional format, not the
    /// chosen AppLanguage. Example: Get("summary.mainInstruction", 3, 5) in English gives "3 of 5
    /// dimensions created". A template with more placeholders than arguments makes string.Format
    /// throw FormatException, for example "msg.facade.done" given only two values. An unknown key
    /// contains no braces, so any arguments passed with it are ignored.
    /// </summary>
    public static string Get(string key, params object[] args) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture, Get(key), args);

    // Cada chave: texto em portugues e texto em ingles.
    private static readonly System.Collections.Generic.Dictionary<string, (string Pt, string En)> Table = new()
    {
        // --- Addin panel ---
        ["app.panelName"]             = ("Automático", "Automatic"),
        ["app.panelName.pair"]        = ("Por partes", "In parts"),
        ["app.mainButton.label"]      = ("Cotar planta", "Dimension plan"),
        ["settings.checkColumns.label"]   = ("Pilares", "Columns"),
        ["settings.checkColumns.tooltip"]   = ("Pilares sobre a parede, em fiada própria entre as paredes e os eixos.",
             "Columns along the wall, on their own row between walls and grids."),
        ["settings.radioColumnFaces.label"]   = ("Faces",   "Faces"),
        ["settings.radioColumnFaces.tooltip"]   = ("Uma marca em cada face: a largura do pilar vira um trecho.",
             "One mark on each face: the column width becomes a segment."),
        ["settings.radioColumnAxes.label"]   = ("Eixos",   "Centerlines"),
        ["settings.radioColumnAxes.tooltip"]   = ("Uma marca só, no eixo do pilar.",
             "A single mark, on the column centerline."),
        ["app.facadeButton.label"]    = ("Cotar fachada", "Dimension facade"),
        ["app.facadeButton.tooltip"]  = ("Cota só as paredes externas da seleção, em cadeia por fachada.",
             "Dimensions only the exterior walls of the selection, chained by facade."),
        ["app.facadeButton.longDescription"] = (
            "Selecione um conjunto de paredes e clique. As externas viram linhas de cota "
            + "por fachada, com as interseções e as aberturas. As internas do conjunto "
            + "não são cotadas aqui: elas entram só no cálculo de agrupamento, porque é "
            + "por dentro que uma fachada se liga a outra.",
            "Select a set of walls and click. The exterior ones become facade dimension "
            + "chains, with intersections and openings. The interior walls in the selection "
            + "are not dimensioned here: they only feed the grouping calculation, because a "
            + "facade connects to the next one from the inside."),
        ["app.lineButton.label"]      = ("Traçar cota",   "Draw dimension"),
        ["app.prefsButton.label"]     = ("Preferências",  "Preferences"),

        // --- Conta ---
        ["app.panelName.account"]  = ("Conta", "Account"),
        ["app.accountButton.label"] = ("Minha conta", "My account"),
        ["app.accountButton.tooltip"]     = ("Chave ativa, assinatura e troca de conta.",
            "Active key, subscription and switching accounts."),
        ["app.accountButton.longDescription"] = ("Mostra a chave em uso neste computador e leva ao painel da conta no site, onde "
            + "ficam a data de renovação, o cartão e as faturas. Também é daqui que se desconecta este computador para usar a licença em outro.",
            "Shows the key in use on this computer and opens the account panel on the site, where the renewal date, card and "
            + "invoices live. It is also where you disconnect this computer to use the licence on another one."),
        ["account.manage"]         = ("Gerenciar assinatura", "Manage subscription"),
        ["account.manageHint"]     = ("A data de renovação, o cartão e as faturas ficam no painel da conta, em suporte.example/conta.", "The renewal date, card and invoices are on the account panel, at suporte.example/conta."),
        ["settings.privacy"]      = ("Politica de privacidade", "Privacy policy"),
        ["account.site"]      = ("Site da Brabevo", "Brabevo website"),
        ["account.support"]     = ("Suporte", "Support"),
        ["account.close"]        = ("Fechar", "Close"),
        ["account.noKey"]   = ("nenhuma chave neste computador", "no key on this computer"),
        ["app.prefsButton.tooltip"]   = ("Escolhe o que os botões deste painel vão cotar.",
             "Chooses what the buttons on this panel will dimension."),
        ["app.prefsButton.longDescription"] = (
            "Interseções de parede, portas e janelas, eixos. "
            + "A escolha vale para Cotar fachada e Traçar cota, e fica guardada até você mudar.",
            "Wall intersections, doors and windows, grids. The choice applies to "
            + "Dimension facade and Draw dimension, and is kept until you change it."),
        ["prefs.intro"]    = ("O que cotar nos botões deste painel:",
                              "What to dimension with the buttons on this panel:"),
        ["prefs.language"] = ("Idioma:", "Language:"),
        ["prefs.language.pt"] = ("Português", "Portuguese"),
        ["prefs.language.en"] = ("Inglês", "English"),
        ["prefs.language.note"] = ("Os nomes dos botões na aba só mudam ao reabrir o Revit.",
            "Button names on the tab only change when Revit is reopened."),
        ["prefs.ok"]      = ("Salvar", "Save"),
        ["prefs.cancel"]  = ("Cancelar", "Cancel"),
        ["app.lineButton.labelFinish"]    = ("Concluir", "Finish"),
        ["app.lineButton.tooltipFinish"]  = ("Converte em cotas as linhas que você traçou e apaga os traços.",
             "Turns the lines you drew into dimensions and erases the strokes."),
        ["app.lineButton.longDescriptionFinish"] =
            ("A sessão está aberta e o Revit está com o lápis. Trace quantas linhas quiser "
             + "sobre as paredes realçadas; cada uma vira uma cadeia de cotas medindo tudo "
             + "que ela atravessa, paredes externas incluídas. Clique aqui quando terminar: "
             + "as cotas são criadas e os traços apagados.",
             "The session is open and Revit has the pencil. Draw as many lines as you "
             + "like over the highlighted walls; each becomes a dimension chain "
             + "measuring whatever it crosses, exterior walls included. Click here "
             + "when you are done: the dimensions are created and the strokes erased."),
        ["msg.line.dontShowAgain"] = ("Não mostrar novamente nesta sessão",
             "Do not show again in this session"),
        ["app.lineButton.tooltip"]    = ("Você traça as linhas com a ferramenta do Revit; cada uma vira uma cadeia de cotas.",
             "You draw the lines with the Revit tool; each becomes a dimension chain."),
        ["app.lineButton.longDescription"] =
            ("Continua o botão Fachada: reaproveita o mesmo conjunto e põe as internas dele "
             + "em evidência. O primeiro clique abre a ferramenta de linha do Revit, com a "
             + "borracha elástica dela; trace quantas linhas quiser, na horizontal ou na "
             + "vertical. O segundo clique converte cada traço numa cadeia de cotas medindo "
             + "tudo que ele atravessa, paredes externas incluídas, e apaga os traços.",
             "Continues the Facade button: reuses the same set and highlights its interior "
             + "walls. The first click opens the Revit line tool, with its rubber band; "
             + "draw as many lines as you like, horizontal or vertical. The second click "
             + "turns each stroke into a dimension chain measuring whatever it crosses, "
             + "exterior walls included, and erases the strokes."),
        ["pickPrompt.facadeWalls"]        = ("Selecione as paredes e confirme para cotar a fachada",
                                             "Select the walls and confirm to dimension the facade"),
        ["pickPrompt.lineWalls"]          = ("Selecione o conjunto de paredes e confirme",
                                             "Select the set of walls and confirm"),
        ["pickPrompt.lineStart"]          = ("Início da linha de cota (Esc para encerrar)",
                                             "Dimension line start (Esc to finish)"),
        ["pickPrompt.lineEnd"]            = ("Fim da linha de cota (Esc para cancelar esta linha)",
                                             "Dimension line end (Esc to cancel this line)"),
        ["msg.facade.noExterior"]         = ("Nenhuma parede externa na seleção. Selecione também o contorno do edifício.",
                                             "No exterior wall in the selection. Include the building outline as well."),
        ["msg.facade.done"]               = ("{0} linha(s) de cota criada(s) em {1} parede(s) externa(s).\n{2} parede(s) interna(s) entraram como contexto do agrupamento.",
                                             "{0} dimension line(s) created on {1} exterior wall(s).\n{2} interior wall(s) were used as grouping context."),
        ["msg.line.armed"]                = ("Trace as linhas de cota com a ferramenta de linha do Revit, que já abriu.\n\n"
                                             + "Quantas quiser, na horizontal ou na vertical. Depois clique em Concluir para converter tudo em cotas.\n\n"
                                             + "Prefere pelo teclado? Ver > Interface do usuário > Atalhos de teclado, busque por Brabevo e atribua uma combinação ao comando Linha.",
                                             "Draw the dimension lines with the Revit line tool, now open.\n\n"
                                             + "As many as you like, horizontal or vertical. Then click Finish to turn them all into dimensions.\n\n"
                                             + "Prefer the keyboard? View > User Interface > Keyboard Shortcuts, search for Brabevo and assign a combination to the Line command."),
        ["msg.line.nothingDrawn"]         = ("Nenhuma linha foi traçada, então não há o que cotar.",
                                             "No line was drawn, so there is nothing to dimension."),
        ["msg.line.noInterior"]           = ("Nenhuma parede interna na seleção. Selecione também as divisórias internas.",
                                             "No interior wall in the selection. Include the internal partitions as well."),
        ["msg.line.done"]                 = ("{0} linha(s) de cota criada(s) de {1} tracada(s), sobre {2} parede(s) do conjunto.",
                                             "{0} dimension line(s) created out of {1} drawn, over {2} wall(s) in the set."),
        ["app.mainButton.tooltip"]    = ("Gera as cotas das paredes da vista ativa.",
                                         "Generates dimensions for the walls in the active view."),
        ["app.mainButton.longDescription"] = ("Cota todas as paredes visíveis na vista. Se houver paredes selecionadas, cota apenas elas. "
            + "As opções abrem antes de aplicar.",
            "Dimensions all walls visible in the view. If walls are selected, dimensions only those. Options open before applying."),
        ["app.inspectButton.label"]   = ("Inspecionar\ncota", "Inspect\ndimension"),
        ["app.inspectButton.tooltip"] = ("Mostra como uma cota existente referencia os elementos.",
                                         "Shows how an existing dimension references the elements."),
        ["app.inspectButton.longDescription"] =
            ("Diagnóstico, somente leitura. Selecione uma cota e veja o tipo e a "
             + "representação estável de cada referência.",
             "Read-only diagnostic. Select a dimension and see the type and stable "
             + "representation of each reference."),

        // --- Backup warning ---
        ["backup.mainInstruction"]    = ("Este comando altera o modelo", "This command changes the model"),
        ["backup.mainContent"]        = ("Serão criadas cotas. Se a opção estiver marcada, cotas anteriores geradas por este plugin serão substituídas. Cotas feitas à mão nunca são tocadas.\n\n"
            + "Tudo é desfeito com Ctrl+Z. Ainda assim, salve o projeto antes de rodar pela primeira vez.\n\n"
            + "Este aviso aparece uma vez por sessão.",
            "Dimensions will be created. If the option is checked, previous dimensions generated by this plugin will be replaced. Hand-made dimensions are never touched.\n\n"
            + "Everything can be undone with Ctrl+Z. Still, save the project before running it for the first time.\n\n"
            + "This warning appears once per session."),
        ["pickPrompt.walls"]          = ("Selecione as paredes (Enter confirma, Esc cancela)",
                                         "Select the walls (Enter confirms, Esc cancels)"),
        ["diagnostic.manualSelection"]= ("seleção manual: sem recorte por nível.",
                                         "manual selection: no level clipping."),
        ["diagnostic.classification"] = (" Classificação: {0} externas, {1} internas.",
                                         " Classification: {0} exterior, {1} interior."),
        ["scope.selection"]= ("seleção",      "selection"),
        ["scope.level"]    = ("nível da vista", "view level"),
        ["scope.activeView"] = ("vista ativa", "active view"),
        ["filter.exteriorSuffix"] = (", somente externas", ", exterior only"),
        ["filter.interiorSuffix"] = (", somente internas", ", interior only"),
        ["error.noWallsFound"]        = ("Nenhuma parede encontrada para o escopo escolhido.",
                                         "No walls found for the chosen scope."),
        ["error.wallsNotNative"]      = ("Encontrei {0} elemento(s) na categoria Paredes, mas nenhum e parede nativa do Revit.\n\n"
            + "Isso acontece com modelos importados de IFC, que chegam como geometria generica ou "
            + "componente in loco. O AutoDimension precisa de paredes modeladas no Revit para ancorar a cota.",
            "Found {0} element(s) in the Walls category, but none is a native Revit wall.\n\n"
            + "This happens with models imported from IFC, which arrive as generic geometry or "
            + "in-place components. AutoDimension needs walls modeled in Revit to anchor dimensions."),
        ["error.wallsInLink"]         = ("Nao ha paredes neste arquivo, mas ha {0} modelo(s) vinculado(s) nesta vista.\n\n"
            + "O AutoDimension ainda nao le elementos de vinculos. Se for um IFC, abra pelo Revit "
            + "(Arquivo > Abrir > IFC) em vez de vincular: as paredes viram nativas e a cotagem funciona.",
            "There are no walls in this file, but there are {0} linked model(s) in this view.\n\n"
            + "AutoDimension does not read elements from links yet. If it is an IFC, open it in Revit "
            + "(File > Open > IFC) instead of linking: the walls become native and dimensioning works."),
        ["summary.mainInstruction"]   = ("{0} de {1} cotas criadas", "{0} of {1} dimensions created"),
        ["summary.scope"]             = ("Escopo: {0}.", "Scope: {0}."),
        ["summary.runs.one"]          = (" 1 fachada processada em cadeia.", " 1 facade processed as a chain."),
        ["summary.runs.many"]         = (" {0} fachadas processadas em cadeia.", " {0} facades processed as a chain."),
        ["summary.deleted.zero"]      = (" Nenhuma cota anterior do plugin foi encontrada para substituir.",
                                         " No previous dimension from the plugin was found to replace."),
        ["summary.deleted.one"]       = (" 1 cota anterior do plugin foi substituída.",
                                         " 1 previous dimension from the plugin was replaced."),
        ["summary.deleted.many"]      = (" {0} cotas anteriores do plugin foram substituídas.",
                                         " {0} previous dimensions from the plugin were replaced."),
        ["summary.skipped.one"]       = (" 1 parede ignorada por já ter cota.", " 1 wall skipped because it already had a dimension."),
        ["summary.skipped.many"]      = (" {0} paredes ignoradas por já terem cota.", " {0} walls skipped because they already had dimensions."),
        ["summary.partial.one"]       = (" 1 cota saiu incompleta (o Revit recusou parte das referências).",
                                         " 1 dimension came out incomplete (Revit rejected part of the references)."),
        ["summary.partial.many"]      = (" {0} cotas saíram incompletas (o Revit recusou parte das referências).",
                                         " {0} dimensions came out incomplete (Revit rejected part of the references)."),
        ["summary.modesUsed"]         = ("Modos usados: ", "Modes used: "),
        ["summary.replacement"]       = ("Substituição: ", "Replacement: "),
        ["summary.failuresOverflow"]  = ("(+{0} outras)", "(+{0} others)"),
        ["summary.failuresNote"]      = (" {0} não geraram cota. Veja os detalhes.",
                                         " {0} did not generate a dimension. See details."),

        // --- Copiar relatório ---
        ["summary.copyButton.label"]       = ("Copiar relatório", "Copy report"),
        ["summary.copyButton.description"] = ("Copia todo o diagnóstico para a área de transferência, para colar num e-mail de suporte.",
                                              "Copies the whole diagnostic to the clipboard, to paste into a support email."),

        // Relatório copiado, em texto puro.
        ["report.header"]         = ("=== Brabevo AutoDimension: relatório ===",
                                     "=== Brabevo AutoDimension: report ==="),
        ["report.pluginVersion"]  = ("Versão do plugin: ", "Plugin version: "),
        ["report.date"]           = ("Data: ",              "Date: "),
        ["report.mode"]           = ("Modo: ",              "Mode: "),
        ["report.mode.facade"]    = ("consolidar por fachada", "consolidate by facade"),
        ["report.mode.perWall"]   = ("uma cota por parede",    "one dimension per wall"),
        ["report.scope"]          = ("Escopo: ",            "Scope: "),
        ["report.created"]        = ("Criadas: {0} de {1}", "Created: {0} of {1}"),
        ["report.facades"]        = ("Fachadas: {0}",       "Facades: {0}"),
        ["report.replaced"]       = ("Substituídas: {0}",   "Replaced: {0}"),
        ["report.skipped"]        = ("Ignoradas (já cotadas): {0}", "Skipped (already dimensioned): {0}"),
        ["report.partial"]        = ("Parciais: {0}",       "Partial: {0}"),
        ["report.modesUsed"]      = ("Modos usados: {0}",   "Modes used: {0}"),
        ["report.replacement"]    = ("Substituição: {0}",   "Replacement: {0}"),
        ["report.failuresHeader"] = ("--- Falhas ({0}) ---", "--- Failures ({0}) ---"),

        // --- Inspect ---
        ["pickPrompt.dimension"]      = ("Selecione uma cota para inspecionar", "Select a dimension to inspect"),
        ["error.notADimension"]       = ("O elemento selecionado não é uma cota.", "The selected element is not a dimension."),
        ["inspect.dimType"]           = ("Tipo de cota: {0}",           "Dimension type: {0}"),
        ["fallback.noType"]           = ("(sem tipo)",                  "(no type)"),
        ["inspect.styleType"]         = ("StyleType: {0}",              "StyleType: {0}"),
        ["inspect.segments"]          = ("Segmentos: {0}",              "Segments: {0}"),
        ["inspect.references"]        = ("Referências: {0}",            "References: {0}"),
        ["inspect.refSeparator"]      = ("--- {0} ---",                 "--- {0} ---"),
        ["inspect.element"]           = ("Elemento: {0} [{1}]",         "Element: {0} [{1}]"),
        ["fallback.null"]             = ("(nulo)",                      "(null)"),
        ["inspect.category"]          = ("Categoria: {0}",              "Category: {0}"),
        ["fallback.noCategory"]       = ("(sem categoria)",             "(no category)"),
        ["inspect.refType"]           = ("Tipo de referência: {0}",     "Reference type: {0}"),
        ["inspect.stableRep"]         = ("Representação estável: {0}",  "Stable representation: {0}"),
        ["inspect.dialogTitle"]       = ("Inspecionar cota",            "Inspect dimension"),
        ["inspect.mainInstruction"]   = ("{0} referências nesta cota",  "{0} references in this dimension"),
        ["inspect.mainContent"]       = ("Detalhes abaixo. Somente leitura, nada foi alterado.",
                                         "Details below. Read-only, nothing was changed."),
        ["fallback.unreadable"]       = ("(ilegível)",                  "(unreadable)"),
        ["fallback.error"]            = ("(erro: {0})",                 "(error: {0})"),

        // --- Level band diagnostic ---
        ["levelBand.unbounded"]       = ("faixa do nível: não foi possível ler o View Range. Sem recorte vertical.",
                                         "level range: could not read the View Range. No vertical clipping."),
        ["levelBand.unlimited"]       = ("sem limite", "unlimited"),
        ["levelBand.range"]           = ("faixa do nível: {0} até {1}.", "level range: {0} to {1}."),

        // --- Failure formatting ---
        ["failure.wallSimple"]        = ("Parede Id {0}: {1}", "Wall Id {0}: {1}"),
        ["failure.wallProblem"]       = ("Parede Id {0}: {1} Referências usadas: {2}.",
                                         "Wall Id {0}: {1} References used: {2}."),
        ["failure.labeledProblem"]    = ("{0}: {1} Referências usadas: {2}.", "{0}: {1} References used: {2}."),
        ["fallback.none"]             = ("(nenhuma)", "(none)"),

        // --- Run label ---
        ["run.single"]                = ("Fachada (parede Id {0})",          "Facade (wall Id {0})"),
        ["run.multiple"]              = ("Fachada ({0} paredes, Id inicial {1})",
                                         "Facade ({0} walls, starting Id {1})"),
        ["failure.runPrefix"]         = ("{0}: {1}", "{0}: {1}"),

        // --- Problem descriptions ---
        ["problem.noDimension"]       = ("o Revit não retornou cota.", "Revit did not return a dimension."),
        ["problem.discarded"]         = ("cota descartada pelo Revit na regeneração (as referências não sustentam uma cota).",
                                         "dimension discarded by Revit during regeneration (the references do not sustain a dimension)."),
        ["problem.noValue"]           = ("cota sem valor calculável.", "dimension with no calculable value."),
        ["problem.zeroValue"]         = ("cota com valor 0 (as duas referências caíram no mesmo plano).",
                                         "dimension with value 0 (both references fell on the same plane)."),
        ["problem.notParallel"]       = ("as referências não ficaram paralelas (parede curva ou vizinha em ângulo): cota descartada",
                                         "references did not stay parallel (curved wall, or neighbor at an angle): dimension discarded"),

        // --- License status & errors ---
        ["license.active"]            = ("Licença ativa.", "Active license."),
        ["license.notFound"]          = ("Chave de licença não encontrada.", "License key not found."),
        ["license.inactive"]          = ("Assinatura inativa.", "Inactive subscription."),
        ["license.offline"]           = ("Licença válida (verificada offline, a partir do último acesso online).",
                                         "Valid license (verified offline, based on the last online access)."),
        ["license.networkError"]      = ("Sem conexão com o servidor de licenças e nenhuma licença válida salva neste dispositivo.",
                                         "No connection to the license server and no valid license saved on this device."),

        // --- SettingsWindow ---
        ["settings.windowTitle"]      = ("Cotar paredes", "Dimension walls"),
        ["settings.button.run"]       = ("Cotar", "Dimension"),
        ["settings.button.cancel"]    = ("Cancelar", "Cancel"),
        ["settings.mode.facade.label"]   = ("Consolidar por fachada", "Consolidate by facade"),
        ["settings.mode.facade.tooltip"] = ("Paredes externas alinhadas formam uma fileira e viram uma cadeia de até 3 níveis (aberturas / paredes / total), afastados progressivamente. Paredes internas continuam recebendo uma cota cada.",
                                            "Aligned exterior walls form a row and become a chain of up to 3 tiers (openings / walls / total), progressively offset. Interior walls still get one dimension each."),
        ["settings.mode.facade.hint"]    = ("Recomendado para documentar uma planta inteira.", "Recommended for documenting a whole floor plan."),
        ["settings.mode.perWall.label"]  = ("Uma cota por parede", "One dimension per wall"),
        ["settings.mode.perWall.tooltip"]= ("Comportamento original: cada parede recebe sua própria linha de cota, sem agrupar em fachadas.",
                                            "Original behavior: each wall gets its own dimension line, without grouping into facades."),
        ["settings.mode.perWall.hint"]   = ("Para cotar rapidamente uma seleção pequena e específica.", "For quickly dimensioning a small, specific selection."),
        ["settings.group.mode"]          = ("Modo de cotagem", "Dimensioning mode"),
        ["settings.group.what"]          = ("O que cotar", "What to dimension"),
        ["settings.label.wallsOf"]       = ("Paredes de", "Walls from"),
        ["settings.scope.tooltip"]       = ("Vista ativa respeita recorte, filtros e elementos ocultos. Nível da vista ignora tudo isso e pega o pavimento inteiro.",
                                            "Active view respects clipping, filters and hidden elements. View level ignores all that and takes the whole floor."),
        ["settings.label.include"]       = ("Incluir", "Include"),
        ["settings.filterHint"]          = ("Externa/interna exige um conjunto definido: selecione as paredes ou marque a construção principal.",
                                            "Exterior/interior requires a defined set: select the walls or check main building only."),
        ["settings.label.ignoreBelow"]   = ("Ignorar abaixo de", "Ignore below"),
        ["settings.checkMainBlock.label"]   = ("Somente a construção principal", "Main building only"),
        ["settings.checkMainBlock.tooltip"]   = ("Usa só o maior conjunto de paredes que se tocam. Ignora muro de divisa, edícula e construções soltas.",
                                                 "Uses only the largest set of touching walls. Ignores boundary walls, sheds and detached structures."),
        ["settings.button.pick"]         = ("Selecionar no modelo…", "Select in model…"),
        ["settings.group.references"]    = ("Selecionar referências", "Select references"),
        ["settings.checkOpenings.label"]    = ("Aberturas", "Openings"),
        ["settings.checkOpenings.tooltip"]    = ("Portas, janelas e vãos hospedados na parede.", "Doors, windows and openings hosted in the wall."),
        ["settings.radioCenters.label"]    = ("Centros", "Centers"),
        ["settings.radioCenters.tooltip"]    = ("Uma marca no eixo do vão.", "One mark on the opening's axis."),
        ["settings.radioWidths.label"]    = ("Larguras", "Widths"),
        ["settings.radioWidths.tooltip"]    = ("Uma marca em cada ombreira: a largura do vão vira um trecho.",
             "One mark on each jamb: the opening's width becomes a segment."),
        ["settings.checkIntersections.label"]   = ("Paredes que efetuam a intersecção", "Intersecting walls"),
        ["settings.checkIntersections.tooltip"]   = ("Quebra a cota onde outra parede encosta.", "Breaks the dimension where another wall touches."),
        ["settings.checkGrids.label"]   = ("Eixos que efetuam a intersecção", "Intersecting grids"),
        ["settings.checkGrids.tooltip"]   = ("Fiada própria para os eixos, entre as paredes e a cota geral.", "A row of its own for grids, between the walls and the overall dimension."),
        ["settings.checkArcLengths.label"]   = ("Comprimento de arco", "Arc length"),
        ["settings.checkArcLengths.tooltip"]   = ("Paredes curvas: comprimento do arco entre as paredes que chegam nele.",
             "Curved walls: length of the arc between the walls that meet it."),
        ["settings.checkRadii.label"]   = ("Raios", "Radii"),
        ["settings.checkRadii.tooltip"]   = ("Paredes curvas: raio. Também cota o arco que não tem paredes suficientes para o comprimento.",
             "Curved walls: radius. Also used for an arc that has too few walls meeting it for a length."),
        ["settings.checkChords.label"]   = ("Cotas de corda", "Chord dimensions"),
        ["settings.checkChords.tooltip"]   = ("Paredes curvas: distância em linha reta entre paredes que tocam o arco, nos trechos sem comprimento de arco.",
             "Curved walls: straight-line distance between walls that meet the arc, for stretches without an arc length."),
        ["settings.checkOrphans.label"]   = ("Paredes sem cota", "Walls without a dimension"),
        ["settings.checkOrphans.tooltip"]   = ("Parede reta que ficou sem cota ao longo do próprio comprimento (por exemplo, uma divisória fora do esquadro) ganha uma cota de canto a canto.",
             "A straight wall left without a dimension along its own length (for example, a partition out of square) gets a corner-to-corner dimension."),
        ["settings.checkAngles.label"]   = ("Ângulos nos encontros oblíquos", "Angles at oblique joints"),
        ["settings.checkAngles.tooltip"]   = ("Mostra o ângulo onde duas paredes se encontram fora do esquadro, que a cota linear não alcança.",
             "Shows the angle where two walls meet out of square, which a linear dimension cannot reach."),
        ["settings.group.preference"]    = ("Preferência", "Preference"),
        ["settings.radioWallCenterline.label"]    = ("Linhas c. parede", "Wall centerlines"),
        ["settings.radioWallCenterline.tooltip"]    = ("Experimental: em canto onde a parede não tem topo próprio (unida a outra), a marca é emprestada do eixo da parede vizinha. Se a vizinha tiver espessura diferente em cada canto, o comprimento pode sair inconsistente. Já foi confirmado num retângulo simples medindo diferente nos dois lados opostos. Confira o resultado antes de usar em prancha final.",
             "Experimental: at a corner where the wall has no top of its own (joined to another), the mark is borrowed from the neighboring wall's axis. If the neighbor has different thickness at each corner, the length can come out inconsistent. It was already confirmed on a simple rectangle measuring differently on opposite sides. Check the result before using it on a final sheet."),
        ["settings.radioWallFaces.label"]  = ("Faces da parede", "Wall faces"),
        ["settings.radioWallFaces.tooltip"]  = ("Marca as duas faces. A espessura vira um trecho próprio da cota.",
             "Marks both faces. The thickness becomes its own dimension segment."),
        ["settings.radioCoreCenter.label"]   = ("Centro do núcleo", "Core center"),
        ["settings.radioCoreCenter.tooltip"]   = ("Experimental: o índice da referência de núcleo muda conforme o número de camadas da parede. Confirmado funcionando em parede de camada única; em parede composta (revestimento + estrutura) pode marcar o plano errado sem aviso. Confira o resultado antes de usar em prancha final.",
             "Experimental: the core reference index changes depending on the number of wall layers. Confirmed working on single-layer walls; on composite walls (finish + structure) it may mark the wrong plane with no warning. Check the result before using it on a final sheet."),
        ["settings.radioCoreFaces.label"]  = ("Faces do núcleo", "Core faces"),
        ["settings.radioCoreFaces.tooltip"]= ("Experimental: mesmo motivo do Centro do núcleo, um índice de plano que muda com o número de camadas da parede. Confira o resultado antes de usar em prancha final.",
             "Experimental: same reason as Core center, where the plane index changes with the number of wall layers. Check the result before using it on a final sheet."),
        ["settings.checkAllowFallback.label"]    = ("Usar outra preferência se esta falhar", "Use another preference if this one fails"),
        ["settings.checkAllowFallback.tooltip"]    = ("Ligado: parede que não funciona na preferência escolhida recebe cota por outro critério. Dá mais cobertura, mas as marcas ficam em lugares diferentes na mesma prancha. Desligado: essas paredes ficam sem cota e aparecem no relatório, preservando uma convenção única.",
             "On: a wall that doesn't work with the chosen preference gets dimensioned by another criterion. More coverage, but the marks end up in different places on the same sheet. Off: those walls are left undimensioned and show up in the report, preserving a single convention."),
        ["settings.group.appearance"]    = ("Aparência e posição", "Appearance and position"),
        ["settings.label.dimType"]       = ("Tipo de cota", "Dimension type"),
        ["settings.label.unit"]    = ("Unidade", "Unit"),
        ["settings.comboUnit.tooltip"]    = ("Só muda como você digita os campos abaixo. Não afeta o texto da cota no Revit, que segue o Tipo de cota.",
             "Only changes how you type the fields below. It doesn't affect the dimension text in Revit, which follows the Dimension type."),
        ["settings.label.offsetFromWall"]= ("Afastar da parede", "Offset from wall"),
        ["settings.label.tierSpacing"]    = ("Offset entre linhas", "Offset between lines"),
        ["settings.tierSpacing.tooltip"]    = ("Espaçamento entre um nível da cadeia e o próximo (aberturas → paredes → total). Só vale no modo Consolidar por fachada.",
             "Spacing between one tier of the chain and the next (openings → walls → total). Only applies in Consolidate by facade mode."),
        ["settings.label.side"]          = ("Para que lado",   "Which side"),
        ["settings.label.existingDimensions"] = ("Cotas anteriores", "Previous dimensions"),
        ["settings.label.language"]      = ("Idioma",          "Language"),
        ["settings.hint.noLinearType"]   = ("Nenhum tipo de cota linear no documento. Será usado o padrão.",
                                            "No linear dimension type in the document. The default will be used."),
        ["settings.validation.offset"]   = ("Afastar da parede: informe um valor válido (até 100000mm).",
                                            "Offset from wall: enter a valid value (up to 100000mm)."),
        ["settings.validation.tierSpacing"]   = ("Offset entre linhas: informe um valor válido (0 a 100000mm).",
             "Offset between lines: enter a valid value (0 to 100000mm)."),
        ["settings.scope.origin.selection"] = ("selecionadas", "selected"),
        ["settings.scope.origin.level"]  = ("no nível", "at the level"),
        ["settings.scope.origin.view"]   = ("na vista", "in the view"),
        ["settings.scope.none"]          = ("Nenhuma parede selecionada. Use o botão acima.",
                                            "No wall selected. Use the button above."),
        ["settings.scope.noneMatch"]     = ("{0} {1}, mas nenhuma passa nos filtros.",
                                            "{0} {1}, but none pass the filters."),
        ["settings.scope.allMatch"]      = ("{0} {1}. Todas serão cotadas.",
                                            "{0} {1}. All will be dimensioned."),
        ["settings.scope.partialMatch"]  = ("{0} {1} · {2} serão cotadas ({3} fora pelos filtros).",
                                            "{0} {1} · {2} will be dimensioned ({3} excluded by filters)."),
        ["option.scope.activeView"]      = ("Vista ativa", "Active view"),
        ["option.scope.level"]           = ("Nível da vista", "View level"),
        ["option.scope.selection"]       = ("Paredes selecionadas", "Selected walls"),
        ["option.filter.all"]            = ("Todas as paredes", "All walls"),
        ["option.filter.exterior"]       = ("Somente externas", "Exterior only"),
        ["option.filter.interior"]       = ("Somente internas", "Interior only"),
        ["option.side.exteriorFace"]     = ("Face externa da parede", "Wall's exterior face"),
        ["option.side.awayFromCenter"]   = ("Para fora do conjunto", "Away from the set"),
        ["option.side.towardCenter"]     = ("Para dentro do conjunto", "Toward the set"),
        ["option.unit.mm"]               = ("Milímetros (mm)", "Millimeters (mm)"),
        ["option.unit.m"]                = ("Metros (m)", "Meters (m)"),
        ["option.policy.replace"]        = ("Substituir", "Replace"),
        ["option.policy.skip"]           = ("Ignorar paredes já cotadas", "Skip already-dimensioned walls"),
        ["option.policy.always"]         = ("Sempre adicionar (pode duplicar)", "Always add (may duplicate)"),
        ["option.language.pt"]           = ("Português", "Português"),
        ["option.language.en"]           = ("English",   "English"),

        // --- LicenseWindow ---
        ["license.windowTitle"]       = ("Brabevo AutoDimension - Ativação", "Brabevo AutoDimension - Activation"),
        ["license.linkSubscribe"]     = ("Ainda não assina? Clique aqui.", "Not subscribed yet? Click here."),
        ["license.button.cancel"]     = ("Cancelar", "Cancel"),
        ["license.button.activate"]   = ("Ativar", "Activate"),
        ["license.header"]            = ("Licença do Brabevo AutoDimension", "Brabevo AutoDimension license"),

        // --- Settings window extensions ---
        ["settings.account.header"]   = ("Conta", "Account"),
        ["settings.label.inputUnit"]  = ("Digitar valores em", "Enter values in"),
        ["option.unit.in"]            = ("Polegadas", "Inches"),
        // Sufixos por idioma.
        ["unit.suffix.mm"] = ("mm", "mm"),
        ["unit.suffix.m"]  = ("m",  "m"),
        ["unit.suffix.in"] = ("pol", "in"),
        ["settings.tab.dimension"]    = ("Cotagem", "Dimensioning"),
        ["settings.tab.appearance"]   = ("Aparência e idioma", "Appearance and language"),
        ["settings.account.key"]      = ("Chave ativa", "Active key"),
        ["settings.account.switch"]   = ("Trocar de conta", "Switch account"),
        ["settings.account.confirm"]  = ("Desconectar este computador da chave atual?\n\nA vaga é liberada na sua conta e o plugin pedirá uma chave na próxima vez que você cotar.",
                                         "Disconnect this computer from the current key?\n\nThe slot is freed in your account and the plugin will ask for a key the next time you dimension."),
        ["settings.account.done"]     = ("Computador desconectado. A chave será pedida no próximo comando.",
                                         "Computer disconnected. The key will be requested on the next command."),

        // --- LicenseWindow extensions ---
        ["license.description"]       = ("Cole a chave de licença que você recebeu por e-mail após assinar. Válida para até 2 dispositivos.",
                                         "Paste the license key you received by email after subscribing. Valid for up to 2 devices."),
        ["license.label.key"]         = ("Chave de licença", "License key"),
        ["license.error.emptyKey"]    = ("Informe a chave de licença.", "Enter the license key."),
        ["license.error.unexpected"]  = ("Erro inesperado ao validar: {0}", "Unexpected error validating: {0}"),

        // --- Settings auto-spacing ---
        ["settings.autoSpacing.label"]    = ("Espaçamento automático", "Automatic spacing"),
        ["settings.headerSub"]           = ("Cotagem automática de paredes", "Automatic wall dimensioning"),
        ["settings.autoSpacing.tooltip"]    = ("Calcula o afastamento e o espaço entre linhas a partir do tamanho do texto da cota e da escala da vista. Desmarque para usar os valores em mm digitados abaixo.",
             "Calculates the offset and the spacing between lines from the dimension text size and the view scale. Uncheck to use the values typed below."),

        // --- Atualização e diagnóstico ---
        ["update.available"]              = ("Nova versão disponível: v{0}. Clique para baixar", "New version available: v{0}. Click to download"),

        ["update.naoPegou"]               = ("A v{0} continua sendo oferecida há dias e a instalada não mudou. Escreva para contato@suporte.example.",
                                             "v{0} has been offered for days and the installed version has not changed. Write to contato@suporte.example."),

        ["diag.duasInstalacoes"]          = ("Há mais de uma versão do plugin instalada. Em uso: v{0}. Também encontrada: {1}. Remova a cópia antiga para o Revit parar de carregá-la.",
                                             "More than one version of the plugin is installed. In use: v{0}. Also found: {1}. Remove the old copy so Revit stops loading it."),

        // --- Teste ---
        ["teste.falhouAoEncerrar"]       = ("Não consegui encerrar o teste agora. Nada foi cobrado. Tente de novo em "
            + "alguns minutos, ou espere a data normal de cobrança, quando o acesso é liberado sozinho.",
            "I could not end the trial right now. Nothing was charged. Try again in a few "
            + "minutes, or wait for the normal billing date, when access is released on its own."),
        ["teste.aguardandoCobranca"]     = ("A chave está correta. O acesso é liberado na data da primeira cobrança, ou agora, se você encerrar o teste.",
                               "The key is correct. Access is released on the first "
            + "billing date, or now, if you end the trial."),
        ["teste.encerradoAguardando"]    = ("A cobrança foi feita e o acesso está sendo liberado. Feche e abra o comando "
            + "de novo em um minuto. Se continuar bloqueado, escreva para contato@suporte.example.",
            "The charge went through and access is being released. Close and reopen the "
            + "command in a minute. If it stays blocked, write to contato@suporte.example."),

        // --- Rodape na janela principal ---
        ["rodape.versao"]                 = ("v{0} · Revit {1}", "v{0} · Revit {1}"),
        ["rodape.versaoSemRevit"]         = ("v{0}",             "v{0}")
    };
}
