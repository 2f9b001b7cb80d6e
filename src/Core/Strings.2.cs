/*
 * Holds every piece of user-facing text in two languages, Portuguese and English, keyed by dotted
 * names, and picks one side according to a process-wide current language. The first call to
 * InitializeDefaultIfUnset sets that language from a saved choice in the per-user application data
 * folder, or from Revit's UI language when nothing is saved. SetCurrent changes the language and
 * writes the choice back to disk. Get then resolves keys against the table, optionally filling
 * placeholders. Until initialization runs, Current keeps its Portuguese default and Get answers in
 * Portuguese.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.Revit.ApplicationServices;

namespace AutoDimension.Core;

/// <summary>
/// Static lookup class with no instances. Its language state is shared by every caller in the
/// process, so a change made through SetCurrent affects all text fetched afterwards, but not text
/// already placed on screen.
/// </summary>
public static class Strings
{
    /// <summary>
    /// Per-user folder under the roaming application data directory, the same folder the update
    /// checker logs into. Only SetCurrent creates it; reading checks File.Exists first, so a
    /// missing folder simply means no saved choice.
    /// </summary>
    private static readonly string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brabevo", "AutoDimension");
    /// <summary>
    /// Plain-text file holding the two-letter code written by SetCurrent ("en" or "pt"). The reader
    /// only tests for exactly "en" and maps every other content to Portuguese.
    /// </summary>
    private static readonly string LanguageFile = Path.Combine(DataDir, "language.txt");

    /// <summary>
    /// Starts as Portuguese and can be changed only inside this class, by InitializeDefaultIfUnset
    /// or SetCurrent.
    /// </summary>
    public static AppLanguage Current { get; private set; } = AppLanguage.Portuguese;
    /// <summary>
    /// Makes InitializeDefaultIfUnset a one-shot: after the first call, later calls do nothing,
    /// even with a different Revit language. SetCurrent does not touch this flag.
    /// </summary>
    private static bool _initialized;

    /// <summary>
    /// Chooses the starting language once per process. A saved file wins over the Revit UI
    /// language, so a user who picked a language keeps it across sessions regardless of how Revit
    /// itself is set.
    /// </summary>
    public static void InitializeDefaultIfUnset(LanguageType revitLanguage)
    {
        if (_initialized) return;
        // The flag is set before the file is read, so if reading throws, the exception reaches the
        // caller, Current keeps its previous value, and later calls will not try again.
        _initialized = true;

        if (File.Exists(LanguageFile))
        {
            // Trim strips surrounding whitespace and line breaks, so a file edited by hand to
            // contain "en" followed by a newline still counts as English.
            string v = File.ReadAllText(LanguageFile).Trim();
            // The comparison is exact and case-sensitive. For example, "en" gives English, while
            // "EN", "pt", "english" or an empty file all give Portuguese.
            Current = v == "en" ? AppLanguage.English : AppLanguage.Portuguese;
        }
        else
        {
            // With no saved choice, only Revit's Brazilian Portuguese UI maps to Portuguese. Every
            // other Revit language, German for example, maps to English. Nothing is written to
            // disk here, so this guess is made again in the next session until SetCurrent saves a
            // choice.
            Current = revitLanguage == LanguageType.Brazilian_Portuguese ? AppLanguage.Portuguese : AppLanguage.English;
        }
    }

    /// <summary>
    /// Switches the language for the rest of the session and saves it for later sessions. Current
    /// is assigned before any disk work. If creating the folder or writing the file throws, the
    /// in-memory language has already changed, the file keeps its old content, and the exception
    /// goes to the caller.
    /// </summary>
    public static void SetCurrent(AppLanguage language)
    {
        Current = language;
        // Needed because File.WriteAllText does not create missing folders. This call returns
        // without error when the folder already exists.
        Directory.CreateDirectory(DataDir);
        // Replaces the whole file with exactly the code the reader tests for, "en" or "pt", with
        // no line break.
        File.WriteAllText(LanguageFile, language == AppLanguage.English ? "en" : "pt");
    }

    /// <summary>
    /// Looks the key up and returns the half of the (pt, en) pair that matches Current. An unknown
    /// key is returned as is, so a misspelled key shows up on screen as its raw dotted name rather
    /// than throwing. Matching uses the dictionary's default string comparison, which is
    /// case-sensitive: "App.panelName" would not find "app.panelName".
    /// </summary>
    public static string Get(string key) =>
        Table.TryGetValue(key, out var t) ? (Current == AppLanguage.English ? t.en : t.pt) : key;

    /// <summary>
    /// Fetches the template through the single-argument overload and fills the {n} placeholders.
    /// The args must cover every placeholder index. For example, Get("report.created", 3) with the
    /// template "{0} of {1}" throws FormatException, while Get("report.created", 3, 5) gives
    /// "Created: 3 of 5" in English. Numbers follow the thread's current culture, not Current, so
    /// English text can still show a comma decimal separator. An unknown key passes through
    /// unchanged, because no key contains braces.
    /// </summary>
    public static string Get(string key, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, Get(key), args);

    /// <summary>
    /// Each value is a (pt, en) tuple in that order, and Get relies on that order. The initializer
    /// assigns through the indexer, so a repeated key silently keeps the later entry instead of
    /// failing at startup. Keys ending in .zero, .one or .many are count-specific variants: the
    /// .one texts contain a literal 1 and no placeholder, while .many texts take the count as {0}.
    /// Many summary fragments begin with a space, so appending them after a previous sentence
    /// leaves a gap. Embedded "\n" splits button labels over two lines.
    /// </summary>
    private static readonly Dictionary<string, (string pt, string en)> Table = new()
    {
        ["app.panelName"] = ("Cotagem", "Dimensioning"),
        ["app.mainButton.label"] = ("Cotar\nparedes", "Dimension\nwalls"),
        ["app.mainButton.tooltip"] = ("Gera as cotas das paredes da vista ativa.", "Generates dimensions for the walls in the active view."),
        ["app.mainButton.longDescription"] = (
            "Cota todas as paredes visíveis na vista. Se houver paredes selecionadas, cota apenas elas. "
            + "As opções abrem antes de aplicar.",

            "Dimensions all walls visible in the view. If walls are selected, dimensions only those. Options open before applying."),

        ["app.inspectButton.label"] = ("Inspecionar\ncota", "Inspect\ndimension"),
        ["app.inspectButton.tooltip"] = ("Mostra como uma cota existente referencia os elementos.", "Shows how an existing dimension references the elements."),
        ["app.inspectButton.longDescription"] = (
            "Diagnóstico, somente leitura. Selecione uma cota e veja o tipo e a representação estável "
            + "de cada referência.",

            "Read-only diagnostic. Select a dimension and see the type and stable representation of each reference."),

        ["version.mainInstruction"] = (
            "Este plugin foi verificado no Revit {0}",

            "This plugin was verified on Revit {0}"),

        ["version.mainContent"] = (
            "Você está no Revit {0}. Parte das referências de geometria que o plugin usa não é documentada pela Autodesk "
            + "e foi verificada apenas na versão {1} — noutra versão as cotas podem sair com valores incorretos sem aviso.\n\n"
            + "Confira o resultado antes de usar em prancha final.",

            "You are on Revit {0}. Some of the geometry references this plugin uses are not documented by Autodesk "
            + "and were only verified on version {1} — on another version, dimensions may come out with incorrect values with no warning.\n\n"
            + "Check the result before using it on a final sheet."),

        ["backup.mainInstruction"] = (
            "Este comando altera o modelo",

            "This command changes the model"),

        ["backup.mainContent"] = (
            "Serão criadas cotas, e — se a opção estiver marcada — cotas anteriores geradas por este plugin serão substituídas. Cotas feitas à mão nunca são tocadas.\n\n"
            + "Tudo é desfeito com Ctrl+Z. Ainda assim, salve o projeto antes de rodar pela primeira vez.\n\n"
            + "Este aviso aparece uma vez por sessão.",

            "Dimensions will be created, and — if the option is checked — previous dimensions generated by this plugin will be replaced. Hand-made dimensions are never touched.\n\n"
            + "Everything can be undone with Ctrl+Z. Still, save the project before running it for the first time.\n\n"
            + "This warning appears once per session."),

        ["pickPrompt.walls"] = (
            "Selecione as paredes (Enter confirma, Esc cancela)",

            "Select the walls (Enter confirms, Esc cancels)"),

        ["diagnostic.manualSelection"] = (
            "seleção manual: sem recorte por nível.",

            "manual selection: no level clipping."),

        ["diagnostic.classification"] = (
            " Classificação: {0} externas, {1} internas.",

            " Classification: {0} exterior, {1} interior."),

        ["scope.selection"] = (
            "seleção",

            "selection"),

        ["scope.level"] = (
            "nível da vista",

            "view level"),

        ["scope.activeView"] = (
            "vista ativa",

            "active view"),

        ["filter.exteriorSuffix"] = (
            ", somente externas",

            ", exterior only"),

        ["filter.interiorSuffix"] = (
            ", somente internas",

            ", interior only"),

        ["error.noWallsFound"] = (
            "Nenhuma parede encontrada para o escopo escolhido.",

            "No walls found for the chosen scope."),

        ["summary.mainInstruction"] = (
            "{0} de {1} cotas criadas",

            "{0} of {1} dimensions created"),

        ["summary.scope"] = (
            "Escopo: {0}.",

            "Scope: {0}."),

        ["summary.runs.one"] = (
            " 1 fachada processada em cadeia.",

            " 1 facade processed as a chain."),

        ["summary.runs.many"] = (
            " {0} fachadas processadas em cadeia.",

            " {0} facades processed as a chain."),

        ["summary.deleted.zero"] = (
            " Nenhuma cota anterior do plugin foi encontrada para substituir.",

            " No previous dimension from the plugin was found to replace."),

        ["summary.deleted.one"] = (
            " 1 cota anterior do plugin foi substituída.",

            " 1 previous dimension from the plugin was replaced."),

        ["summary.deleted.many"] = (
            " {0} cotas anteriores do plugin foram substituídas.",

            " {0} previous dimensions from the plugin were replaced."),

        ["summary.skipped.one"] = (
            " 1 parede ignorada por já ter cota.",

            " 1 wall skipped because it already had a dimension."),

        ["summary.skipped.many"] = (
            " {0} paredes ignoradas por já terem cota.",

            " {0} walls skipped because they already had dimensions."),

        ["summary.partial.one"] = (
            " 1 cota saiu incompleta (o Revit recusou parte das referências).",

            " 1 dimension came out incomplete (Revit rejected part of the references)."),

        ["summary.partial.many"] = (
            " {0} cotas saíram incompletas (o Revit recusou parte das referências).",

            " {0} dimensions came out incomplete (Revit rejected part of the references)."),

        ["summary.modesUsed"] = (
            "Modos usados: ",

            "Modes used: "),

        ["summary.replacement"] = (
            "Substituição: ",

            "Replacement: "),

        ["summary.failuresOverflow"] = (
            "(+{0} outras)",

            "(+{0} others)"),

        ["summary.failuresNote"] = (
            " {0} não geraram cota — veja os detalhes.",

            " {0} did not generate a dimension — see details."),

        ["summary.copyButton.label"] = (
            "Copiar relatório",

            "Copy report"),

        ["summary.copyButton.description"] = (
            "Copia todo o diagnóstico para a área de transferência, para colar num e-mail de suporte.",

            "Copies the whole diagnostic to the clipboard, to paste into a support email."),

        ["report.header"] = (
            "=== Brabevo AutoDimension — relatório ===",

            "=== Brabevo AutoDimension — report ==="),

        ["report.pluginVersion"] = (
            "Versão do plugin: ",

            "Plugin version: "),

        ["report.date"] = (
            "Data: ",

            "Date: "),

        ["report.mode"] = (
            "Modo: ",

            "Mode: "),

        ["report.mode.facade"] = (
            "consolidar por fachada",

            "consolidate by facade"),

        ["report.mode.perWall"] = (
            "uma cota por parede",

            "one dimension per wall"),

        ["report.scope"] = (
            "Escopo: ",

            "Scope: "),

        ["report.created"] = (
            "Criadas: {0} de {1}",

            "Created: {0} of {1}"),

        ["report.facades"] = (
            "Fachadas: {0}",

            "Facades: {0}"),

        ["report.replaced"] = (
            "Substituídas: {0}",

            "Replaced: {0}"),

        ["report.skipped"] = (
            "Ignoradas (já cotadas): {0}",

            "Skipped (already dimensioned): {0}"),

        ["report.partial"] = (
            "Parciais: {0}",

            "Partial: {0}"),

        ["report.modesUsed"] = (
            "Modos usados: {0}",

            "Modes used: {0}"),

        ["report.replacement"] = (
            "Substituição: {0}",

            "Replacement: {0}"),

        ["report.failuresHeader"] = (
            "--- Falhas ({0}) ---",

            "--- Failures ({0}) ---"),

        ["pickPrompt.dimension"] = (
            "Selecione uma cota para inspecionar",

            "Select a dimension to inspect"),

        ["error.notADimension"] = (
            "O elemento selecionado não é uma cota.",

            "The selected element is not a dimension."),

        ["inspect.dimType"] = (
            "Tipo de cota: {0}",

            "Dimension type: {0}"),

        ["fallback.noType"] = (
            "(sem tipo)",

            "(no type)"),

        ["inspect.styleType"] = (
            "StyleType: {0}",

            "StyleType: {0}"),

        ["inspect.segments"] = (
            "Segmentos: {0}",

            "Segments: {0}"),

        ["inspect.references"] = (
            "Referências: {0}",

            "References: {0}"),

        ["inspect.refSeparator"] = (
            "--- {0} ---",

            "--- {0} ---"),

        ["inspect.element"] = (
            "Elemento: {0} [{1}]",

            "Element: {0} [{1}]"),

        ["fallback.null"] = (
            "(nulo)",

            "(null)"),

        ["inspect.category"] = (
            "Categoria: {0}",

            "Category: {0}"),

        ["fallback.noCategory"] = (
            "(sem categoria)",

            "(no category)"),

        ["inspect.refType"] = (
            "Tipo de referência: {0}",

            "Reference type: {0}"),

        ["inspect.stableRep"] = (
            "Representação estável: {0}",

            "Stable representation: {0}"),

        ["inspect.dialogTitle"] = (
            "Inspecionar cota",

            "Inspect dimension"),

        ["inspect.mainInstruction"] = (
            "{0} referências nesta cota",

            "{0} references in this dimension"),

        ["inspect.mainContent"] = (
            "Detalhes abaixo. Somente leitura — nada foi alterado.",

            "Details below. Read-only — nothing was changed."),

        ["fallback.unreadable"] = (
            "(ilegível)",

            "(unreadable)"),

        ["fallback.error"] = (
            "(erro: {0})",

            "(error: {0})"),

        ["levelBand.unbounded"] = (
            "faixa do nível: não foi possível ler o View Range — sem recorte vertical.",

            "level range: could not read the View Range — no vertical clipping."),

        ["levelBand.unlimited"] = (
            "sem limite",

            "unlimited"),

        ["levelBand.range"] = (
            "faixa do nível: {0} até {1}.",

            "level range: {0} to {1}."),

        ["failure.wallSimple"] = (
            "Parede Id {0}: {1}",

            "Wall Id {0}: {1}"),

        ["failure.wallProblem"] = (
            "Parede Id {0}: {1} Referências usadas: {2}.",

            "Wall Id {0}: {1} References used: {2}."),

        ["failure.labeledProblem"] = (
            "{0}: {1} Referências usadas: {2}.",

            "{0}: {1} References used: {2}."),

        ["fallback.none"] = (
            "(nenhuma)",

            "(none)"),

        ["run.single"] = (
            "Fachada (parede Id {0})",

            "Facade (wall Id {0})"),

        ["run.multiple"] = (
            "Fachada ({0} paredes, Id inicial {1})",

            "Facade ({0} walls, starting Id {1})"),

        ["failure.runPrefix"] = (
            "{0}: {1}",

            "{0}: {1}"),

        ["problem.noDimension"] = (
            "o Revit não retornou cota.",

            "Revit did not return a dimension."),

        ["problem.discarded"] = (
            "cota descartada pelo Revit na regeneração (as referências não sustentam uma cota).",

            "dimension discarded by Revit during regeneration (the references do not sustain a dimension)."),

        ["problem.noValue"] = (
            "cota sem valor calculável.",

            "dimension with no calculable value."),

        ["problem.zeroValue"] = (
            "cota com valor 0 (as duas referências caíram no mesmo plano).",

            "dimension with value 0 (both references fell on the same plane)."),

        ["license.active"] = (
            "Licença ativa.",

            "Active license."),

        ["license.notFound"] = (
            "Chave de licença não encontrada.",

            "License key not found."),

        ["license.inactive"] = (
            "Assinatura inativa.",

            "Inactive subscription."),

        ["license.offline"] = (
            "Licença válida (verificada offline, a partir do último acesso online).",

            "Valid license (verified offline, based on the last online access)."),

        ["license.networkError"] = (
            "Sem conexão com o servidor de licenças e nenhuma licença válida salva neste dispositivo.",

            "No connection to the license server and no valid license saved on this device."),

        ["settings.windowTitle"] = (
            "Cotar paredes",

            "Dimension walls"),

        ["settings.button.run"] = (
            "Cotar",

            "Dimension"),

        ["settings.button.cancel"] = (
            "Cancelar",

            "Cancel"),

        ["settings.mode.facade.label"] = (
            "Consolidar por fachada",

            "Consolidate by facade"),

        ["settings.mode.facade.tooltip"] = (
            "Paredes externas alinhadas formam uma fileira e viram uma cadeia de até 3 níveis "
            + "(aberturas / paredes / total), afastados progressivamente. Paredes internas "
            + "continuam recebendo uma cota cada.",

            "Aligned exterior walls form a row and become a chain of up to 3 tiers "
            + "(openings / walls / total), progressively offset. Interior walls still get one dimension each."),

        ["settings.mode.facade.hint"] = (
            "Recomendado para documentar uma planta inteira.",

            "Recommended for documenting a whole floor plan."),

        ["settings.mode.perWall.label"] = (
            "Uma cota por parede",

            "One dimension per wall"),

        ["settings.mode.perWall.tooltip"] = (
            "Comportamento original: cada parede recebe sua própria linha de cota, sem agrupar em fachadas.",
            "Original behavior: each wall gets its own dimension line, without grouping into facades."),

        ["settings.mode.perWall.hint"] = (
            "Para cotar rapidamente uma seleção pequena e específica.",

            "For quickly dimensioning a small, specific selection."),

        ["settings.group.mode"] = (
            "Modo de cotagem",

            "Dimensioning mode"),

        ["settings.group.what"] = (
            "O que cotar",

            "What to dimension"),

        ["settings.label.wallsOf"] = (
            "Paredes de",

            "Walls from"),

        ["settings.scope.tooltip"] = (
            "Vista ativa respeita recorte, filtros e elementos ocultos. Nível da vista ignora tudo isso e pega o pavimento inteiro.",

            "Active view respects clipping, filters and hidden elements. View level ignores all that and takes the whole floor."),

        ["settings.label.include"] = (
            "Incluir",

            "Include"),

        ["settings.filterHint"] = (
            "Externa/interna exige um conjunto definido: selecione as paredes ou marque a construção principal.",

            "Exterior/interior requires a defined set: select the walls or check main building only."),

        ["settings.label.ignoreBelow"] = (
            "Ignorar abaixo de",

            "Ignore below"),

        ["settings.checkMainBlock.label"] = (
            "Somente a construção principal",

            "Main building only"),

        ["settings.checkMainBlock.tooltip"] = (
            "Usa só o maior conjunto de paredes que se tocam. Ignora muro de divisa, edícula e construções soltas.",

            "Uses only the largest set of touching walls. Ignores boundary walls, sheds and detached structures."),

        ["settings.button.pick"] = (
            "Selecionar no modelo…",

            "Select in model…"),

        ["settings.group.references"] = (
            "Selecionar referências",

            "Select references"),

        ["settings.checkOpenings.label"] = (
            "Aberturas",

            "Openings"),

        ["settings.checkOpenings.tooltip"] = (
            "Portas, janelas e vãos hospedados na parede.",

            "Doors, windows and openings hosted in the wall."),

        ["settings.radioCenters.label"] = (
            "Centros",

            "Centers"),

        ["settings.radioCenters.tooltip"] = (
            "Uma marca no eixo do vão.",

            "One mark on the opening's axis."),

        ["settings.radioWidths.label"] = (
            "Larguras",

            "Widths"),

        ["settings.radioWidths.tooltip"] = (
            "Uma marca em cada ombreira: a largura do vão vira um trecho.",

            "One mark on each jamb: the opening's width becomes a segment."),

        ["settings.checkIntersections.label"] = (
            "Paredes que efetuam a intersecção",

            "Intersecting walls"),

        ["settings.checkIntersections.tooltip"] = (
            "Quebra a cota onde outra parede encosta.",

            "Breaks the dimension where another wall touches."),

        ["settings.checkGrids.label"] = (
            "Eixos que efetuam a intersecção",

            "Intersecting grids"),

        ["settings.checkGrids.tooltip"] = (
            "Ainda não implementado.",

            "Not implemented yet."),

        ["settings.group.preference"] = (
            "Preferência",

            "Preference"),

        ["settings.radioWallCenterline.label"] = (
            "Linhas c. parede ⚠",

            "Wall centerlines ⚠"),

        ["settings.radioWallCenterline.tooltip"] = (
            "Experimental: em canto onde a parede não tem topo próprio (unida a outra), a marca é "
            + "emprestada do eixo da parede vizinha. Se a vizinha tiver espessura diferente em cada "
            + "canto, o comprimento pode sair inconsistente — já confirmado num retângulo simples "
            + "medindo diferente nos dois lados opostos. Confira o resultado antes de usar em prancha final.",

            "Experimental: at a corner where the wall has no top of its own (joined to another), "
            + "the mark is borrowed from the neighboring wall's axis. If the neighbor has different thickness "
            + "at each corner, the length can come out inconsistent — already confirmed on a simple rectangle "
            + "measuring differently on opposite sides. Check the result before using it on a final sheet."),

        ["settings.radioWallFaces.label"] = (
            "Faces da parede",

            "Wall faces"),

        ["settings.radioWallFaces.tooltip"] = (
            "Marca as duas faces. A espessura vira um trecho próprio da cota.",

            "Marks both faces. The thickness becomes its own dimension segment."),

        ["settings.radioCoreCenter.label"] = (
            "Centro do núcleo ⚠",

            "Core center ⚠"),

        ["settings.radioCoreCenter.tooltip"] = (
            "Experimental: o índice da referência de núcleo muda conforme o número de camadas da parede. "
            + "Confirmado funcionando em parede de camada única; em parede composta (revestimento + estrutura) "
            + "pode marcar o plano errado sem aviso. Confira o resultado antes de usar em prancha final.",

            "Experimental: the core reference index changes depending on the number of wall layers. "
            + "Confirmed working on single-layer walls; on composite walls (finish + structure) it may mark "
            + "the wrong plane with no warning. Check the result before using it on a final sheet."),

        ["settings.radioCoreFaces.label"] = (
            "Faces do núcleo ⚠",

            "Core faces ⚠"),

        ["settings.radioCoreFaces.tooltip"] = (
            "Experimental: mesmo motivo do Centro do núcleo — índice de plano que muda com o número de "
            + "camadas da parede. Confira o resultado antes de usar em prancha final.",

            "Experimental: same reason as Core center — the plane index changes with the number of wall layers. "
            + "Check the result before using it on a final sheet."),

        ["settings.checkAllowFallback.label"] = (
            "Usar outra preferência se esta falhar",

            "Use another preference if this one fails"),

        ["settings.checkAllowFallback.tooltip"] = (
            "Ligado: parede que não funciona na preferência escolhida recebe cota por outro critério "
            + "— mais cobertura, mas as marcas ficam em lugares diferentes na mesma prancha. "
            + "Desligado: essas paredes ficam sem cota e aparecem no relatório, preservando uma "
            + "convenção única.",

            "On: a wall that doesn't work with the chosen preference gets dimensioned by another criterion "
            + "— more coverage, but the marks end up in different places on the same sheet. "
            + "Off: those walls are left undimensioned and show up in the report, preserving a single convention."),

        ["settings.group.appearance"] = (
            "Aparência e posição",

            "Appearance and position"),

        ["settings.label.dimType"] = (
            "Tipo de cota",

            "Dimension type"),

        ["settings.label.unit"] = (
            "Unidade",

            "Unit"),

        ["settings.comboUnit.tooltip"] = (
            "Só muda como você digita os campos abaixo — não afeta o texto da cota no Revit, que segue o Tipo de cota.",

            "Only changes how you type the fields below — doesn't affect the dimension text in Revit, which follows the Dimension type."),

        ["settings.label.offsetFromWall"] = (
            "Afastar da parede",

            "Offset from wall"),

        ["settings.label.tierSpacing"] = (
            "Offset entre linhas",

            "Offset between lines"),

        ["settings.tierSpacing.tooltip"] = (
            "Espaçamento entre um nível da cadeia e o próximo (aberturas → paredes → total). Só vale no modo Consolidar por fachada.",

            "Spacing between one tier of the chain and the next (openings → walls → total). Only applies in Consolidate by facade mode."),

        ["settings.label.side"] = (
            "Para que lado",

            "Which side"),

        ["settings.label.existingDimensions"] = (
            "Cotas anteriores",

            "Previous dimensions"),

        ["settings.label.language"] = (
            "Idioma",

            "Language"),

        ["settings.hint.noLinearType"] = (
            "Nenhum tipo de cota linear no documento — será usado o padrão.",

            "No linear dimension type in the document — the default will be used."),

        ["settings.validation.offset"] = (
            "Afastar da parede: informe um valor válido (até 100000mm).",

            "Offset from wall: enter a valid value (up to 100000mm)."),

        ["settings.validation.tierSpacing"] = (
            "Offset entre linhas: informe um valor válido (0 a 100000mm).",

            "Offset between lines: enter a valid value (0 to 100000mm)."),

        ["settings.scope.origin.selection"] = (
            "selecionadas",

            "selected"),

        ["settings.scope.origin.level"] = (
            "no nível",

            "at the level"),

        ["settings.scope.origin.view"] = (
            "na vista",

            "in the view"),

        ["settings.scope.none"] = (
            "Nenhuma parede selecionada — use o botão acima.",

            "No wall selected — use the button above."),

        ["settings.scope.noneMatch"] = (
            "{0} {1}, mas nenhuma passa nos filtros.",

            "{0} {1}, but none pass the filters."),

        ["settings.scope.allMatch"] = (
            "{0} {1} — todas serão cotadas.",

            "{0} {1} — all will be dimensioned."),

        ["settings.scope.partialMatch"] = (
            "{0} {1} · {2} serão cotadas ({3} fora pelos filtros).",

            "{0} {1} · {2} will be dimensioned ({3} excluded by filters)."),

        ["option.scope.activeView"] = (
            "Vista ativa",

            "Active view"),

        ["option.scope.level"] = (
            "Nível da vista",

            "View level"),

        ["option.scope.selection"] = (
            "Paredes selecionadas",

            "Selected walls"),

        ["option.filter.all"] = (
            "Todas as paredes",

            "All walls"),

        ["option.filter.exterior"] = (
            "Somente externas",

            "Exterior only"),

        ["option.filter.interior"] = (
            "Somente internas",

            "Interior only"),

        ["option.side.exteriorFace"] = (
            "Face externa da parede",

            "Wall's exterior face"),

        ["option.side.awayFromCenter"] = (
            "Para fora do conjunto",

            "Away from the set"),

        ["option.side.towardCenter"] = (
            "Para dentro do conjunto",

            "Toward the set"),

        ["option.unit.mm"] = (
            "Milímetros (mm)",

            "Millimeters (mm)"),

        ["option.unit.m"] = (
            "Metros (m)",

            "Meters (m)"),

        ["option.policy.replace"] = (
            "Substituir",

            "Replace"),

        ["option.policy.skip"] = (
            "Ignorar paredes já cotadas",

            "Skip already-dimensioned walls"),

        ["option.policy.always"] = (
            "Sempre adicionar (pode duplicar)",

            "Always add (may duplicate)"),

        ["option.language.pt"] = (
            "Português",

            "Português"),

        ["option.language.en"] = (
            "English",

            "English"),

        ["license.windowTitle"] = (
            "Brabevo AutoDimension — Ativação",

            "Brabevo AutoDimension — Activation"),

        ["license.linkSubscribe"] = (
            "Ainda não assina? Clique aqui.",

            "Not subscribed yet? Click here."),

        ["license.button.cancel"] = (
            "Cancelar",

            "Cancel"),

        ["license.button.activate"] = (
            "Ativar",

            "Activate"),

        ["license.header"] = (
            "Licença do Brabevo AutoDimension",

            "Brabevo AutoDimension license"),

        ["license.description"] = (
            "Cole a chave de licença que você recebeu por e-mail após assinar. "
            + "Válida para até 2 dispositivos.",

            "Paste the license key you received by email after subscribing. Valid for up to 2 devices."),

        ["license.label.key"] = (
            "Chave de licença",

            "License key"),

        ["license.error.emptyKey"] = (
            "Informe a chave de licença.",

            "Enter the license key."),

        ["license.error.unexpected"] = (
            "Erro inesperado ao validar: {0}",

            "Unexpected error validating: {0}"),

        ["update.available"] = (
            "Nova versão disponível: v{0} — clique para baixar",

            "New version available: v{0} — click to download"),
    };
}
