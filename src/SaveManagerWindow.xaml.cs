/*
 * A window that lists save slots and their automatic backups from a DatabaseService. It either
 * hands one game's JSON back to the code that opened it, or saves, imports, exports and deletes
 * slots while staying open. The constructor fixes one interface language code, and
 * ApplyInterfaceLanguage uses it to set fonts, text direction and the named labels, each picked
 * through L from up to 31 strings. On load and after every change, RefreshSlotsAsync refills the
 * slot grid, chooses a slot and asks RefreshBackupsAsync for that slot's backups. Load and restore
 * set DialogResult, so the window must be shown with ShowDialog for those two paths to close it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AirlineManager.Desktop.Data;
using AirlineManager.Desktop.Models;
using Microsoft.Win32;

namespace AirlineManager.Desktop;

public partial class SaveManagerWindow : Window
{
    /// <summary>
    /// The one data source shared by every handler. Slots and backups are listed, read, written and
    /// deleted only through it, and no handler keeps its own copy of the lists.
    /// </summary>
    private readonly DatabaseService _database;
    /// <summary>
    /// A snapshot of the running game taken when the window is built. Only SaveCurrent_Click reads
    /// it, so a save made from this window stores the game as it was when the window opened, not
    /// any later change.
    /// </summary>
    private readonly string _currentGameJson;
    /// <summary>
    /// A normalized language code. The constructor guarantees it is one of the 31 codes it accepts,
    /// with "de" for anything else, so the switch in L and the checks in ApplyInterfaceLanguage
    /// never see an unknown value.
    /// </summary>
    private readonly string _language;

    /// <summary>
    /// Stays null until LoadSlot_Click or RestoreBackup_Click gets JSON back from the database.
    /// Both handlers assign it before their null check, so a failed lookup leaves it null rather
    /// than holding an earlier result.
    /// </summary>
    public string? SelectedGameJson { get; private set; }

    /// <summary>
    /// Chains to the three-argument constructor with "de", so callers that pass no language get the
    /// German interface and German fallback texts.
    /// </summary>
    public SaveManagerWindow(DatabaseService database, string currentGameJson)
        : this(database, currentGameJson, "de")
    {
    }

    /// <summary>
    /// Any language code outside the accepted set is replaced by German here, before any text is
    /// chosen.
    /// </summary>
    public SaveManagerWindow(DatabaseService database, string currentGameJson, string interfaceLanguage)
    {
        // Must run first: the named controls used by ApplyInterfaceLanguage, such as
        // SlotNameColumn and HeaderTitleText, only exist after the generated markup code has built
        // them.
        InitializeComponent();
        _database = database;
        _currentGameJson = currentGameJson;
        // Only an exact, case-sensitive match is kept. For example "EN" or "pt-br" fall back to
        // "de", while "pt-BR" and "zh-TW" pass. A language added here also needs a branch in L, or
        // it would silently show German.
        _language = interfaceLanguage is "de" or "en" or "es" or "el" or "fr" or "pt" or "pl" or "id" or "it" or "ja" or "ru" or "ro" or "tr" or "te" or "ta" or "th" or "zh" or "ko" or "uk" or "ur" or "ar" or "hi" or "ha" or "bn" or "mr" or "vi" or "sw" or "pt-BR" or "zh-TW" or "fil" or "pnb" ? interfaceLanguage : "de";
        // Runs after _language is set because both the converters and L read it. Called only once,
        // so the language cannot change while the window is open.
        ApplyInterfaceLanguage();
    }

    /// <summary>
    /// Picks one text for _language from positional arguments. The first eleven are required, in
    /// the order German, English, Spanish, French, Portuguese, Indonesian, Italian, Japanese,
    /// Russian, Turkish, Chinese. The twenty optional ones follow in the order of the parameter
    /// list, so a call site must keep that exact order. All arguments, including interpolated
    /// strings, are built before the choice is made.
    /// </summary>
    private string L(string german, string english, string spanish, string french, string portuguese, string indonesian, string italian, string japanese, string russian, string turkish, string chinese, string? ptBR = null, string? ko = null, string? pl = null, string? zhTW = null, string? uk = null, string? ar = null, string? hi = null, string? bn = null, string? ur = null, string? mr = null, string? vi = null, string? te = null, string? ha = null, string? sw = null, string? fil = null, string? ta = null, string? pnb = null, string? ro = null, string? el = null, string? th = null)
    {
        // Optional languages fall back when their text is null. Most go to English; "pt-BR" goes
        // to European Portuguese and "zh-TW" to simplified Chinese. "mr" tries Hindi before
        // English, and "pnb" tries Urdu before English. For example, with _language "pnb", pnb
        // null and ur given, the Urdu text is shown. "de" and any code without an arm return the
        // German text.
        return _language switch { "en" => english, "es" => spanish, "fr" => french, "pt" => portuguese, "id" => indonesian, "it" => italian, "ja" => japanese, "ru" => russian, "tr" => turkish, "zh" => chinese, "pt-BR" => ptBR ?? portuguese, "ko" => ko ?? english, "pl" => pl ?? english, "zh-TW" => zhTW ?? chinese, "uk" => uk ?? english, "ar" => ar ?? english, "hi" => hi ?? english, "bn" => bn ?? english, "ur" => ur ?? english, "mr" => mr ?? hi ?? english, "vi" => vi ?? english, "te" => te ?? english, "ha" => ha ?? english, "sw" => sw ?? english, "fil" => fil ?? english, "ta" => ta ?? english, "pnb" => pnb ?? ur ?? english, "ro" => ro ?? english, "el" => el ?? english, "th" => th ?? english, _ => german };
    }

    /// <summary>
    /// Sets up column converters for every language, then fonts and text direction for scripts that
    /// need them. After that it leaves German as it is, and for any other language overwrites each
    /// named label with its localized text.
    /// </summary>
    private void ApplyInterfaceLanguage()
    {
        // One converter shared by both columns. It carries the language so that stored values,
        // such as slot names and backup reasons, can be shown translated rather than as saved.
        var storedTextConverter = new StoredTextConverter { Language = _language };
        // The binding is set in code rather than left in markup so the language-aware converter is
        // attached to it. This runs before the German early return, so German users get the
        // converter too.
        SlotNameColumn.Binding = new System.Windows.Data.Binding("DisplayName") { Converter = storedTextConverter };
        // Backup reasons shown in the grid go through the same translation as the slot names.
        BackupReasonColumn.Binding = new System.Windows.Data.Binding("Reason") { Converter = storedTextConverter };
        // Japanese gets a font list led by fonts that contain Japanese glyphs, plus a matching
        // XmlLanguage that WPF uses when choosing fonts and shaping text.
        if (_language == "ja")
        {
            // The FontFamily string is a comma-separated fallback list: WPF tries each family in
            // turn for characters the earlier ones lack, ending with the default UI font.
            FontFamily = new System.Windows.Media.FontFamily("Yu Gothic UI, Meiryo UI, Meiryo, Segoe UI");
            // Without this, WPF keeps its default language, which can pick other glyph variants
            // for the shared Chinese and Japanese characters.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage("ja-JP");
        }
        // Each block that follows has the same shape as the Japanese one: a fallback font list
        // able to draw the script, and an XmlLanguage with region for text shaping. Only the code
        // that matches _language runs, since the comparisons are exclusive.
        if (_language == "ko") { FontFamily = new System.Windows.Media.FontFamily("Malgun Gothic, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("ko-KR"); }
        // Traditional Chinese gets its own fonts and tag, separate from "zh", which has no block
        // and keeps the window's default font and language.
        if (_language == "zh-TW") { FontFamily = new System.Windows.Media.FontFamily("Microsoft JhengHei UI, Microsoft JhengHei, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("zh-TW"); }
        // Arabic also flips FlowDirection, which mirrors the whole window layout, grids and
        // buttons included, so text and columns read from right to left.
        if (_language == "ar") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI, Tahoma"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("ar"); FlowDirection = FlowDirection.RightToLeft; }
        // Hindi, Bengali, Marathi, Telugu and Tamil share Nirmala UI as the first choice, each
        // followed by its own script-specific fallback.
        if (_language == "hi") { FontFamily = new System.Windows.Media.FontFamily("Nirmala UI, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("hi-IN"); }
        if (_language == "bn") { FontFamily = new System.Windows.Media.FontFamily("Nirmala UI, Vrinda, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("bn-BD"); }
        // Urdu is the second language, after Arabic, set to right-to-left here. Its font list,
        // like the Arabic one, ends in Tahoma as a fallback.
        if (_language == "ur") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI, Tahoma"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("ur-PK"); FlowDirection = FlowDirection.RightToLeft; }
        if (_language == "mr") { FontFamily = new System.Windows.Media.FontFamily("Nirmala UI, Mangal, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("mr-IN"); }
        // Latin-script languages such as Vietnamese, Hausa, Swahili, Filipino and Romanian only
        // need Segoe UI plus their tag, so that hyphenation and shaping follow the language.
        if (_language == "vi") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("vi-VN"); }
        if (_language == "te") { FontFamily = new System.Windows.Media.FontFamily("Nirmala UI, Gautami, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("te-IN"); }
        if (_language == "ha") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("ha-NG"); }
        // Languages without a block here, such as English or Russian, keep the font and language
        // the window already has.
        if (_language == "sw") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("sw-KE"); }
        if (_language == "fil") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("fil-PH"); }
        if (_language == "ta") { FontFamily = new System.Windows.Media.FontFamily("Nirmala UI, Latha, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("ta-IN"); }
        // "pnb" has no culture tag of its own in this mapping, so the Arabic-script Punjabi tag
        // for Pakistan is used. It is the third language set to right-to-left.
        if (_language == "pnb") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI, Tahoma"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("pa-Arab-PK"); FlowDirection = FlowDirection.RightToLeft; }
        if (_language == "ro") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("ro-RO"); }
        // Greek uses the default UI font, which covers Greek letters, and only gets its language
        // tag.
        if (_language == "el") { FontFamily = new System.Windows.Media.FontFamily("Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("el-GR"); }
        // Thai gets Leelawadee UI first, then Tahoma, both of which include Thai glyphs.
        if (_language == "th") { FontFamily = new System.Windows.Media.FontFamily("Leelawadee UI, Tahoma, Segoe UI"); Language = System.Windows.Markup.XmlLanguage.GetLanguage("th-TH"); }
        // German stops here, so no label is overwritten and each control keeps the text it had
        // after construction. Every line below applies only to the other languages.
        if (_language == "de") return;
        // The window title. Each label assignment below passes 31 strings in the parameter order
        // of L, so a wrong position would show one language's text under another.
        Title = L("Efesair – Gespeicherte Spielstände & Sicherungen", "Efesair – Saved games & backups", "Efesair – Partidas y copias de seguridad", "Efesair – Parties et sauvegardes", "Efesair – Jogos guardados e cópias de segurança", "Efesair – Permainan tersimpan dan cadangan", "Efesair – Partite salvate e backup", "Efesair – セーブデータとバックアップ", "Efesair – Сохранения и резервные копии", "Efesair – Kayıtlı oyunlar ve yedekler", "Efesair – 存档与备份", "Efesair – Jogos salvos e backups", "Efesair – 저장 게임 및 백업", "Efesair – Zapisy gry i kopie zapasowe", "Efesair – 存檔與備份", "Efesair – Збереження та резервні копії", "Efesair – الألعاب المحفوظة والنسخ الاحتياطية", "Efesair – सहेजे गए खेल और बैकअप", "Efesair – সংরক্ষিত খেলা ও ব্যাকআপ", "Efesair – محفوظ کھیل اور بیک اپس", "Efesair – जतन केलेले खेळ आणि बॅकअप", "Efesair – Trò chơi đã lưu & bản sao lưu", "Efesair – సేవ్ గేమ్‌లు & బ్యాకప్‌లు", "Efesair – Wasannin da aka ajiye & ajiyar tsaro", "Efesair – Michezo iliyohifadhiwa & nakala za akiba", "Efesair – Mga naka-save na laro at backup", "Efesair – சேமித்த விளையாட்டுகள் & காப்புப்பிரதிகள்", "Efesair – محفوظ کھیڈاں تے بیک اپ", "Efesair – Jocuri salvate și copii de rezervă", "Efesair – Αποθηκευμένα παιχνίδια και αντίγραφα ασφαλείας", "Efesair – เกมที่บันทึกไว้และข้อมูลสำรอง");
        // Header and subtitle texts only describe the window. No code in this file reads them
        // back.
        HeaderTitleText.Text = L("SQLite-Verwaltung für Spielstände", "SQLite saved game manager", "Gestión de partidas SQLite", "Gestion des parties SQLite", "Gestão de jogos guardados SQLite", "Manajemen permainan tersimpan SQLite", "Gestione delle partite SQLite", "SQLiteセーブデータ管理", "Менеджер сохранений SQLite", "SQLite kayıtlı oyun yöneticisi", "SQLite 存档管理", "Gerenciador de jogos salvos SQLite", "SQLite 저장 게임 관리", "Menedżer zapisów SQLite", "SQLite 存檔管理", "Менеджер збережень SQLite", "إدارة الألعاب المحفوظة في SQLite", "SQLite सहेजे गए खेल प्रबंधक", "SQLite সংরক্ষিত খেলা ব্যবস্থাপক", "SQLite محفوظ کھیلوں کا منتظم", "SQLite जतन केलेल्या खेळांचे व्यवस्थापन", "Quản lý trò chơi đã lưu SQLite", "SQLite సేవ్ గేమ్ నిర్వాహకుడు", "Mai sarrafa wasannin da aka ajiye na SQLite", "Msimamizi wa michezo iliyohifadhiwa ya SQLite", "Tagapamahala ng mga naka-save na laro sa SQLite", "SQLite சேமித்த விளையாட்டு மேலாளர்", "SQLite محفوظ کھیڈاں دا انتظام", "Gestionarea jocurilor salvate SQLite", "Διαχείριση αποθηκευμένων παιχνιδιών SQLite", "การจัดการเกมที่บันทึกไว้ SQLite");
        HeaderSubtitleText.Text = L("Komprimierte Arbeitsspeicherplätze, JSON-Import, GDPR-/DSGVO-Datenexport und tägliche automatische Sicherungen", "Compressed save slots, JSON import and automatic daily backups", "Espacios de guardado comprimidos, importación JSON y copias de seguridad diarias automáticas", "Emplacements de sauvegarde compressés, importation JSON et sauvegardes journalières automatiques", "Espaços de gravação comprimidos, importação JSON e cópias de segurança diárias automáticas", "Slot penyimpanan terkompresi, impor JSON dan cadangan harian otomatis", "Slot di salvataggio compressi, importazione JSON e backup giornalieri automatici", "圧縮された保存枠、JSONインポート、毎日の自動バックアップ", "Сжатые ячейки, импорт JSON и ежедневные резервные копии", "Sıkıştırılmış kayıt yuvaları, JSON içe aktarma ve otomatik günlük yedekler", "压缩存档位、JSON 导入和每日自动备份", "Espaços de salvamento compactados, importação JSON e backups diários automáticos", "압축 저장 슬롯, JSON 가져오기 및 자동 일일 백업", "Skompresowane miejsca zapisu, import JSON i automatyczne codzienne kopie zapasowe", "壓縮存檔位置、JSON 匯入與每日自動備份", "Стиснуті комірки збереження, імпорт JSON і щоденні автоматичні резервні копії", "خانات حفظ مضغوطة واستيراد JSON ونسخ احتياطية يومية تلقائية", "संपीड़ित सेव स्लॉट, JSON आयात और स्वचालित दैनिक बैकअप", "সংকুচিত সংরক্ষণ স্লট, JSON আমদানি ও স্বয়ংক্রিয় দৈনিক ব্যাকআপ", "سکیڑے گئے محفوظ سلاٹ، JSON درآمد اور خودکار روزانہ بیک اپس", "संकुचित जतन स्लॉट, JSON आयात आणि स्वयंचलित दैनिक बॅकअप", "Ô lưu nén, nhập JSON và sao lưu tự động hằng ngày", "కుదించిన సేవ్ స్లాట్లు, JSON దిగుమతి మరియు ఆటోమేటిక్ రోజువారీ బ్యాకప్‌లు", "Wuraren ajiya da aka matsa, shigo da JSON da ajiyar tsaro ta yau da kullum ta atomatik", "Nafasi za kuhifadhi zilizobanwa, kuingiza JSON na nakala za akiba za kila siku za kiotomatiki", "Mga compressed na save slot, pag-import ng JSON at awtomatikong pang-araw-araw na backup", "சுருக்கிய சேமிப்பு இடங்கள், JSON இறக்குமதி மற்றும் தானியங்கித் தினசரி காப்புப்பிரதிகள்", "دبائے ہوئے محفوظ سلاٹ، JSON درآمد تے خودکار روزانہ بیک اپ", "Locuri de salvare comprimate, import JSON și copii de rezervă zilnice automate", "Συμπιεσμένες θέσεις αποθήκευσης, εισαγωγή JSON και αυτόματα ημερήσια αντίγραφα ασφαλείας", "ช่องบันทึกแบบบีบอัด การนำเข้า JSON และการสำรองข้อมูลอัตโนมัติรายวัน");
        // Pre-fills the name box. SaveCurrent_Click trims this text and requires at least two
        // characters, which every default name here meets, so a user who changes nothing can still
        // save.
        SlotNameTextBox.Text = L("Mein Spielstand", "My saved game", "Mi partida", "Ma partie", "O meu jogo", "Permainan saya", "La mia partita", "マイセーブデータ", "Мое сохранение", "Kayıtlı oyunum", "我的存档", "Meu jogo salvo", "내 저장 게임", "Mój zapis gry", "我的存檔", "Моє збереження", "لعبتي المحفوظة", "मेरा सहेजा गया खेल", "আমার সংরক্ষিত খেলা", "میرا محفوظ کھیل", "माझा जतन केलेला खेळ", "Trò chơi đã lưu của tôi", "నా సేవ్ గేమ్", "Wasan da na ajiye", "Mchezo wangu uliohifadhiwa", "Ang aking naka-save na laro", "நான் சேமித்த விளையாட்டு", "میری محفوظ کھیڈ", "Jocul meu salvat", "Το αποθηκευμένο παιχνίδι μου", "เกมที่ฉันบันทึกไว้");
        // The button text is replaced through Content; the click still goes to SaveCurrent_Click.
        SaveCurrentButton.Content = L("Aktuellen Spielstand speichern", "Save current game", "Guardar partida actual", "Enregistrer la partie actuelle", "Guardar jogo atual", "Simpan permainan saat ini", "Salva la partita attuale", "現在のゲームを保存", "Сохранить текущую игру", "Mevcut oyunu kaydet", "保存当前游戏", "Salvar jogo atual", "현재 게임 저장", "Zapisz bieżącą grę", "儲存目前遊戲", "Зберегти поточну гру", "حفظ اللعبة الحالية", "वर्तमान खेल सहेजें", "বর্তমান খেলা সংরক্ষণ করুন", "موجودہ کھیل محفوظ کریں", "सध्याचा खेळ जतन करा", "Lưu trò chơi hiện tại", "ప్రస్తుత గేమ్‌ను సేవ్ చేయండి", "Ajiye wasan yanzu", "Hifadhi mchezo wa sasa", "I-save ang kasalukuyang laro", "தற்போதைய விளையாட்டைச் சேமி", "موجودہ کھیڈ محفوظ کرو", "Salvează jocul curent", "Αποθήκευση τρέχοντος παιχνιδιού", "บันทึกเกมปัจจุบัน");
        // Its click opens the file picker in ImportJson_Click.
        ImportJsonButton.Content = L("JSON importieren", "Import JSON", "Importar JSON", "Importer un JSON", "Importar JSON", "Impor JSON", "Importa JSON", "JSONをインポート", "Импорт JSON", "JSON içe aktar", "导入 JSON", "Importar JSON", "JSON 가져오기", "Importuj JSON", "匯入 JSON", "Імпортувати JSON", "استيراد JSON", "JSON आयात करें", "JSON আমদানি করুন", "JSON درآمد کریں", "JSON आयात करा", "Nhập JSON", "JSON దిగుమతి చేయండి", "Shigo da JSON", "Ingiza JSON", "I-import ang JSON", "JSON இறக்குமதி செய்", "JSON درآمد کرو", "Importă JSON", "Εισαγωγή JSON", "นำเข้า JSON");
        // Group header of the slot grid that RefreshSlotsAsync fills.
        SlotsGroup.Header = L("Arbeitsspeicherplätze", "Save slots", "Espacios de guardado", "Emplacements de sauvegarde", "Espaços de gravação", "Slot penyimpanan", "Slot di salvataggio", "保存枠", "Ячейки сохранения", "Kayıt yuvaları", "存档位", "Espaços de salvamento", "저장 슬롯", "Miejsca zapisu", "存檔位置", "Комірки збереження", "خانات الحفظ", "सेव स्लॉट", "সংরক্ষণ স্লট", "محفوظ کرنے کے سلاٹ", "जतन स्लॉट", "Ô lưu", "సేవ్ స్లాట్లు", "Wuraren ajiya", "Nafasi za kuhifadhi", "Mga save slot", "சேமிப்பு இடங்கள்", "محفوظ کرن دے سلاٹ", "Locuri de salvare", "Θέσεις αποθήκευσης", "ช่องบันทึก");
        // Only the header changes here; the cells show DisplayName through the converter bound
        // above.
        SlotNameColumn.Header = L("Name", "Name", "Nombre", "Nom", "Nome", "Nama", "Nome", "名前", "Название", "Ad", "名称", "Nome", "이름", "Nazwa", "名稱", "Назва", "الاسم", "नाम", "নাম", "نام", "नाव", "Tên", "పేరు", "Suna", "Jina", "Pangalan", "பெயர்", "ناں", "Nume", "Όνομα", "ชื่อ");
        // Header for the airline column. The same AirlineName value also forms the suggested
        // export file name.
        SlotAirlineColumn.Header = L("Fluggesellschaft", "Airline", "Aerolínea", "Compagnie", "Companhia aérea", "Maskapai", "Compagnia aerea", "航空会社", "Авиакомпания", "Havayolu", "航空公司", "Companhia aérea", "항공사", "Linia lotnicza", "航空公司", "Авіакомпанія", "شركة الطيران", "एयरलाइन", "এয়ারলাইন", "ایئر لائن", "एअरलाइन", "Hãng hàng không", "ఎయిర్‌లైన్", "Kamfanin jirgi", "Shirika la ndege", "Airline", "விமான நிறுவனம்", "ایئرلائن", "Companie aeriană", "Αεροπορική εταιρεία", "สายการบิน");
        // The day column header uses the same texts as BackupDayColumn below, so the game day
        // reads alike in both grids.
        SlotDayColumn.Header = L("Tag", "Day", "Día", "Jour", "Dia", "Hari", "Giorno", "日", "День", "Gün", "游戏日", "Dia", "일차", "Dzień", "天數", "День", "اليوم", "दिन", "দিন", "دن", "दिवस", "Ngày", "రోజు", "Rana", "Siku", "Araw", "நாள்", "دن", "Ziua", "Ημέρα", "วัน");
        // Header for the column that shows when a slot was stored.
        SlotSavedColumn.Header = L("Gesichert", "Saved", "Guardado", "Enregistré", "Guardado", "Disimpan", "Salvato", "保存日時", "Сохранено", "Kaydedildi", "保存时间", "Salvo", "저장 시각", "Zapisano", "儲存時間", "Збережено", "وقت الحفظ", "सहेजा गया", "সংরক্ষিত", "محفوظ شدہ", "जतन केले", "Đã lưu", "సేవ్ అయింది", "An ajiye", "Imehifadhiwa", "Na-save", "சேமிக்கப்பட்டது", "محفوظ", "Salvat", "Αποθηκεύτηκε", "บันทึกเมื่อ");
        // The size column header refers to the compressed size. BackupSizeColumn below uses the
        // identical texts.
        SlotSizeColumn.Header = L("Komprimiert", "Compressed", "Comprimido", "Compressé", "Comprimido", "Terkompresi", "Compresso", "圧縮サイズ", "Сжато", "Sıkıştırılmış", "压缩后大小", "Compactado", "압축 크기", "Skompresowany", "壓縮後", "Стиснуто", "مضغوط", "संपीड़ित", "সংকুচিত", "سکیڑا ہوا", "संकुचित", "Đã nén", "కుదించబడింది", "An matsa", "Imebanwa", "Naka-compress", "சுருக்கப்பட்டது", "دبایا ہویا", "Comprimat", "Συμπιεσμένο", "บีบอัดแล้ว");
        // Loading returns the slot's JSON to the caller and closes the window; it does not change
        // the database.
        LoadSlotButton.Content = L("Laden", "Load", "Cargar", "Charger", "Carregar", "Muat", "Carica", "読み込む", "Загрузить", "Yükle", "载入", "Carregar", "불러오기", "Wczytaj", "載入", "Завантажити", "تحميل", "लोड करें", "লোড করুন", "لوڈ کریں", "लोड करा", "Tải", "లోడ్ చేయండి", "Loda", "Pakia", "I-load", "ஏற்று", "لوڈ کرو", "Încarcă", "Φόρτωση", "โหลด");
        // Exporting writes the stored JSON of the selected slot to a file chosen by the user.
        ExportSlotButton.Content = L("Exportieren", "Export", "Exportar", "Exporter", "Exportar", "Ekspor", "Esporta", "エクスポート", "Экспорт", "Dışa aktar", "导出", "Exportar", "내보내기", "Eksportuj", "匯出", "Експорт", "تصدير", "निर्यात करें", "রপ্তানি করুন", "برآمد کریں", "निर्यात करा", "Xuất", "ఎగుమతి చేయండి", "Fitar", "Hamisha", "I-export", "ஏற்றுமதி", "برآمد", "Exportă", "Εξαγωγή", "ส่งออก");
        // Deleting asks for confirmation, and the handler refuses the "autosave" slot.
        DeleteSlotButton.Content = L("Löschen", "Delete", "Eliminar", "Supprimer", "Eliminar", "Hapus", "Elimina", "削除", "Удалить", "Sil", "删除", "Excluir", "삭제", "Usuń", "刪除", "Видалити", "حذف", "हटाएँ", "মুছুন", "حذف کریں", "हटवा", "Xóa", "తొలగించండి", "Share", "Futa", "Burahin", "நீக்கு", "مٹاؤ", "Șterge", "Διαγραφή", "ลบ");
        // The backup grid always shows the backups of the slot that is currently selected in the
        // slot grid.
        BackupsGroup.Header = L("Automatische Sicherungen des ausgewählten Arbeitsspeicherplatzes", "Automatic backups of the selected save slot", "Copias de seguridad automáticas del espacio seleccionado", "Sauvegardes automatiques de l'emplacement sélectionné", "Cópias de segurança automáticas do espaço selecionado", "Cadangan otomatis dari slot yang dipilih", "Backup automatici dello slot selezionato", "選択した保存枠の自動バックアップ", "Автоматические резервные копии выбранной ячейки", "Seçilen kayıt yuvasının otomatik yedekleri", "所选存档位的自动备份", "Backups automáticos do espaço selecionado", "선택한 저장 슬롯의 자동 백업", "Automatyczne kopie zapasowe wybranego miejsca zapisu", "所選存檔位置的自動備份", "Автоматичні резервні копії вибраної комірки", "النسخ الاحتياطية التلقائية لخانة الحفظ المختارة", "चुने गए सेव स्लॉट के स्वचालित बैकअप", "নির্বাচিত সংরক্ষণ স্লটের স্বয়ংক্রিয় ব্যাকআপ", "منتخب سلاٹ کے خودکار بیک اپس", "निवडलेल्या जतन स्लॉटचे स्वयंचलित बॅकअप", "Bản sao lưu tự động của ô lưu đã chọn", "ఎంచుకున్న సేవ్ స్లాట్ ఆటోమేటిక్ బ్యాకప్‌లు", "Ajiyar tsaro ta atomatik na wurin ajiya da aka zaɓa", "Nakala za akiba za kiotomatiki za nafasi iliyochaguliwa", "Mga awtomatikong backup ng napiling save slot", "தேர்ந்தெடுத்த சேமிப்பு இடத்தின் தானியங்கிக் காப்புப்பிரதிகள்", "چنے گئے محفوظ سلاٹ دے خودکار بیک اپ", "Copii de rezervă automate ale locului de salvare selectat", "Αυτόματα αντίγραφα ασφαλείας της επιλεγμένης θέσης αποθήκευσης", "ข้อมูลสำรองอัตโนมัติของช่องบันทึกที่เลือก");
        // The cells of this column are translated by the converter attached earlier; only the
        // header is set here.
        BackupReasonColumn.Header = L("Anlass", "Reason", "Motivo", "Motif", "Motivo", "Alasan", "Motivo", "理由", "Причина", "Neden", "原因", "Motivo", "사유", "Powód", "原因", "Причина", "السبب", "कारण", "কারণ", "وجہ", "कारण", "Lý do", "కారణం", "Dalili", "Sababu", "Dahilan", "காரணம்", "وجہ", "Motiv", "Αιτία", "เหตุผล");
        BackupDayColumn.Header = L("Tag", "Day", "Día", "Jour", "Dia", "Hari", "Giorno", "日", "День", "Gün", "游戏日", "Dia", "일차", "Dzień", "天數", "День", "اليوم", "दिन", "দিন", "دن", "दिवस", "Ngày", "రోజు", "Rana", "Siku", "Araw", "நாள்", "دن", "Ziua", "Ημέρα", "วัน");
        // Header for the time a backup was taken, next to the game day column.
        BackupTimeColumn.Header = L("Zeit", "Time", "Hora", "Heure", "Hora", "Waktu", "Ora", "日時", "Время", "Saat", "时间", "Hora", "시각", "Czas", "時間", "Час", "الوقت", "समय", "সময়", "وقت", "वेळ", "Thời gian", "సమయం", "Lokaci", "Muda", "Oras", "நேரம்", "ویلا", "Ora", "Ώρα", "เวลา");
        BackupSizeColumn.Header = L("Komprimiert", "Compressed", "Comprimido", "Compressé", "Comprimido", "Terkompresi", "Compresso", "圧縮サイズ", "Сжато", "Sıkıştırılmış", "压缩后大小", "Compactado", "압축 크기", "Skompresowany", "壓縮後", "Стиснуто", "مضغوط", "संपीड़ित", "সংকুচিত", "سکیڑا ہوا", "संकुचित", "Đã nén", "కుదించబడింది", "An matsa", "Imebanwa", "Naka-compress", "சுருக்கப்பட்டது", "دبایا ہویا", "Comprimat", "Συμπιεσμένο", "บีบอัดแล้ว");
        // Restoring hands the backup's JSON to the caller like a load; nothing in the slot is
        // overwritten by this window.
        RestoreBackupButton.Content = L("Ausgewählte Sicherung wiederherstellen", "Restore selected backup", "Restaurar copia seleccionada", "Restaurer la sauvegarde sélectionnée", "Restaurar cópia selecionada", "Pulihkan cadangan yang dipilih", "Ripristina il backup selezionato", "選択したバックアップを復元", "Восстановить выбранную копию", "Seçilen yedeği geri yükle", "恢复所选备份", "Restaurar backup selecionado", "선택한 백업 복원", "Przywróć wybraną kopię zapasową", "還原所選備份", "Відновити вибрану резервну копію", "استعادة النسخة الاحتياطية المختارة", "चुना गया बैकअप पुनर्स्थापित करें", "নির্বাচিত ব্যাকআপ পুনরুদ্ধার করুন", "منتخب بیک اپ بحال کریں", "निवडलेला बॅकअप पुनर्संचयित करा", "Khôi phục bản sao lưu đã chọn", "ఎంచుకున్న బ్యాకప్‌ను పునరుద్ధరించండి", "Maido ajiyar tsaro da aka zaɓa", "Rejesha nakala iliyochaguliwa", "Ibalik ang napiling backup", "தேர்ந்தெடுத்த காப்புப்பிரதியை மீட்டெடு", "چنیا گیا بیک اپ بحال کرو", "Restaurează copia de rezervă selectată", "Επαναφορά επιλεγμένου αντιγράφου ασφαλείας", "กู้คืนข้อมูลสำรองที่เลือก");
        // Its handler closes without setting DialogResult.
        CloseWindowButton.Content = L("Fenster schließen", "Close window", "Cerrar ventana", "Fermer la fenêtre", "Fechar janela", "Tutup jendela", "Chiudi finestra", "ウィンドウを閉じる", "Закрыть окно", "Pencereyi kapat", "关闭窗口", "Fechar janela", "창 닫기", "Zamknij okno", "關閉視窗", "Закрити вікно", "إغلاق النافذة", "विंडो बंद करें", "উইন্ডো বন্ধ করুন", "ونڈو بند کریں", "विंडो बंद करा", "Đóng cửa sổ", "విండోను మూసివేయండి", "Rufe taga", "Funga dirisha", "Isara ang window", "சாளரத்தை மூடு", "ونڈو بند کرو", "Închide fereastra", "Κλείσιμο παραθύρου", "ปิดหน้าต่าง");
    }

    /// <summary>
    /// The first fill happens here rather than in the constructor because a constructor cannot
    /// await. async void is required by the event signature.
    /// </summary>
    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // No slot id is passed, so the first slot the database lists ends up selected.
        await RefreshSlotsAsync();
    }

    /// <summary>
    /// Reloads the slot list and selects selectSlotId if it is present, otherwise the first slot.
    /// It then refreshes the status line and loads the backups of the chosen slot. Callers that
    /// write a new slot pass its id so the new row ends up selected.
    /// </summary>
    private async Task RefreshSlotsAsync(string? selectSlotId = null)
    {
        // The result needs Count and LINQ enumeration; it is used both as the grid source and for
        // the lookup below.
        var slots = await _database.ListSlotsAsync();
        // Replacing ItemsSource gives the grid a new collection, so rows from the previous list,
        // including deleted slots, disappear.
        SlotsGrid.ItemsSource = slots;
        // A null selectSlotId normally matches nothing and falls through to the first slot. With
        // an empty list both lookups return null, and nothing is selected.
        var selected = slots.FirstOrDefault(x => x.SlotId == selectSlotId) ?? slots.FirstOrDefault();
        // Setting the selection can raise SlotsGrid_SelectionChanged, which starts its own backup
        // query for the same slot alongside the call at the end of this method.
        SlotsGrid.SelectedItem = selected;
        // Always overwrites the status line with the slot count. Handlers that show a success
        // message must therefore set it after awaiting this method, or their message would be
        // lost.
        StatusText.Text = L($"{slots.Count} Speicherplatz/‑plätze · Datenbank mit SHA-256-Prüfung", $"{slots.Count} save slot(s) · database with SHA-256 verification", $"{slots.Count} espacio(s) de guardado · base de datos con verificación SHA-256", $"{slots.Count} emplacement(s) de sauvegarde · base de données avec vérification SHA-256", $"{slots.Count} espaço(s) de gravação · base de dados com verificação SHA-256", $"{slots.Count} slot penyimpanan · basis data dengan verifikasi SHA-256", $"{slots.Count} slot di salvataggio · database con verifica SHA-256", $"保存枠 {slots.Count} · SHA-256検証付きデータベース", $"Ячеек сохранения: {slots.Count} · база данных с проверкой SHA-256", $"{slots.Count} kayıt yuvası · SHA-256 doğrulamalı veritabanı", $"{slots.Count} 个存档位 · 带 SHA-256 校验的数据库", $"{slots.Count} espaço(s) de salvamento · banco de dados com verificação SHA-256", $"저장 슬롯 {slots.Count}개 · SHA-256 검증 데이터베이스", $"Miejsca zapisu: {slots.Count} · baza danych z weryfikacją SHA-256", $"{slots.Count} 個存檔位置 · 具 SHA-256 驗證的資料庫", $"Комірок збереження: {slots.Count} · база даних із перевіркою SHA-256", $"خانات الحفظ: {slots.Count} · قاعدة بيانات مع تحقق SHA-256", $"{slots.Count} सेव स्लॉट · SHA-256 सत्यापन वाला डेटाबेस", $"{slots.Count}টি সংরক্ষণ স্লট · SHA-256 যাচাইসহ ডেটাবেস", $"{slots.Count} محفوظ کرنے کے سلاٹ · SHA-256 تصدیق والا ڈیٹابیس", $"{slots.Count} जतन स्लॉट · SHA-256 पडताळणीसह डेटाबेस", $"{slots.Count} ô lưu · cơ sở dữ liệu có xác minh SHA-256", $"{slots.Count} సేవ్ స్లాట్లు · SHA-256 ధృవీకరణతో డేటాబేస్", $"Wuraren ajiya {slots.Count} · rumbun bayanai mai tabbatarwar SHA-256", $"Nafasi {slots.Count} za kuhifadhi · hifadhidata yenye uthibitisho wa SHA-256", $"{slots.Count} save slot · database na may beripikasyong SHA-256", $"{slots.Count} சேமிப்பு இடங்கள் · SHA-256 சரிபார்ப்புடன் தரவுத்தளம்", $"{slots.Count} محفوظ سلاٹ · SHA-256 تصدیق والا ڈیٹا بیس", $"{slots.Count} loc(uri) de salvare · bază de date cu verificare SHA-256", $"{slots.Count} θέση(-εις) αποθήκευσης · βάση δεδομένων με επαλήθευση SHA-256", $"{slots.Count} ช่องบันทึก · ฐานข้อมูลพร้อมการตรวจสอบ SHA-256");
        // The explicit call keeps the backup list in step with the chosen slot even if no
        // selection event is raised, for example when the list is empty. The guard in
        // RefreshBackupsAsync makes a second, overlapping query harmless.
        await RefreshBackupsAsync(selected?.SlotId);
    }

    /// <summary>
    /// Loads the backups of one slot into the backup grid, or clears the grid when slotId is null
    /// or blank.
    /// </summary>
    private async Task RefreshBackupsAsync(string? slotId)
    {
        // A null or blank id never reaches the database: it gives an empty array, which clears the
        // grid. For example, a cleared selection passes null, and the backup grid empties.
        var backups = string.IsNullOrWhiteSpace(slotId)
            ? Array.Empty<SaveBackupSummary>()
            : await _database.ListBackupsAsync(slotId);
        // A query for a slot that is no longer selected, because another slot was picked while it
        // ran, leaves the list to the newer query.
        if ((SlotsGrid.SelectedItem as SaveSlotSummary)?.SlotId != slotId) return;
        // Reached only when slotId still matches the selection. With nothing selected and a null
        // slotId both sides are null, so the empty array is shown.
        BackupsGrid.ItemsSource = backups;
    }

    /// <summary>
    /// Each selection change starts a backup query. Quick clicks can leave several in flight, and
    /// the check in RefreshBackupsAsync keeps only the one for the current slot.
    /// </summary>
    private async void SlotsGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // A null selection, or a row that is not a SaveSlotSummary, passes null and empties the
        // backup grid.
        await RefreshBackupsAsync((SlotsGrid.SelectedItem as SaveSlotSummary)?.SlotId);
    }

    /// <summary>
    /// Stores the snapshot passed to the constructor as a new slot named from the text box, then
    /// refreshes the grids with the new slot selected.
    /// </summary>
    private async void SaveCurrent_Click(object sender, RoutedEventArgs e)
    {
        // A null, empty or whitespace-only snapshot is rejected with a warning, and nothing
        // reaches the database.
        if (string.IsNullOrWhiteSpace(_currentGameJson))
        {
            MessageBox.Show(L("Der aktuelle Spielstand konnte nicht aus der Oberfläche gelesen werden.", "The current game could not be read from the interface.", "No se pudo leer la partida actual desde la interfaz.", "Impossible de lire la partie actuelle depuis l'interface.", "Não foi possível ler o jogo atual a partir da interface.", "Permainan saat ini tidak dapat dibaca dari antarmuka.", "Impossibile leggere la partita attuale dall'interfaccia.", "画面から現在のゲームを読み取れませんでした。", "Не удалось прочитать текущую игру из интерфейса.", "Mevcut oyun arayüzden okunamadı.", "无法从界面读取当前游戏。", "Não foi possível ler o jogo atual da interface.", "인터페이스에서 현재 게임을 읽을 수 없습니다.", "Nie udało się odczytać bieżącej gry z interfejsu.", "無法從介面讀取目前遊戲。", "Не вдалося прочитати поточну гру з інтерфейсу.", "تعذرت قراءة اللعبة الحالية من الواجهة.", "इंटरफ़ेस से वर्तमान खेल पढ़ा नहीं जा सका।", "ইন্টারফেস থেকে বর্তমান খেলা পড়া যায়নি।", "انٹرفیس سے موجودہ کھیل پڑھا نہیں جا سکا۔", "इंटरफेसमधून सध्याचा खेळ वाचता आला नाही.", "Không thể đọc trò chơi hiện tại từ giao diện.", "ఇంటర్‌ఫేస్ నుండి ప్రస్తుత గేమ్‌ను చదవడం సాధ్యం కాలేదు.", "Ba a iya karanta wasan yanzu daga fuskar manhaja ba.", "Mchezo wa sasa haukuweza kusomwa kutoka kiolesura.", "Hindi mabasa ang kasalukuyang laro mula sa interface.", "தற்போதைய விளையாட்டை இடைமுகத்திலிருந்து படிக்க முடியவில்லை.", "موجودہ کھیڈ انٹرفیس توں پڑھی نئیں جا سکی۔", "Jocul curent nu a putut fi citit din interfață.", "Δεν ήταν δυνατή η ανάγνωση του τρέχοντος παιχνιδιού από τη διεπαφή.", "ไม่สามารถอ่านเกมปัจจุบันจากหน้าจอได้"), L("Speichern", "Save", "Guardar", "Enregistrer", "Guardar", "Simpan", "Salva", "保存", "Сохранить", "Kaydet", "保存", "Salvar", "저장", "Zapisz", "儲存", "Зберегти", "حفظ", "सहेजें", "সংরক্ষণ করুন", "محفوظ کریں", "जतन करा", "Lưu", "సేవ్ చేయండి", "Ajiye", "Hifadhi", "I-save", "சேமி", "محفوظ کرو", "Salvează", "Αποθήκευση", "บันทึก"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Trimmed first, so outer spaces neither count toward the minimum nor end up in the stored
        // name.
        var displayName = SlotNameTextBox.Text.Trim();
        // For example, " A " trims to "A" of length 1 and is rejected, while "A1" passes. Length
        // counts UTF-16 code units, so a single character outside the basic plane already counts
        // as two.
        if (displayName.Length < 2)
        {
            MessageBox.Show(L("Bitte geben Sie einen Namen mit mindestens zwei Zeichen ein.", "Please enter a name with at least two characters.", "Introduzca un nombre de al menos dos caracteres.", "Saisissez un nom d'au moins deux caractères.", "Introduza um nome com pelo menos dois caracteres.", "Masukkan nama dengan setidaknya dua karakter.", "Inserisca un nome di almeno due caratteri.", "2文字以上の名前を入力してください。", "Введите название не короче двух символов.", "Lütfen en az iki karakterden oluşan bir ad girin.", "请输入至少两个字符的名称。", "Digite um nome com pelo menos dois caracteres.", "두 글자 이상의 이름을 입력하세요.", "Wpisz nazwę zawierającą co najmniej dwa znaki.", "請輸入至少兩個字元的名稱。", "Введіть назву щонайменше з двох символів.", "يرجى إدخال اسم من حرفين على الأقل.", "कृपया कम से कम दो अक्षरों का नाम दर्ज करें।", "অনুগ্রহ করে অন্তত দুই অক্ষরের একটি নাম লিখুন।", "براہ کرم کم از کم دو حروف کا نام درج کریں۔", "कृपया किमान दोन अक्षरांचे नाव लिहा.", "Vui lòng nhập tên có ít nhất hai ký tự.", "దయచేసి కనీసం రెండు అక్షరాల పేరును నమోదు చేయండి.", "Don Allah ka shigar da suna mai aƙalla haruffa biyu.", "Tafadhali ingiza jina lenye angalau herufi mbili.", "Pakilagay ang pangalang may hindi bababa sa dalawang character.", "குறைந்தது இரண்டு எழுத்துகள் கொண்ட பெயரை உள்ளிடவும்.", "مہربانی کر کے گھٹ توں گھٹ دو اکھراں والا ناں درج کرو۔", "Te rugăm să introduci un nume de cel puțin două caractere.", "Εισαγάγετε όνομα με τουλάχιστον δύο χαρακτήρες.", "โปรดป้อนชื่ออย่างน้อยสองตัวอักษร"), L("Speichern", "Save", "Guardar", "Enregistrer", "Guardar", "Simpan", "Salva", "保存", "Сохранить", "Kaydet", "保存", "Salvar", "저장", "Zapisz", "儲存", "Зберегти", "حفظ", "सहेजें", "সংরক্ষণ করুন", "محفوظ کریں", "जतन करा", "Lưu", "సేవ్ చేయండి", "Ajiye", "Hifadhi", "I-save", "சேமி", "محفوظ کرو", "Salvează", "Αποθήκευση", "บันทึก"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // A fresh id for every save, so saving never overwrites an existing slot, even with the
        // same name. The "N" format gives 32 hex digits without hyphens, for example "slot-"
        // followed by them.
        var slotId = $"slot-{Guid.NewGuid():N}";
        // The id, the JSON and the display name go to the database together. The name is stored as
        // typed, not translated.
        await _database.SaveGameAsync(slotId, _currentGameJson, displayName);
        // Passing the new id makes that slot the selected row and loads its backups.
        await RefreshSlotsAsync(slotId);
        // Set after the refresh, because RefreshSlotsAsync replaces the status line with the slot
        // count.
        StatusText.Text = L($"„{displayName}“ wurde sicher gespeichert.", $"“{displayName}” was saved securely.", $"«{displayName}» se ha guardado de forma segura.", $"« {displayName} » a été enregistré en toute sécurité.", $"\"{displayName}\" foi guardado em segurança.", $"\"{displayName}\" telah disimpan dengan aman.", $"«{displayName}» è stata salvata in modo sicuro.", $"「{displayName}」を安全に保存しました。", $"«{displayName}» надежно сохранено.", $"\"{displayName}\" güvenli şekilde kaydedildi.", $"“{displayName}”已安全保存。", $"“{displayName}” foi salvo com segurança.", $"“{displayName}”을(를) 안전하게 저장했습니다.", $"„{displayName}” został bezpiecznie zapisany.", $"「{displayName}」已安全儲存。", $"«{displayName}» надійно збережено.", $"تم حفظ «{displayName}» بأمان.", $"\"{displayName}\" सुरक्षित रूप से सहेजा गया।", $"\"{displayName}\" নিরাপদে সংরক্ষিত হয়েছে।", $"\"{displayName}\" محفوظ طریقے سے محفوظ ہو گیا۔", $"\"{displayName}\" सुरक्षितपणे जतन झाला.", $"\"{displayName}\" đã được lưu an toàn.", $"\"{displayName}\" సురక్షితంగా సేవ్ అయింది.", $"An ajiye \"{displayName}\" lafiya.", $"\"{displayName}\" umehifadhiwa kwa usalama.", $"Ligtas na na-save ang \"{displayName}\".", $"\"{displayName}\" பாதுகாப்பாகச் சேமிக்கப்பட்டது.", $"\"{displayName}\" محفوظ طریقے نال سانبھ لئی گئی۔", $"„{displayName}” a fost salvat în siguranță.", $"Το «{displayName}» αποθηκεύτηκε με ασφάλεια.", $"บันทึก “{displayName}” อย่างปลอดภัยแล้ว");
    }

    /// <summary>
    /// Reads the selected slot's JSON and, if there is any, closes the window with a positive
    /// result so the caller can take SelectedGameJson.
    /// </summary>
    private async void LoadSlot_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected slot the click does nothing, and no message is shown.
        if (SlotsGrid.SelectedItem is not SaveSlotSummary slot) return;
        SelectedGameJson = await _database.LoadGameAsync(slot.SlotId);
        // A null result leaves the window open with SelectedGameJson null, so a caller never gets
        // a positive result without JSON.
        if (SelectedGameJson == null) return;
        // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog returns
        // true.
        DialogResult = true;
    }

    /// <summary>
    /// After a yes/no confirmation, reads one backup's JSON and returns it like a loaded slot. The
    /// slot itself is left unchanged by this window.
    /// </summary>
    private async void RestoreBackup_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected backup the click does nothing.
        if (BackupsGrid.SelectedItem is not SaveBackupSummary backup) return;
        // Any answer other than Yes, including closing the message box, cancels before the
        // database is read. The question shows the backup's game day.
        if (MessageBox.Show(L($"Sicherung von Tag {backup.GameDay} laden?", $"Load the backup from day {backup.GameDay}?", $"¿Cargar la copia de seguridad del día {backup.GameDay}?", $"Charger la sauvegarde du jour {backup.GameDay} ?", $"Carregar a cópia de segurança do dia {backup.GameDay}?", $"Muat cadangan dari hari {backup.GameDay}?", $"Caricare il backup del giorno {backup.GameDay}?", $"{backup.GameDay}日目のバックアップを読み込みますか？", $"Загрузить резервную копию дня {backup.GameDay}?", $"{backup.GameDay}. günün yedeği yüklensin mi?", $"载入第 {backup.GameDay} 天的备份？", $"Carregar o backup do dia {backup.GameDay}?", $"{backup.GameDay}일차 백업을 불러올까요?", $"Wczytać kopię zapasową z dnia {backup.GameDay}?", $"要載入第 {backup.GameDay} 天的備份嗎？", $"Завантажити резервну копію дня {backup.GameDay}?", $"تحميل النسخة الاحتياطية من اليوم {backup.GameDay}؟", $"दिन {backup.GameDay} का बैकअप लोड करें?", $"দিন {backup.GameDay}-এর ব্যাকআপ লোড করবেন?", $"دن {backup.GameDay} کا بیک اپ لوڈ کریں؟", $"दिवस {backup.GameDay} चा बॅकअप लोड करायचा?", $"Tải bản sao lưu của ngày {backup.GameDay}?", $"రోజు {backup.GameDay} బ్యాకప్‌ను లోడ్ చేయాలా?", $"A loda ajiyar tsaro ta rana {backup.GameDay}?", $"Pakia nakala ya akiba ya siku {backup.GameDay}?", $"I-load ang backup mula araw {backup.GameDay}?", $"நாள் {backup.GameDay}-இன் காப்புப்பிரதியை ஏற்றவா?", $"دن {backup.GameDay} دا بیک اپ لوڈ کرنا اے؟", $"Încarci copia de rezervă din ziua {backup.GameDay}?", $"Φόρτωση του αντιγράφου ασφαλείας από την ημέρα {backup.GameDay};", $"โหลดข้อมูลสำรองจากวันที่ {backup.GameDay} หรือไม่?"), L("Sicherung wiederherstellen", "Restore backup", "Restaurar copia de seguridad", "Restaurer la sauvegarde", "Restaurar cópia de segurança", "Pulihkan cadangan", "Ripristina backup", "バックアップを復元", "Восстановить резервную копию", "Yedeği geri yükle", "恢复备份", "Restaurar backup", "백업 복원", "Przywróć kopię zapasową", "還原備份", "Відновити резервну копію", "استعادة النسخة الاحتياطية", "बैकअप पुनर्स्थापित करें", "ব্যাকআপ পুনরুদ্ধার করুন", "بیک اپ بحال کریں", "बॅकअप पुनर्संचयित करा", "Khôi phục bản sao lưu", "బ్యాకప్‌ను పునరుద్ధరించండి", "Maido ajiyar tsaro", "Rejesha nakala ya akiba", "Ibalik ang backup", "காப்புப்பிரதியை மீட்டெடு", "بیک اپ بحال کرو", "Restaurează copia de rezervă", "Επαναφορά αντιγράφου ασφαλείας", "กู้คืนข้อมูลสำรอง"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
        // Looked up by BackupId alone, independent of which slot is selected at the moment.
        SelectedGameJson = await _database.LoadBackupAsync(backup.BackupId);
        // As with a slot load, a missing backup leaves the window open and no result is returned.
        if (SelectedGameJson == null) return;
        DialogResult = true;
    }

    /// <summary>
    /// Lets the user pick a file, checks its content, stores it as a new slot and selects it. Any
    /// failure between reading and storing is shown as a message and leaves the grids as they were.
    /// </summary>
    private async void ImportJson_Click(object sender, RoutedEventArgs e)
    {
        // The filter is pairs of label and pattern separated by '|'. The second pair lets any file
        // be picked, so the content check below, not the extension, decides whether a file is
        // accepted.
        var dialog = new OpenFileDialog
        {
            Title = L("Efesair-Spielstand importieren", "Import Efesair saved game", "Importar partida de Efesair", "Importer une partie Efesair", "Importar jogo guardado do Efesair", "Impor permainan tersimpan Efesair", "Importa partita Efesair", "Efesairのセーブデータをインポート", "Импорт сохранения Efesair", "Efesair kayıtlı oyununu içe aktar", "导入 Efesair 存档", "Importar jogo salvo do Efesair", "Efesair 저장 게임 가져오기", "Importuj zapis gry Efesair", "匯入 Efesair 存檔", "Імпортувати збереження Efesair", "استيراد لعبة Efesair محفوظة", "Efesair सहेजा गया खेल आयात करें", "Efesair সংরক্ষিত খেলা আমদানি করুন", "Efesair محفوظ کھیل درآمد کریں", "Efesair जतन केलेला खेळ आयात करा", "Nhập trò chơi đã lưu Efesair", "Efesair సేవ్ గేమ్‌ను దిగుమతి చేయండి", "Shigo da wasan Efesair da aka ajiye", "Ingiza mchezo wa Efesair uliohifadhiwa", "I-import ang naka-save na laro ng Efesair", "Efesair சேமித்த விளையாட்டை இறக்குமதி செய்", "Efesair دی محفوظ کھیڈ درآمد کرو", "Importă un joc salvat Efesair", "Εισαγωγή αποθηκευμένου παιχνιδιού Efesair", "นำเข้าเกมที่บันทึกไว้ของ Efesair"),
            Filter = L("Efesair-Spielstand (*.json)|*.json|Alle Dateien (*.*)|*.*", "Efesair saved game (*.json)|*.json|All files (*.*)|*.*", "Partida de Efesair (*.json)|*.json|Todos los archivos (*.*)|*.*", "Partie Efesair (*.json)|*.json|Tous les fichiers (*.*)|*.*", "Jogo guardado do Efesair (*.json)|*.json|Todos os ficheiros (*.*)|*.*", "Permainan tersimpan Efesair (*.json)|*.json|Semua berkas (*.*)|*.*", "Partita Efesair (*.json)|*.json|Tutti i file (*.*)|*.*", "Efesairのセーブデータ (*.json)|*.json|すべてのファイル (*.*)|*.*", "Сохранение Efesair (*.json)|*.json|Все файлы (*.*)|*.*", "Efesair kayıtlı oyunu (*.json)|*.json|Tüm dosyalar (*.*)|*.*", "Efesair 存档 (*.json)|*.json|所有文件 (*.*)|*.*", "Jogo salvo do Efesair (*.json)|*.json|Todos os arquivos (*.*)|*.*", "Efesair 저장 게임 (*.json)|*.json|모든 파일 (*.*)|*.*", "Zapis gry Efesair (*.json)|*.json|Wszystkie pliki (*.*)|*.*", "Efesair 存檔 (*.json)|*.json|所有檔案 (*.*)|*.*", "Збереження Efesair (*.json)|*.json|Усі файли (*.*)|*.*", "لعبة Efesair محفوظة (*.json)|*.json|جميع الملفات (*.*)|*.*", "Efesair सहेजा गया खेल (*.json)|*.json|सभी फ़ाइलें (*.*)|*.*", "Efesair সংরক্ষিত খেলা (*.json)|*.json|সব ফাইল (*.*)|*.*", "Efesair محفوظ کھیل (*.json)|*.json|تمام فائلیں (*.*)|*.*", "Efesair जतन केलेला खेळ (*.json)|*.json|सर्व फाइल्स (*.*)|*.*", "Trò chơi đã lưu Efesair (*.json)|*.json|Tất cả tệp (*.*)|*.*", "Efesair సేవ్ గేమ్ (*.json)|*.json|అన్ని ఫైళ్లు (*.*)|*.*", "Wasan Efesair da aka ajiye (*.json)|*.json|Duk fayiloli (*.*)|*.*", "Mchezo wa Efesair uliohifadhiwa (*.json)|*.json|Faili zote (*.*)|*.*", "Naka-save na laro ng Efesair (*.json)|*.json|Lahat ng file (*.*)|*.*", "Efesair சேமித்த விளையாட்டு (*.json)|*.json|அனைத்துக் கோப்புகளும் (*.*)|*.*", "Efesair محفوظ کھیڈ (*.json)|*.json|ساریاں فائلاں (*.*)|*.*", "Joc salvat Efesair (*.json)|*.json|Toate fișierele (*.*)|*.*", "Αποθηκευμένο παιχνίδι Efesair (*.json)|*.json|Όλα τα αρχεία (*.*)|*.*", "เกมที่บันทึกไว้ของ Efesair (*.json)|*.json|ไฟล์ทั้งหมด (*.*)|*.*"),
        };
        // ShowDialog returns a nullable bool; anything other than true, such as a cancel, ends the
        // handler before the try block.
        if (dialog.ShowDialog(this) != true) return;
        // Reading, validation and storing share one catch, so a failure at any step skips all
        // later steps. Validation comes before storing, so rejected content never becomes a slot.
        try
        {
            // The whole file is read as text.
            var json = await File.ReadAllTextAsync(dialog.FileName);
            // Called for its effect only. The code relies on any rejection arriving as an
            // exception, which jumps to the catch block before a slot is written.
            DatabaseService.ValidateGameJson(json);
            // The slot name comes from the file name, for example "fleet.json" gives "Import –
            // fleet". The prefix is fixed and not localized.
            var displayName = "Import – " + Path.GetFileNameWithoutExtension(dialog.FileName);
            // A separate "import-" prefix keeps imported slots apart from "slot-" ids made by
            // SaveCurrent_Click. The GUID makes a repeated import of the same file a new slot each
            // time.
            var slotId = $"import-{Guid.NewGuid():N}";
            await _database.SaveGameAsync(slotId, json, displayName);
            // Selects the imported slot; this runs before the success message for the same reason
            // as in SaveCurrent_Click.
            await RefreshSlotsAsync(slotId);
            // Shows the file name with its extension, unlike the slot name built above.
            StatusText.Text = L($"„{Path.GetFileName(dialog.FileName)}“ wurde importiert.", $"“{Path.GetFileName(dialog.FileName)}” was imported.", $"«{Path.GetFileName(dialog.FileName)}» se ha importado.", $"« {Path.GetFileName(dialog.FileName)} » a été importé.", $"\"{Path.GetFileName(dialog.FileName)}\" foi importado.", $"\"{Path.GetFileName(dialog.FileName)}\" telah diimpor.", $"«{Path.GetFileName(dialog.FileName)}» è stato importato.", $"「{Path.GetFileName(dialog.FileName)}」をインポートしました。", $"«{Path.GetFileName(dialog.FileName)}» импортировано.", $"\"{Path.GetFileName(dialog.FileName)}\" içe aktarıldı.", $"“{Path.GetFileName(dialog.FileName)}”已导入。", $"“{Path.GetFileName(dialog.FileName)}” foi importado.", $"“{Path.GetFileName(dialog.FileName)}”을(를) 가져왔습니다.", $"Zaimportowano „{Path.GetFileName(dialog.FileName)}”.", $"已匯入「{Path.GetFileName(dialog.FileName)}」。", $"«{Path.GetFileName(dialog.FileName)}» імпортовано.", $"تم استيراد «{Path.GetFileName(dialog.FileName)}».", $"\"{Path.GetFileName(dialog.FileName)}\" आयात किया गया।", $"\"{Path.GetFileName(dialog.FileName)}\" আমদানি করা হয়েছে।", $"\"{Path.GetFileName(dialog.FileName)}\" درآمد ہو گیا۔", $"\"{Path.GetFileName(dialog.FileName)}\" आयात झाला.", $"Đã nhập \"{Path.GetFileName(dialog.FileName)}\".", $"\"{Path.GetFileName(dialog.FileName)}\" దిగుమతి అయింది.", $"An shigo da \"{Path.GetFileName(dialog.FileName)}\".", $"\"{Path.GetFileName(dialog.FileName)}\" imeingizwa.", $"Na-import ang \"{Path.GetFileName(dialog.FileName)}\".", $"\"{Path.GetFileName(dialog.FileName)}\" இறக்குமதி செய்யப்பட்டது.", $"\"{Path.GetFileName(dialog.FileName)}\" درآمد ہو گئی۔", $"„{Path.GetFileName(dialog.FileName)}” a fost importat.", $"Το «{Path.GetFileName(dialog.FileName)}» εισήχθη.", $"นำเข้า “{Path.GetFileName(dialog.FileName)}” แล้ว");
        }
        catch (Exception ex) { MessageBox.Show(StoredTextConverter.Translate(ex.Message, _language), L("Import fehlgeschlagen", "Import failed", "Error al importar", "Échec de l'importation", "Falha na importação", "Impor gagal", "Importazione non riuscita", "インポートに失敗しました", "Ошибка импорта", "İçe aktarma başarısız", "导入失败", "Falha na importação", "가져오기 실패", "Import nie powiódł się", "匯入失敗", "Помилка імпорту", "فشل الاستيراد", "आयात विफल", "আমদানি ব্যর্থ", "درآمد ناکام", "आयात अयशस्वी", "Nhập thất bại", "దిగుమతి విఫలమైంది", "Shigowa ta kasa", "Kuingiza kumeshindwa", "Nabigo ang pag-import", "இறக்குமதி தோல்வியடைந்தது", "درآمد ناکام", "Importul a eșuat", "Η εισαγωγή απέτυχε", "นำเข้าไม่สำเร็จ"), MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    /// <summary>
    /// Writes the stored JSON of the selected slot to a file the user chooses, and reports the path
    /// in the status line.
    /// </summary>
    private async void ExportSlot_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected slot no dialog is opened.
        if (SlotsGrid.SelectedItem is not SaveSlotSummary slot) return;
        // The suggested file name joins the airline name, a localized word for day and the game
        // day. For example, airline "Sky" on day 12 gives "Sky-Day-12.json" in English and
        // "Sky-Tag-12.json" in German. Several languages use the English word.
        var dialog = new SaveFileDialog
        {
            Title = L("Efesair-Spielstand exportieren", "Export Efesair saved game", "Exportar partida de Efesair", "Exporter la partie Efesair", "Exportar jogo guardado do Efesair", "Ekspor permainan tersimpan Efesair", "Esporta partita Efesair", "Efesairのセーブデータをエクスポート", "Экспорт сохранения Efesair", "Efesair kayıtlı oyununu dışa aktar", "导出 Efesair 存档", "Exportar jogo salvo do Efesair", "Efesair 저장 게임 내보내기", "Eksportuj zapis gry Efesair", "匯出 Efesair 存檔", "Експортувати збереження Efesair", "تصدير لعبة Efesair محفوظة", "Efesair सहेजा गया खेल निर्यात करें", "Efesair সংরক্ষিত খেলা রপ্তানি করুন", "Efesair محفوظ کھیل برآمد کریں", "Efesair जतन केलेला खेळ निर्यात करा", "Xuất trò chơi đã lưu Efesair", "Efesair సేవ్ గేమ్‌ను ఎగుమతి చేయండి", "Fitar da wasan Efesair da aka ajiye", "Hamisha mchezo wa Efesair uliohifadhiwa", "I-export ang naka-save na laro ng Efesair", "Efesair சேமித்த விளையாட்டை ஏற்றுமதி செய்", "Efesair دی محفوظ کھیڈ برآمد کرو", "Exportă jocul salvat Efesair", "Εξαγωγή αποθηκευμένου παιχνιδιού Efesair", "ส่งออกเกมที่บันทึกไว้ของ Efesair"),
            FileName = L($"{slot.AirlineName}-Tag-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Dia-{slot.GameDay}.json", $"{slot.AirlineName}-Jour-{slot.GameDay}.json", $"{slot.AirlineName}-Dia-{slot.GameDay}.json", $"{slot.AirlineName}-Hari-{slot.GameDay}.json", $"{slot.AirlineName}-Giorno-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Gun-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Dia-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Dzien-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Ziua-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json", $"{slot.AirlineName}-Day-{slot.GameDay}.json"),
            Filter = L("JSON-Spielstand (*.json)|*.json", "JSON saved game (*.json)|*.json", "Partida JSON (*.json)|*.json", "Partie JSON (*.json)|*.json", "Jogo guardado JSON (*.json)|*.json", "Permainan tersimpan JSON (*.json)|*.json", "Partita JSON (*.json)|*.json", "JSONセーブデータ (*.json)|*.json", "Сохранение JSON (*.json)|*.json", "JSON kayıtlı oyunu (*.json)|*.json", "JSON 存档 (*.json)|*.json", "Jogo salvo JSON (*.json)|*.json", "JSON 저장 게임 (*.json)|*.json", "Zapis gry JSON (*.json)|*.json", "JSON 存檔 (*.json)|*.json", "Збереження JSON (*.json)|*.json", "لعبة محفوظة JSON (*.json)|*.json", "JSON सहेजा गया खेल (*.json)|*.json", "JSON সংরক্ষিত খেলা (*.json)|*.json", "JSON محفوظ کھیل (*.json)|*.json", "JSON जतन केलेला खेळ (*.json)|*.json", "Trò chơi đã lưu JSON (*.json)|*.json", "JSON సేవ్ గేమ్ (*.json)|*.json", "Wasan JSON da aka ajiye (*.json)|*.json", "Mchezo wa JSON uliohifadhiwa (*.json)|*.json", "Naka-save na laro sa JSON (*.json)|*.json", "JSON சேமித்த விளையாட்டு (*.json)|*.json", "JSON محفوظ کھیڈ (*.json)|*.json", "Joc salvat JSON (*.json)|*.json", "Αποθηκευμένο παιχνίδι JSON (*.json)|*.json", "เกมที่บันทึกไว้แบบ JSON (*.json)|*.json"),
        };
        // Cancelling ends here, before the database is read.
        if (dialog.ShowDialog(this) != true) return;
        // The JSON is read only after the user has chosen a target, so a cancelled dialog costs no
        // database access.
        var json = await _database.LoadGameAsync(slot.SlotId);
        // A null result ends the export silently: no file is written and no message is shown.
        if (json == null) return;
        // WriteAllTextAsync replaces an existing file and writes UTF-8 without a byte order mark.
        // A failed write, such as a folder without write permission or a file locked by another
        // program, is shown as a message box like a failed import.
        try { await File.WriteAllTextAsync(dialog.FileName, json); }
        catch (Exception ex) { MessageBox.Show(StoredTextConverter.Translate(ex.Message, _language), dialog.Title, MessageBoxButton.OK, MessageBoxImage.Error); return; }
        // Reached only after a successful write, because the catch returns. The full chosen path
        // is shown, not only the file name.
        StatusText.Text = L("Exportiert: " + dialog.FileName, "Exported: " + dialog.FileName, "Exportado: " + dialog.FileName, "Exporté : " + dialog.FileName, "Exportado: " + dialog.FileName, "Diekspor: " + dialog.FileName, "Esportato: " + dialog.FileName, "エクスポートしました: " + dialog.FileName, "Экспортировано: " + dialog.FileName, "Dışa aktarıldı: " + dialog.FileName, "已导出：" + dialog.FileName, "Exportado: " + dialog.FileName, "내보냄: " + dialog.FileName, "Wyeksportowano: " + dialog.FileName, "已匯出：" + dialog.FileName, "Експортовано: " + dialog.FileName, "تم التصدير: " + dialog.FileName, "निर्यात किया गया: " + dialog.FileName, "রপ্তানি করা হয়েছে: " + dialog.FileName, "برآمد ہو گیا: " + dialog.FileName, "निर्यात झाले: " + dialog.FileName, "Đã xuất: " + dialog.FileName, "ఎగుమతి అయింది: " + dialog.FileName, "An fitar: " + dialog.FileName, "Imehamishwa: " + dialog.FileName, "Na-export: " + dialog.FileName, "ஏற்றுமதி செய்யப்பட்டது: " + dialog.FileName, "برآمد ہو گئی: " + dialog.FileName, "Exportat: " + dialog.FileName, "Εξήχθη: " + dialog.FileName, "ส่งออกแล้ว: " + dialog.FileName);
    }

    /// <summary>
    /// Removes the selected slot after a confirmation, then reselects the first remaining slot. The
    /// slot with id "autosave" is refused.
    /// </summary>
    private async void DeleteSlot_Click(object sender, RoutedEventArgs e)
    {
        // Without a selected slot nothing happens.
        if (SlotsGrid.SelectedItem is not SaveSlotSummary slot) return;
        // The check uses the exact id "autosave", not the shown name, so renaming cannot bypass
        // it. That slot can still be loaded and exported.
        if (slot.SlotId == "autosave")
        {
            // Informational only; the handler returns without asking anything.
            MessageBox.Show(L("Der automatische Spielstand bleibt als Sicherheitsbasis erhalten.", "The automatic saved game is kept as a safety baseline.", "La partida automática se conserva como base de seguridad.", "La partie automatique est conservée comme base de sécurité.", "O jogo guardado automático é mantido como base de segurança.", "Permainan tersimpan otomatis dipertahankan sebagai dasar pengaman.", "La partita automatica viene conservata come base di sicurezza.", "自動セーブデータは安全のための基準として残ります。", "Автоматическое сохранение остается как страховочная основа.", "Otomatik kayıtlı oyun güvenlik tabanı olarak korunur.", "自动存档将作为安全基础保留。", "O jogo salvo automático é mantido como base de segurança.", "자동 저장 게임은 안전 기준점으로 유지됩니다.", "Automatyczny zapis gry jest zachowywany jako punkt bezpieczeństwa.", "自動存檔會保留作為安全基準。", "Автоматичне збереження зберігається як безпечна основа.", "تُحفظ اللعبة المحفوظة التلقائية كأساس أمان.", "स्वचालित सहेजा गया खेल सुरक्षा आधार के रूप में रखा जाता है।", "স্বয়ংক্রিয় সংরক্ষিত খেলা নিরাপত্তার ভিত্তি হিসেবে রাখা হয়।", "خودکار محفوظ کھیل حفاظتی بنیاد کے طور پر رکھا جاتا ہے۔", "स्वयंचलित जतन केलेला खेळ सुरक्षा आधार म्हणून ठेवला जातो.", "Trò chơi đã lưu tự động được giữ làm mốc an toàn.", "ఆటోమేటిక్ సేవ్ గేమ్ భద్రతా ఆధారంగా ఉంచబడుతుంది.", "Ana riƙe wasan da aka ajiye ta atomatik a matsayin tushen tsaro.", "Mchezo uliohifadhiwa kiotomatiki unahifadhiwa kama msingi wa usalama.", "Pinananatili ang awtomatikong naka-save na laro bilang batayang pangkaligtasan.", "தானாகச் சேமித்த விளையாட்டு பாதுகாப்பு அடிப்படையாக வைக்கப்படுகிறது.", "خودکار محفوظ کھیڈ حفاظتی بنیاد دے طور تے رکھی جاندی اے۔", "Jocul salvat automat este păstrat ca bază de siguranță.", "Το αυτόματο αποθηκευμένο παιχνίδι διατηρείται ως βάση ασφαλείας.", "เกมที่บันทึกอัตโนมัติจะถูกเก็บไว้เป็นฐานความปลอดภัย"), L("Löschen", "Delete", "Eliminar", "Supprimer", "Eliminar", "Hapus", "Elimina", "削除", "Удалить", "Sil", "删除", "Excluir", "삭제", "Usuń", "刪除", "Видалити", "حذف", "हटाएँ", "মুছুন", "حذف کریں", "हटवा", "Xóa", "తొలగించండి", "Share", "Futa", "Burahin", "நீக்கு", "مٹاؤ", "Șterge", "Διαγραφή", "ลบ"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Translated with the same converter logic as the grid column, so the question names the
        // slot as the user sees it.
        var displayName = StoredTextConverter.Translate(slot.DisplayName, _language);
        // Only Yes continues. No, or closing the box, leaves the slot untouched.
        if (MessageBox.Show(L($"„{displayName}“ endgültig löschen?", $"Permanently delete “{displayName}”?", $"¿Eliminar definitivamente «{displayName}»?", $"Supprimer définitivement « {displayName} » ?", $"Eliminar definitivamente \"{displayName}\"?", $"Hapus \"{displayName}\" secara permanen?", $"Eliminare definitivamente «{displayName}»?", $"「{displayName}」を完全に削除しますか？", $"Удалить «{displayName}» безвозвратно?", $"\"{displayName}\" kalıcı olarak silinsin mi?", $"永久删除“{displayName}”？", $"Excluir “{displayName}” permanentemente?", $"“{displayName}”을(를) 영구 삭제할까요?", $"Trwale usunąć „{displayName}”?", $"要永久刪除「{displayName}」嗎？", $"Остаточно видалити «{displayName}»?", $"حذف «{displayName}» نهائيًا؟", $"\"{displayName}\" को स्थायी रूप से हटाएँ?", $"\"{displayName}\" স্থায়ীভাবে মুছবেন?", $"\"{displayName}\" مستقل طور پر حذف کریں؟", $"\"{displayName}\" कायमचा हटवायचा?", $"Xóa vĩnh viễn \"{displayName}\"?", $"\"{displayName}\"ను శాశ్వతంగా తొలగించాలా?", $"A share \"{displayName}\" har abada?", $"Kweli ufute \"{displayName}\" kabisa?", $"Talaga bang tuluyang burahin ang \"{displayName}\"?", $"\"{displayName}\"-ஐ நிரந்தரமாக நீக்கவா?", $"کیہ \"{displayName}\" ہمیشہ لئی مٹانی اے؟", $"Ștergi definitiv „{displayName}”?", $"Οριστική διαγραφή του «{displayName}»;", $"ลบ “{displayName}” อย่างถาวรหรือไม่?"), L("Speicherplatz löschen", "Delete save slot", "Eliminar espacio de guardado", "Supprimer l'emplacement de sauvegarde", "Eliminar espaço de gravação", "Hapus slot penyimpanan", "Elimina slot di salvataggio", "保存枠を削除", "Удалить ячейку сохранения", "Kayıt yuvasını sil", "删除存档位", "Excluir espaço de salvamento", "저장 슬롯 삭제", "Usuń miejsce zapisu", "刪除存檔位置", "Видалити комірку збереження", "حذف خانة الحفظ", "सेव स्लॉट हटाएँ", "সংরক্ষণ স্লট মুছুন", "محفوظ سلاٹ حذف کریں", "जतन स्लॉट हटवा", "Xóa ô lưu", "సేవ్ స్లాట్‌ను తొలగించండి", "Share wurin ajiya", "Futa nafasi ya kuhifadhi", "Burahin ang save slot", "சேமிப்பு இடத்தை நீக்கு", "محفوظ سلاٹ مٹاؤ", "Șterge locul de salvare", "Διαγραφή θέσης αποθήκευσης", "ลบช่องบันทึก"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
        // The database receives the slot id only. Whether the slot's backups are removed with it
        // is decided there.
        await _database.DeleteSlotAsync(slot.SlotId);
        // No id is passed, since the deleted slot no longer exists; the first remaining slot is
        // selected and its backups are loaded.
        await RefreshSlotsAsync();
    }

    /// <summary>
    /// Closes without setting DialogResult, so a ShowDialog call returns false.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
