/*
 * Turns fixed German texts stored by the program (save-game names, a backup label and save-file
 * error messages) into the display language, for use as a WPF binding converter. Translate maps a
 * language code to a column index and returns the text unchanged if it is null, empty or in an
 * unknown language. Otherwise it swaps a leading import prefix for the localized one, or replaces
 * the whole string from the table. Convert runs string values through Translate with the Language
 * property, and the binding only works one way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace AirlineManager.Desktop;

/// <summary>
/// Set Language before the binding updates, because it is read on every Convert call; the culture
/// argument the binding passes in is ignored.
/// </summary>
public sealed class StoredTextConverter : IValueConverter
{
    /// <summary>
    /// Keys are the exact German stored texts, compared ordinally, so a difference in case, spacing
    /// or punctuation misses the table and the text is returned untranslated. Each value array is
    /// indexed by the number from the switch in Translate, so it needs an entry at every index that
    /// switch can return; a short array throws IndexOutOfRangeException for the higher languages.
    /// </summary>
    private static readonly Dictionary<string, string[]> Texts = new(StringComparer.Ordinal)
        {
            ["Automatische Tagessicherung"] = new[] { "Automatic daily backup", "Copia de seguridad diaria automática", "Sauvegarde journalière automatique", "Cópia de segurança diária automática", "Cadangan harian otomatis", "Backup giornaliero automatico", "毎日の自動バックアップ", "Автоматическая ежедневная копия", "Otomatik günlük yedek", "每日自动备份", "Backup diário automático", "자동 일일 백업", "Automatyczna kopia dzienna", "每日自動備份", "Автоматична щоденна копія", "نسخة احتياطية يومية تلقائية", "स्वचालित दैनिक बैकअप", "স্বয়ংক্রিয় দৈনিক ব্যাকআপ", "خودکار روزانہ بیک اپ", "स्वयंचलित दैनिक बॅकअप", "Sao lưu tự động hằng ngày", "ఆటోమేటిక్ రోజువారీ బ్యాకప్", "Ajiyar tsaro ta yau da kullum ta atomatik", "Nakala ya akiba ya kila siku ya kiotomatiki", "Awtomatikong pang-araw-araw na backup", "தானியங்கித் தினசரி காப்புப்பிரதி", "خودکار روزانہ بیک اپ", "Copie de rezervă zilnică automată", "Αυτόματο ημερήσιο αντίγραφο ασφαλείας", "ข้อมูลสำรองอัตโนมัติรายวัน" },
            ["Automatischer Spielstand"] = new[] { "Automatic saved game", "Partida automática", "Partie automatique", "Jogo guardado automático", "Permainan tersimpan otomatis", "Partita automatica", "自動セーブデータ", "Автоматическое сохранение", "Otomatik kayıtlı oyun", "自动存档", "Jogo salvo automático", "자동 저장 게임", "Automatyczny zapis gry", "自動存檔", "Автоматичне збереження", "لعبة محفوظة تلقائيًا", "स्वचालित सहेजा गया खेल", "স্বয়ংক্রিয় সংরক্ষিত খেলা", "خودکار محفوظ کھیل", "स्वयंचलित जतन केलेला खेळ", "Trò chơi đã lưu tự động", "ఆటోమేటిక్ సేవ్ గేమ్", "Wasan da aka ajiye ta atomatik", "Mchezo uliohifadhiwa kiotomatiki", "Awtomatikong naka-save na laro", "தானாகச் சேமித்த விளையாட்டு", "خودکار محفوظ کھیڈ", "Joc salvat automat", "Αυτόματο αποθηκευμένο παιχνίδι", "เกมที่บันทึกอัตโนมัติ" },
            ["Unbenannte Airline"] = new[] { "Unnamed airline", "Aerolínea sin nombre", "Compagnie sans nom", "Companhia sem nome", "Maskapai tanpa nama", "Compagnia senza nome", "名前のない航空会社", "Авиакомпания без названия", "Adsız havayolu", "未命名航空公司", "Companhia aérea sem nome", "이름 없는 항공사", "Linia lotnicza bez nazwy", "未命名航空公司", "Авіакомпанія без назви", "شركة طيران بلا اسم", "बिना नाम की एयरलाइन", "নামহীন এয়ারলাইন", "بے نام ایئر لائن", "नाव नसलेली एअरलाइन", "Hãng hàng không chưa đặt tên", "పేరు లేని ఎయిర్‌లైన్", "Kamfanin jirgi marar suna", "Shirika la ndege lisilo na jina", "Airline na walang pangalan", "பெயரில்லா விமான நிறுவனம்", "بے ناں ایئرلائن", "Companie aeriană fără nume", "Αεροπορική εταιρεία χωρίς όνομα", "สายการบินไม่มีชื่อ" },
            ["Mein Spielstand"] = new[] { "My saved game", "Mi partida", "Ma partie", "O meu jogo", "Permainan saya", "La mia partita", "マイセーブデータ", "Мое сохранение", "Kayıtlı oyunum", "我的存档", "Meu jogo salvo", "내 저장 게임", "Mój zapis gry", "我的存檔", "Моє збереження", "لعبتي المحفوظة", "मेरा सहेजा गया खेल", "আমার সংরক্ষিত খেলা", "میرا محفوظ کھیل", "माझा जतन केलेला खेळ", "Trò chơi đã lưu của tôi", "నా సేవ్ గేమ్", "Wasan da na ajiye", "Mchezo wangu uliohifadhiwa", "Ang aking naka-save na laro", "நான் சேமித்த விளையாட்டு", "میری محفوظ کھیڈ", "Jocul meu salvat", "Το αποθηκευμένο παιχνίδι μου", "เกมที่ฉันบันทึกไว้" },
            ["Die Prüfsumme des Spielstands ist ungültig."] = new[] { "The saved game checksum is invalid.", "La suma de comprobación de la partida no es válida.", "La somme de contrôle de la partie n'est pas valide.", "A soma de verificação do jogo guardado é inválida.", "Checksum permainan tersimpan tidak valid.", "Il checksum della partita salvata non è valido.", "セーブデータのチェックサムが無効です。", "Контрольная сумма сохранения недействительна.", "Kayıtlı oyunun sağlama toplamı geçersiz.", "存档的校验和无效。", "A soma de verificação do jogo salvo é inválida.", "저장 게임의 체크섬이 올바르지 않습니다.", "Suma kontrolna zapisu gry jest nieprawidłowa.", "存檔的檢查碼無效。", "Контрольна сума збереження недійсна.", "مجموع التحقق للعبة المحفوظة غير صالح.", "सहेजे गए खेल का चेकसम अमान्य है।", "সংরক্ষিত খেলার চেকসাম অবৈধ।", "محفوظ کھیل کا چیک سم غلط ہے۔", "जतन केलेल्या खेळाचा चेकसम अवैध आहे.", "Mã kiểm tra của trò chơi đã lưu không hợp lệ.", "సేవ్ గేమ్ చెక్‌సమ్ చెల్లదు.", "Lambar binciken wasan da aka ajiye ba ta da inganci.", "Namba ya ukaguzi ya mchezo uliohifadhiwa si halali.", "Hindi wasto ang checksum ng naka-save na laro.", "சேமித்த விளையாட்டின் சரிபார்ப்புத் தொகை செல்லாதது.", "محفوظ کھیڈ دا چیک سم غلط اے۔", "Suma de control a jocului salvat nu este corectă.", "Το άθροισμα ελέγχου του αποθηκευμένου παιχνιδιού είναι λάθος.", "ค่าตรวจสอบของเกมที่บันทึกไว้ไม่ถูกต้อง" },
            ["Die Datei ist kein gültiger Zalrifen-Spielstand."] = new[] { "The file is not a valid Zalrifen saved game.", "El archivo no es una partida válida de Zalrifen.", "Le fichier n'est pas une partie Zalrifen valide.", "O ficheiro não é um jogo guardado válido do Zalrifen.", "Berkas ini bukan permainan tersimpan Zalrifen yang valid.", "Il file non è una partita Zalrifen valida.", "このファイルは有効なZalrifenのセーブデータではありません。", "Файл не является действительным сохранением Zalrifen.", "Dosya geçerli bir Zalrifen kayıtlı oyunu değil.", "该文件不是有效的 Zalrifen 存档。", "O arquivo não é um jogo salvo válido do Zalrifen.", "이 파일은 올바른 Zalrifen 저장 게임이 아닙니다.", "Plik nie jest prawidłowym zapisem gry Zalrifen.", "此檔案不是有效的 Zalrifen 存檔。", "Файл не є дійсним збереженням Zalrifen.", "الملف ليس لعبة Zalrifen محفوظة صالحة.", "यह फ़ाइल मान्य Zalrifen सहेजा गया खेल नहीं है।", "ফাইলটি বৈধ Zalrifen সংরক্ষিত খেলা নয়।", "یہ فائل درست Zalrifen محفوظ کھیل نہیں ہے۔", "ही फाइल वैध Zalrifen जतन केलेला खेळ नाही.", "Tệp này không phải trò chơi đã lưu Zalrifen hợp lệ.", "ఈ ఫైల్ చెల్లుబాటు అయ్యే Zalrifen సేవ్ గేమ్ కాదు.", "Wannan fayil ba wasan Zalrifen da aka ajiye mai inganci ba ne.", "Faili hii si mchezo halali wa Zalrifen uliohifadhiwa.", "Ang file ay hindi wastong naka-save na laro ng Zalrifen.", "இந்தக் கோப்பு செல்லுபடியான Zalrifen சேமித்த விளையாட்டு அல்ல.", "ایہہ فائل Zalrifen دی درست محفوظ کھیڈ نئیں۔", "Fișierul nu este un joc salvat Zalrifen valid.", "Το αρχείο δεν είναι έγκυρο αποθηκευμένο παιχνίδι Zalrifen.", "ไฟล์นี้ไม่ใช่เกมที่บันทึกไว้ของ Zalrifen ที่ถูกต้อง" },
            ["Der automatische Spielstand kann nicht gelöscht werden."] = new[] { "The automatic saved game cannot be deleted.", "La partida automática no se puede eliminar.", "La partie automatique ne peut pas être supprimée.", "O jogo guardado automático não pode ser eliminado.", "Permainan tersimpan otomatis tidak dapat dihapus.", "La partita automatica non può essere eliminata.", "自動セーブデータは削除できません。", "Автоматическое сохранение нельзя удалить.", "Otomatik kayıtlı oyun silinemez.", "自动存档无法删除。", "O jogo salvo automático não pode ser excluído.", "자동 저장 게임은 삭제할 수 없습니다.", "Automatycznego zapisu gry nie można usunąć.", "無法刪除自動存檔。", "Автоматичне збереження не можна видалити.", "لا يمكن حذف اللعبة المحفوظة التلقائية.", "स्वचालित सहेजा गया खेल हटाया नहीं जा सकता।", "স্বয়ংক্রিয় সংরক্ষিত খেলা মোছা যায় না।", "خودکار محفوظ کھیل حذف نہیں ہو سکتا۔", "स्वयंचलित जतन केलेला खेळ हटवता येत नाही.", "Không thể xóa trò chơi đã lưu tự động.", "ఆటోమేటిక్ సేవ్ గేమ్‌ను తొలగించలేము.", "Ba za a iya share wasan da aka ajiye ta atomatik ba.", "Mchezo uliohifadhiwa kiotomatiki hauwezi kufutwa.", "Hindi mabubura ang awtomatikong naka-save na laro.", "தானாகச் சேமித்த விளையாட்டை நீக்க முடியாது.", "خودکار محفوظ کھیڈ مٹائی نئیں جا سکدی۔", "Jocul salvat automat nu poate fi șters.", "Το αυτόματο αποθηκευμένο παιχνίδι δεν μπορεί να διαγραφεί.", "ไม่สามารถลบเกมที่บันทึกอัตโนมัติได้" }
        };

    /// <summary>
    /// Shares the index order of the table's arrays: entry 1 is the Spanish prefix because "es"
    /// maps to 1. Every prefix ends with the same en dash and spaces as ImportPrefix, so only the
    /// leading word changes.
    /// </summary>
    private static readonly string[] ImportPrefixes =
    {
        "Import – ", "Importación – ", "Import – ", "Importação – ", "Impor – ", "Importazione – ",
        "インポート – ", "Импорт – ", "İçe aktarma – ", "导入 – ", "Importação – ", "가져오기 – ",
        "Import – ", "匯入 – ", "Імпорт – ", "استيراد – ", "आयात – ", "আমদানি – ", "درآمد – ",
        "आयात – ", "Nhập – ", "దిగుమతి – ", "Shigowa – ", "Kuingiza – ", "Import – ",
        "இறக்குமதி – ", "درآمد – ", "Import – ", "Εισαγωγή – ", "นำเข้า – "
    };

    /// <summary>
    /// The German stored prefix uses an en dash, not a hyphen, so "Import - x" written with a
    /// hyphen is not recognized. This string is identical to entry 0 of ImportPrefixes, so English
    /// output keeps it as is.
    /// </summary>
    private const string ImportPrefix = "Import – ";

    /// <summary>
    /// Defaults to "de", which the switch does not list, so with the default every text passes
    /// through in its stored German form.
    /// </summary>
    public string Language { get; set; } = "de";

    /// <summary>
    /// Returns the input whenever it cannot translate, so callers always get a displayable string
    /// back and never an error or null for non-null input.
    /// </summary>
    public static string Translate(string text, string language)
    {
        // Codes are matched exactly and case-sensitively: "pt-BR" and "zh-TW" have their own
        // columns, but "EN" or "en-US" yield -1 and no translation.
        var languageIndex = language switch
        {
            "en" => 0, "es" => 1, "fr" => 2, "pt" => 3, "id" => 4, "it" => 5, "ja" => 6,
            "ru" => 7, "tr" => 8, "zh" => 9, "pt-BR" => 10, "ko" => 11, "pl" => 12,
            "zh-TW" => 13, "uk" => 14, "ar" => 15, "hi" => 16, "bn" => 17, "ur" => 18, "mr" => 19,
            "vi" => 20, "te" => 21, "ha" => 22, "sw" => 23, "fil" => 24, "ta" => 25,
            "pnb" => 26, "ro" => 27, "el" => 28, "th" => 29, _ => -1
        };
        // Checked before any lookup, so a null text never reaches StartsWith and an unknown
        // language never indexes the arrays.
        if (string.IsNullOrEmpty(text) || languageIndex < 0)
        {
            return text;
        }

        // Import names are stored as the prefix plus free text, so they cannot be whole keys in
        // the table; only the prefix is localized.
        if (text.StartsWith(ImportPrefix, StringComparison.Ordinal))
        {
            // Keeps the suffix untouched, even when it is a German table key: "Import – Mein
            // Spielstand" with "es" (index 1) becomes "Importación – Mein Spielstand".
            return ImportPrefixes[languageIndex] + text[ImportPrefix.Length..];
        }

        // Whole-string lookup. For example, "Unbenannte Airline" with "fr" (index 2) gives
        // "Compagnie sans nom", while any text not in the table comes back unchanged.
        return Texts.TryGetValue(text, out var translations) ? translations[languageIndex] : text;
    }

    /// <summary>
    /// Only strings are translated. Other values, including null, are returned as they came, and
    /// the null-forgiving operator does not change that.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is string text ? Translate(text, Language) : value!;

    /// <summary>
    /// Binding.DoNothing tells WPF to leave the source unchanged, so edits to a bound target never
    /// write translated text back into stored data.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Binding.DoNothing;
}
