/*
 * Hosts the browser-based game in a WebView2 control and connects it to native storage, dialogs
 * and localized desktop chrome. On load it opens the database, builds the WebView2 environment,
 * wires the message, dialog, new-window and resource handlers, and chooses between serving a
 * packed web app and mapping a folder to the same virtual host. Any autosave is injected as
 * startup globals before navigation. Messages from the page switch the shared
 * `_interfaceLanguage`, which `L` and the font choices read to relabel the buttons and status
 * text. Closing the window detaches the WebView2 handlers.
 */
using System.IO;
using System.Text.Json;
using AirlineManager.Desktop.Data;
using AirlineManager.Desktop.Licensing;
using AirlineManager.Desktop.Services;
using Microsoft.Web.WebView2.Core;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;

namespace AirlineManager.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Created in `MainWindow_Loaded` only after `CoreWebView2` exists. It stays null if startup
    /// fails before that point, and `MainWindow_Closing` checks for that.
    /// </summary>
    private DesktopBridgeService? _bridge;
    /// <summary>
    /// Non-null when `PackedWebApp.TryLoad` found something to serve. In that case requests are
    /// answered from it through `CoreWebView2_WebResourceRequested`; otherwise the WebApp folder is
    /// mapped to the virtual host.
    /// </summary>
    private PackedWebApp? _packedWebApp;
    /// <summary>
    /// Picks one of the positional translations by `_interfaceLanguage`, with German as the
    /// fallback for any unmatched code. Optional languages fall back along a chain: "pt-BR" to
    /// Portuguese, "zh-TW" to Chinese, "mr" to Hindi then English, "pnb" to Urdu then English, and
    /// the rest to English. For example, with language "mr", `mr` null and `hi` given, the Hindi
    /// text is returned.
    /// </summary>
    private string L(string german, string english, string spanish, string french, string portuguese, string indonesian, string italian, string japanese, string russian, string turkish, string chinese,
        string? ptBR = null, string? ko = null, string? pl = null, string? zhTW = null, string? uk = null, string? ar = null, string? hi = null, string? bn = null, string? ur = null, string? mr = null, string? vi = null, string? te = null, string? ha = null, string? sw = null, string? fil = null, string? ta = null, string? pnb = null, string? ro = null, string? el = null, string? th = null)
        => _interfaceLanguage switch
        {
            "en" => english,
            "es" => spanish,
            "fr" => french,
            "pt" => portuguese,
            "id" => indonesian,
            "it" => italian,
            "ja" => japanese,
            "ru" => russian,
            "tr" => turkish,
            "zh" => chinese,
            "pt-BR" => ptBR ?? portuguese,
            "ko" => ko ?? english,
            "pl" => pl ?? english,
            "zh-TW" => zhTW ?? chinese,
            "uk" => uk ?? english,
            "ar" => ar ?? english,
            "hi" => hi ?? english,
            "bn" => bn ?? english,
            "ur" => ur ?? english,
            "mr" => mr ?? hi ?? english,
            "vi" => vi ?? english,
            "te" => te ?? english,
            "ha" => ha ?? english,
            "sw" => sw ?? english,
            "fil" => fil ?? english,
            "ta" => ta ?? english,
            "pnb" => pnb ?? ur ?? english,
            "ro" => ro ?? english,
            "el" => el ?? english,
            "th" => th ?? english,
            _ => german,
        };
    /// <summary>
    /// Shared by startup, the save manager dialog, the status line and the bridge.
    /// </summary>
    private readonly DatabaseService _database = new();
    /// <summary>
    /// Starts as German and is changed only by `HandleInterfaceLanguageMessage`, which accepts the
    /// codes `L` understands and maps everything else back to "de".
    /// </summary>
    private string _interfaceLanguage = "de";

    public MainWindow()
    {
        InitializeComponent();
        // Marks the window title so a separate test save profile is not confused with the normal
        // one.
        if (AppPaths.IsTestProfile)
        {
            Title = "Efesair – TESTPROFIL (getrennter Spielstand)";
        }
    }

    /// <summary>
    /// Startup runs in a fixed order. The database is initialized first, then the WebView2 core is
    /// created, then handlers are attached, and only then does navigation start. Any exception
    /// aborts the remaining steps and shows a German error box, leaving the save manager button
    /// disabled.
    /// </summary>
    private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await _database.InitializeAsync();
            // WebView2 needs an existing user data folder, so it is created before the environment
            // points at it.
            Directory.CreateDirectory(AppPaths.WebViewDataDirectory);
            var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: AppPaths.WebViewDataDirectory);
            await AirlineWebView.EnsureCoreWebView2Async(environment);
            // The bridge receives the live `CoreWebView2` and a callback that lets it set the
            // control's zoom factor. Both exist only after `EnsureCoreWebView2Async` completes.
            _bridge = new DesktopBridgeService(_database, AirlineWebView.CoreWebView2, factor => AirlineWebView.ZoomFactor = factor);
            AirlineWebView.CoreWebView2.WebMessageReceived += _bridge.HandleMessage;
            // Two handlers share the same message event; the language handler ignores every
            // message that is not of type "interface-language".
            AirlineWebView.CoreWebView2.WebMessageReceived += HandleInterfaceLanguageMessage;
            AirlineWebView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            // With the built-in dialogs disabled, page alerts and confirms arrive at
            // `CoreWebView2_ScriptDialogOpening` and are drawn as localized WPF windows.
            AirlineWebView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            AirlineWebView.CoreWebView2.ScriptDialogOpening += CoreWebView2_ScriptDialogOpening;
            _packedWebApp = PackedWebApp.TryLoad();
            if (_packedWebApp is not null)
            {
                // The filter covers every resource context under the virtual host, so page,
                // script, style and image requests are all answered from the packed app.
                AirlineWebView.CoreWebView2.AddWebResourceRequestedFilter(
                    "https://app.airlinemanager/*", CoreWebView2WebResourceContext.All);
                AirlineWebView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;
            }
            else
            {
                // Fallback path: the same host name is mapped to the WebApp folder beside the
                // executable, so the page URL is identical in both modes.
                AirlineWebView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "app.airlinemanager",
                    Path.Combine(AppContext.BaseDirectory, "WebApp"),
                    CoreWebView2HostResourceAccessKind.Allow);
            }
            AirlineWebView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            AirlineWebView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            // Runs before the autosave is loaded so that any recovered state is what gets read
            // next. The returned day, when present, is passed to the page.
            var recoveredDay = await _database.RecoverAutosaveFromNewerDayHistoryAsync("autosave");
            var state = await _database.LoadGameAsync("autosave");
            if (!string.IsNullOrWhiteSpace(state))
            {
                // Serializing the state string yields a quoted, escaped JSON string literal.
                // Embedded in the script, `JSON.parse` turns that literal back into the saved
                // object.
                var stateLiteral = JsonSerializer.Serialize(state);
                // A day value is written as its `ToString` text (for example 12 becomes `12`); a
                // missing value becomes the JavaScript literal `null`.
                var recoveryLiteral = recoveredDay?.ToString() ?? "null";
                // Registered before `Source` is set, so both globals already exist when the page's
                // own scripts run. Nothing is injected when no autosave is found.
                await AirlineWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(
                    $"window.__airlineManagerNativeInitialState = JSON.parse({stateLiteral});\n" +
                    $"window.__airlineManagerNativeRecoveryDay = {recoveryLiteral};");
            }
            // Navigation starts only after the handlers and the optional initial-state script are
            // in place.
            AirlineWebView.Source = new Uri("https://app.airlinemanager/index.html");
            SaveManagerButton.IsEnabled = true;
            await RefreshDatabaseStatusAsync();
        }
        catch (Exception exception)
        {
            MessageBox.Show(
                "Efesair konnte nicht gestartet werden.\n\n" + exception.Message,
                "Startfehler",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Opens the save manager with the current game snapshot. If a save is chosen, it pushes that
    /// save into the page, then refreshes the slot count in the status text whether or not anything
    /// was loaded.
    /// </summary>
    private async void SaveManager_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // `JSON.stringify` makes the page return a string, and `ExecuteScriptAsync` wraps that
            // result as JSON once more. The result is therefore a JSON string literal.
            var currentGameJson = await AirlineWebView.CoreWebView2.ExecuteScriptAsync("JSON.stringify(createGameStateSnapshot())");
            // Unwraps that literal back to the snapshot text. A script result of `null` gives a
            // null string here.
            var currentGameText = JsonSerializer.Deserialize<string>(currentGameJson);
            var window = new SaveManagerWindow(_database, currentGameText, _interfaceLanguage) { Owner = this };
            if (window.ShowDialog() == true && !string.IsNullOrWhiteSpace(window.SelectedGameJson))
            {
                var gameJson = JsonSerializer.Serialize(window.SelectedGameJson);
                // The calls run in this order: apply the chosen state, clear the day history,
                // refresh the UI, then save locally without a notice. The doubled braces in the
                // interpolated string emit a literal `{ silent: true }` object.
                await AirlineWebView.CoreWebView2.ExecuteScriptAsync($"applyGameState(JSON.parse({gameJson}));\nclearDayHistory();\nrefreshApplicationAfterStateChange();\nsaveGameLocally({{ silent: true }});");
            }

            await RefreshDatabaseStatusAsync();
        }
        catch (Exception exception)
        {
            // The exception text goes through `StoredTextConverter.Translate` with the current
            // language, and the caption is localized through `L`.
            MessageBox.Show(
                StoredTextConverter.Translate(exception.Message, _interfaceLanguage),
                L("Spielstandverwaltung", "Saved game manager", "Gestión de partidas", "Gestion des parties", "Gestão de jogos guardados", "Manajemen permainan tersimpan", "Gestione delle partite", "セーブデータ管理", "Менеджер сохранений", "Kayıtlı oyun yöneticisi", "存档管理", "Gerenciador de jogos salvos", "저장 게임 관리", "Menedżer zapisów gry", "存檔管理", "Менеджер збережень", "إدارة الألعاب المحفوظة", "सहेजे गए खेल प्रबंधक", "সংরক্ষিত খেলা ব্যবস্থাপক", "محفوظ کھیلوں کا منتظم", "जतन केलेल्या खेळांचे व्यवस्थापन", "Quản lý trò chơi đã lưu", "సేవ్ గేమ్ నిర్వాహకుడు", "Mai sarrafa wasannin da aka ajiye", "Msimamizi wa michezo iliyohifadhiwa", "Tagapamahala ng mga naka-save na laro", "சேமித்த விளையாட்டு மேலாளர்", "محفوظ کھیڈاں دا انتظام", "Gestionarea jocurilor salvate", "Διαχείριση αποθηκευμένων παιχνιδιών", "การจัดการเกมที่บันทึกไว้"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void CoreWebView2_WebResourceRequested(object? sender, CoreWebView2WebResourceRequestedEventArgs e)
    {
        if (_packedWebApp is null) return;
        var environment = AirlineWebView.CoreWebView2.Environment;
        var relative = Uri.TryCreate(e.Request.Uri, UriKind.Absolute, out var uri)
            ? Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/')
            : "";
        // A bare host or root URL, or one that does not parse, resolves to the start page.
        if (relative.Length == 0) relative = "index.html";
        var bytes = _packedWebApp.Read(relative);
        // A null result from `Read` produces an empty 404 text response. Otherwise the bytes are
        // returned with a content type that `PackedWebApp.ContentType` derives from the path.
        e.Response = bytes is null
            ? environment.CreateWebResourceResponse(new MemoryStream(), 404, "Not Found",
                "Content-Type: text/plain")
            : environment.CreateWebResourceResponse(
                new MemoryStream(bytes), 200, "OK",
                "Content-Type: " + PackedWebApp.ContentType(relative));
    }

    /// <summary>
    /// The directory is created first so the shell always has a target. `UseShellExecute` hands the
    /// folder path to the shell's default handler.
    /// </summary>
    private void OpenDataFolder_Click(object sender, RoutedEventArgs e)
    {
        Directory.CreateDirectory(AppPaths.DataDirectory);
        Process.Start(new ProcessStartInfo { FileName = AppPaths.DataDirectory, UseShellExecute = true });
    }

    /// <summary>
    /// Absolute https links requested as new windows open in the default browser, and the event is
    /// marked handled. Any other URI leaves `Handled` false, so WebView2 applies its own behavior.
    /// </summary>
    private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps)
        {
            Process.Start(new ProcessStartInfo { FileName = uri.AbsoluteUri, UseShellExecute = true });
            e.Handled = true;
        }
    }

    private void CoreWebView2_ScriptDialogOpening(object? sender, CoreWebView2ScriptDialogOpeningEventArgs e)
    {
        // Only alerts and confirms get a WPF dialog. A beforeunload prompt is accepted so that
        // leaving the page proceeds; any other kind is returned without being accepted.
        if (e.Kind is not CoreWebView2ScriptDialogKind.Alert and not CoreWebView2ScriptDialogKind.Confirm)
        {
            if (e.Kind == CoreWebView2ScriptDialogKind.Beforeunload) e.Accept();
            return;
        }
        // The deferral keeps the page's script waiting until `Complete` is called. This lets the
        // event handler return while the dialog is shown later through the dispatcher.
        var deferral = e.GetDeferral();
        var dialogMessage = e.Message;
        var isConfirm = e.Kind == CoreWebView2ScriptDialogKind.Confirm;
        // Queued on the dispatcher rather than shown inside the event handler. The message and
        // kind are read beforehand into locals.
        _ = Dispatcher.InvokeAsync(() =>
        {
            try
            {
                // `Accept` runs only when the dialog returns true: OK for both kinds, and also
                // Escape for an alert. Exceptions are dropped, and the `finally` block completes
                // the deferral in every case so the page is never left blocked.
                if (ShowGameDialog(dialogMessage, isConfirm)) e.Accept();
            }
            catch (Exception) { }
            finally
            {
                deferral.Complete();
            }
        }, DispatcherPriority.Normal);
    }

    /// <summary>
    /// Builds a modal dialog in code with the interface language's direction and font, and returns
    /// true only when it closes with `DialogResult` true. Closing from the title bar yields false.
    /// </summary>
    private bool ShowGameDialog(string message, bool isConfirm)
    {
        // Arabic, Urdu and Punjabi (pnb) are the right-to-left languages; the same three drive the
        // status text direction.
        var rtl = _interfaceLanguage is "ar" or "ur" or "pnb";
        var dialog = new Window
        {
            Title = "Efesair",
            Owner = IsLoaded ? this : null,
            WindowStartupLocation = IsLoaded ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            MinWidth = 460,
            MaxWidth = 660,
            FlowDirection = rtl
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight,
            FontFamily = _interfaceLanguage switch
            {
                "ja" => new System.Windows.Media.FontFamily("Yu Gothic UI, Meiryo UI, Meiryo, Segoe UI"),
                "ko" => new System.Windows.Media.FontFamily("Malgun Gothic, Segoe UI"),
                "zh-TW" => new System.Windows.Media.FontFamily("Microsoft JhengHei UI, Microsoft JhengHei, Segoe UI"),
                "zh" => new System.Windows.Media.FontFamily("Microsoft YaHei UI, Microsoft YaHei, Segoe UI"),
                "ar" => new System.Windows.Media.FontFamily("Segoe UI, Tahoma"),
                "hi" => new System.Windows.Media.FontFamily("Nirmala UI, Segoe UI"),
                "bn" => new System.Windows.Media.FontFamily("Nirmala UI, Vrinda, Segoe UI"),
                "ur" => new System.Windows.Media.FontFamily("Segoe UI, Tahoma"),
                "mr" => new System.Windows.Media.FontFamily("Nirmala UI, Mangal, Segoe UI"),
                "vi" => new System.Windows.Media.FontFamily("Segoe UI"),
                "te" => new System.Windows.Media.FontFamily("Nirmala UI, Gautami, Segoe UI"),
                "ha" => new System.Windows.Media.FontFamily("Segoe UI"),
                "sw" => new System.Windows.Media.FontFamily("Segoe UI"),
                "fil" => new System.Windows.Media.FontFamily("Segoe UI"),
                "ta" => new System.Windows.Media.FontFamily("Nirmala UI, Latha, Segoe UI"),
                "pnb" => new System.Windows.Media.FontFamily("Segoe UI, Tahoma"),
                "ro" => new System.Windows.Media.FontFamily("Segoe UI"),
                "el" => new System.Windows.Media.FontFamily("Segoe UI"),
                "th" => new System.Windows.Media.FontFamily("Leelawadee UI, Tahoma, Segoe UI"),
                _ => System.Windows.SystemFonts.MessageFontFamily
            },
            FontSize = 15
        };
        // For right-to-left languages, the WPF `Language` is set to a matching culture tag so that
        // text shaping follows that language.
        if (rtl)
            dialog.Language = XmlLanguage.GetLanguage(_interfaceLanguage == "ur"
                ? "ur-PK"
                : _interfaceLanguage == "pnb"
                    ? "pa-Arab-PK"
                    : "ar");
        var title = new TextBlock
        {
            Text = "Efesair",
            FontWeight = FontWeights.SemiBold,
            FontSize = 16,
            Margin = new Thickness(0, 0, 0, 12)
        };
        var messageBlock = new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 20),
            LineHeight = 22
        };
        var ok = new Button
        {
            Content = L("OK", "OK", "Aceptar", "OK", "OK", "OK", "OK", "OK", "ОК", "Tamam", "确定", "OK", "확인", "OK", "確定", "ОК", "موافق", "ठीक है", "ঠিক আছে", "ٹھیک ہے", "ठीक आहे", "OK", "సరే", "To", "Sawa", "OK", "சரி", "ٹھیک اے", "OK", "OK", "ตกลง"),
            MinWidth = 96,
            Padding = new Thickness(14, 5, 14, 5),
            IsDefault = true
        };
        // Setting `DialogResult` closes the modal window. `IsDefault` also lets Enter trigger this
        // handler.
        ok.Click += (_, _) => dialog.DialogResult = true;
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right
        };
        buttons.Children.Add(ok);
        if (isConfirm)
        {
            buttons.Children.Add(new Button
            {
                Content = L("Abbrechen", "Cancel", "Cancelar", "Annuler", "Cancelar", "Batal", "Annulla", "キャンセル", "Отмена", "İptal", "取消", "Cancelar", "취소", "Anuluj", "取消", "Скасувати", "إلغاء", "रद्द करें", "বাতিল", "منسوخ کریں", "रद्द करा", "Hủy", "రద్దు చేయండి", "Soke", "Ghairi", "Kanselahin", "ரத்துசெய்", "منسوخ کرو", "Anulează", "Ακύρωση", "ยกเลิก"),
                MinWidth = 96,
                Padding = new Thickness(14, 5, 14, 5),
                Margin = new Thickness(10, 0, 0, 0),
                IsCancel = true
            });
        }
        else
        {
            // An alert has no cancel button, so Escape is handled here and counts as acceptance,
            // the same as OK.
            dialog.PreviewKeyDown += (_, args) =>
            {
                if (args.Key == System.Windows.Input.Key.Escape) dialog.DialogResult = true;
            };
        }
        var panel = new StackPanel { Margin = new Thickness(24, 18, 24, 18) };
        panel.Children.Add(title);
        panel.Children.Add(messageBlock);
        panel.Children.Add(buttons);
        dialog.Content = panel;
        // Focus goes to OK once the window is loaded, so Enter or Space answers the dialog
        // immediately.
        dialog.Loaded += (_, _) => ok.Focus();
        var accepted = false;
        try
        {
            accepted = dialog.ShowDialog() == true;
        }
        finally
        {
            // Runs even if `ShowDialog` throws. It enables and activates the main window and
            // returns keyboard focus to the game view.
            IsEnabled = true;
            Activate();
            AirlineWebView.Focus();
        }
        return accepted;
    }

    /// <summary>
    /// Reacts only to messages whose "type" is "interface-language" and that carry a "language"
    /// property. It stores the language, then relabels the desktop buttons, sets their font and the
    /// status text direction, and rebuilds the status line.
    /// </summary>
    private async void HandleInterfaceLanguageMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            using var message = JsonDocument.Parse(e.WebMessageAsJson);
            var root = message.RootElement;
            // Messages meant for the bridge take this early return. A non-string "type" or
            // malformed JSON throws instead and ends in the empty catch.
            if (!root.TryGetProperty("type", out var type) || type.GetString() != "interface-language" ||
                !root.TryGetProperty("language", out var languageValue)) return;
            var language = languageValue.GetString();
            // This whitelist holds the same 30 codes that `L` matches. Anything else, including
            // null, resets the language to German.
            _interfaceLanguage = language is "en" or "es" or "el" or "fr" or "pt" or "pl" or "id" or "it" or "ja" or "ru" or "ro" or "tr" or "te" or "ta" or "th" or "zh" or "ko" or "uk" or "ur" or "ar" or "hi" or "ha" or "bn" or "mr" or "vi" or "sw" or "pt-BR" or "zh-TW" or "fil" or "pnb" ? language! : "de";
            SaveManagerButton.Content = L("Spielstände & Backups", "Saved games & backups", "Partidas y copias de seguridad", "Parties et sauvegardes", "Jogos guardados e cópias", "Permainan tersimpan dan cadangan", "Partite salvate e backup", "セーブデータとバックアップ", "Сохранения и резервные копии", "Kayıtlı oyunlar ve yedekler", "存档与备份", "Jogos salvos e backups", "저장 게임 및 백업", "Zapisy gry i kopie zapasowe", "存檔與備份", "Збереження та резервні копії", "الألعاب المحفوظة والنسخ الاحتياطية", "सहेजे गए खेल और बैकअप", "সংরক্ষিত খেলা ও ব্যাকআপ", "محفوظ کھیل اور بیک اپس", "जतन केलेले खेळ आणि बॅकअप", "Trò chơi đã lưu & bản sao lưu", "సేవ్ గేమ్‌లు & బ్యాకప్‌లు", "Wasannin da aka ajiye & ajiyar tsaro", "Michezo iliyohifadhiwa & nakala za akiba", "Mga naka-save na laro at backup", "சேமித்த விளையாட்டுகள் & காப்புப்பிரதிகள்", "محفوظ کھیڈاں تے بیک اپ", "Jocuri salvate și copii de rezervă", "Αποθηκευμένα παιχνίδια και αντίγραφα ασφαλείας", "เกมที่บันทึกไว้และข้อมูลสำรอง");
            // Both desktop buttons share one font; the default branch uses the system message
            // font.
            var font = _interfaceLanguage switch
            {
                "ja" => new System.Windows.Media.FontFamily("Yu Gothic UI, Meiryo UI, Meiryo, Segoe UI"),
                "ko" => new System.Windows.Media.FontFamily("Malgun Gothic, Segoe UI"),
                "zh-TW" => new System.Windows.Media.FontFamily("Microsoft JhengHei UI, Microsoft JhengHei, Segoe UI"),
                "hi" => new System.Windows.Media.FontFamily("Nirmala UI, Segoe UI"),
                "bn" => new System.Windows.Media.FontFamily("Nirmala UI, Vrinda, Segoe UI"),
                "ur" => new System.Windows.Media.FontFamily("Segoe UI, Tahoma"),
                "mr" => new System.Windows.Media.FontFamily("Nirmala UI, Mangal, Segoe UI"),
                "vi" => new System.Windows.Media.FontFamily("Segoe UI"),
                "te" => new System.Windows.Media.FontFamily("Nirmala UI, Gautami, Segoe UI"),
                "ha" => new System.Windows.Media.FontFamily("Segoe UI"),
                "sw" => new System.Windows.Media.FontFamily("Segoe UI"),
                "fil" => new System.Windows.Media.FontFamily("Segoe UI"),
                "ta" => new System.Windows.Media.FontFamily("Nirmala UI, Latha, Segoe UI"),
                "pnb" => new System.Windows.Media.FontFamily("Segoe UI, Tahoma"),
                "ro" => new System.Windows.Media.FontFamily("Segoe UI"),
                "el" => new System.Windows.Media.FontFamily("Segoe UI"),
                "th" => new System.Windows.Media.FontFamily("Leelawadee UI, Tahoma, Segoe UI"),
                _ => System.Windows.SystemFonts.MessageFontFamily
            };
            SaveManagerButton.FontFamily = font;
            OpenDataFolderButton.FontFamily = font;
            OpenDataFolderButton.Content = L("Datenordner", "Data folder", "Carpeta de datos", "Dossier de données", "Pasta de dados", "Folder data", "Cartella dati", "データフォルダー", "Папка данных", "Veri klasörü", "数据文件夹", "Pasta de dados", "데이터 폴더", "Folder danych", "資料夾", "Папка даних", "مجلد البيانات", "डेटा फ़ोल्डर", "ডেটা ফোল্ডার", "ڈیٹا فولڈر", "डेटा फोल्डर", "Thư mục dữ liệu", "డేటా ఫోల్డర్", "Jakar bayanai", "Folda ya data", "Folder ng data", "தரவுக் கோப்புறை", "ڈیٹا فولڈر", "Dosarul de date", "Φάκελος δεδομένων", "โฟลเดอร์ข้อมูล");
            DatabaseStatusText.FlowDirection = _interfaceLanguage is "ar" or "ur" or "pnb"
                ? System.Windows.FlowDirection.RightToLeft
                : System.Windows.FlowDirection.LeftToRight;
            await RefreshDatabaseStatusAsync();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Rebuilds the status text from the number of save slots. For example, with 3 slots in English
    /// it shows "· SQLite ready · 3 save slots". Exceptions reach the callers, each of which
    /// catches them.
    /// </summary>
    private async Task RefreshDatabaseStatusAsync()
    {
        var slots = await _database.ListSlotsAsync();
        DatabaseStatusText.Text = slots.Count == 0
            ? L("· SQLite bereit · noch kein nativer Spielstand", "· SQLite ready · no native saved games yet", "· SQLite listo · aún no hay partidas nativas", "· SQLite prêt · aucune partie native pour l'instant", "· SQLite pronto · ainda sem jogos guardados nativos", "· SQLite siap · belum ada permainan tersimpan asli", "· SQLite pronto · ancora nessuna partita nativa", "· SQLite準備完了 · ローカルのセーブデータはまだありません", "· SQLite готова · локальных сохранений пока нет", "· SQLite hazır · henüz yerel kayıtlı oyun yok", "· SQLite 就绪 · 尚无本地存档", "· SQLite pronto · ainda sem jogos salvos nativos", "· SQLite 준비됨 · 아직 기본 저장 게임 없음", "· SQLite gotowe · brak jeszcze natywnych zapisów", "· SQLite 就緒 · 尚無原生存檔", "· SQLite готова · власних збережень ще немає", "· SQLite جاهزة · لا توجد ألعاب محفوظة أصلية بعد", "· SQLite तैयार · अभी कोई मूल सहेजा गया खेल नहीं", "· SQLite প্রস্তুত · এখনো কোনো মূল সংরক্ষিত খেলা নেই", "· SQLite تیار · ابھی کوئی بنیادی محفوظ کھیل نہیں", "· SQLite तयार · अद्याप कोणताही मूळ जतन केलेला खेळ नाही", "· SQLite sẵn sàng · chưa có trò chơi đã lưu gốc nào", "· SQLite సిద్ధం · ఇంకా స్థానిక సేవ్ గేమ్‌లు లేవు", "· SQLite a shirye · babu wasannin da aka ajiye a nan tukuna", "· SQLite iko tayari · bado hakuna michezo iliyohifadhiwa hapa", "· Handa na ang SQLite · wala pang naka-save na laro rito", "· SQLite தயார் · இங்கே இன்னும் சேமித்த விளையாட்டுகள் இல்லை", "· SQLite تیار · ایتھے حالے کوئی محفوظ کھیڈ نئیں", "· SQLite gata · încă nu există jocuri salvate native", "· SQLite έτοιμο · δεν υπάρχουν ακόμη εγγενή αποθηκευμένα παιχνίδια", "· SQLite พร้อม · ยังไม่มีเกมที่บันทึกไว้แบบเนทีฟ")
            : L($"· SQLite bereit · {slots.Count} Speicherplatz/‑plätze", $"· SQLite ready · {slots.Count} save slots", $"· SQLite listo · {slots.Count} espacio(s) de guardado", $"· SQLite prêt · {slots.Count} emplacement(s) de sauvegarde", $"· SQLite pronto · {slots.Count} espaço(s) de gravação", $"· SQLite siap · {slots.Count} slot penyimpanan", $"· SQLite pronto · {slots.Count} slot di salvataggio", $"· SQLite準備完了 · 保存枠 {slots.Count}", $"· SQLite готова · ячеек сохранения: {slots.Count}", $"· SQLite hazır · {slots.Count} kayıt yuvası", $"· SQLite 就绪 · {slots.Count} 个存档位", $"· SQLite pronto · {slots.Count} espaços de salvamento", $"· SQLite 준비됨 · 저장 슬롯 {slots.Count}개", $"· SQLite gotowe · miejsca zapisu: {slots.Count}", $"· SQLite 就緒 · {slots.Count} 個存檔位置", $"· SQLite готова · комірок збереження: {slots.Count}", $"· SQLite جاهزة · خانات الحفظ: {slots.Count}", $"· SQLite तैयार · {slots.Count} सेव स्लॉट", $"· SQLite প্রস্তুত · {slots.Count}টি সংরক্ষণ স্লট", $"· SQLite تیار · {slots.Count} محفوظ کرنے کے سلاٹ", $"· SQLite तयार · {slots.Count} जतन स्लॉट", $"· SQLite sẵn sàng · {slots.Count} ô lưu", $"· SQLite సిద్ధం · {slots.Count} సేవ్ స్లాట్లు", $"· SQLite a shirye · wuraren ajiya {slots.Count}", $"· SQLite iko tayari · nafasi {slots.Count} za kuhifadhi", $"· Handa na ang SQLite · {slots.Count} storage slot", $"· SQLite தயார் · {slots.Count} சேமிப்பு இடங்கள்", $"· SQLite تیار · {slots.Count} محفوظ کرن دے سلاٹ", $"· SQLite gata · {slots.Count} locuri de salvare", $"· SQLite έτοιμο · {slots.Count} θέσεις αποθήκευσης", $"· SQLite พร้อม · {slots.Count} ช่องบันทึก");
    }

    /// <summary>
    /// Detaches the handlers attached at startup. The null check covers a startup that failed
    /// before the bridge or the WebView2 core existed.
    /// </summary>
    private void MainWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_bridge is not null && AirlineWebView.CoreWebView2 is not null)
        {
            AirlineWebView.CoreWebView2.WebMessageReceived -= _bridge.HandleMessage;
            AirlineWebView.CoreWebView2.WebMessageReceived -= HandleInterfaceLanguageMessage;
            AirlineWebView.CoreWebView2.NewWindowRequested -= CoreWebView2_NewWindowRequested;
            AirlineWebView.CoreWebView2.ScriptDialogOpening -= CoreWebView2_ScriptDialogOpening;
        }
    }
}
