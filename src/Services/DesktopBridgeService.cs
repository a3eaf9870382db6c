/*
 * Receives JSON messages from a WebView2 renderer and dispatches them on their "type" field. It
 * does the desktop-side work each type asks for: autosave and day-history persistence, license
 * actions, EIA jet-fuel price lookups, PDF export, and opening mail, web, folder or manual targets
 * through the shell. Every reply goes back to the same WebView as a JSON message built by
 * PostAsync. Saves, day-history saves, restores and clears all take one semaphore. A minimum
 * accepted revision, which only ever rises, lets a restore drop autosaves the renderer sent before
 * it chose to go back a day.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AirlineManager.Desktop.Data;
using AirlineManager.Desktop.Models;
using AirlineManager.Desktop.Licensing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;

namespace AirlineManager.Desktop.Services
{
    public sealed class DesktopBridgeService
    {
        /// <summary>
        /// Persistence target for autosaves and day history. Every call here passes the slot name
        /// "autosave".
        /// </summary>
        private readonly DatabaseService _database;
        private readonly CoreWebView2 _webView;
        /// <summary>
        /// Optional callback. When it is null, "set-zoom" messages are accepted but change nothing.
        /// </summary>
        private readonly Action<double>? _setZoomFactor;
        /// <summary>
        /// Save messages with a revision below this value are acknowledged but not written. It is
        /// read through Interlocked and only raised by AdvanceMinimumAcceptedRevision, so it never
        /// decreases.
        /// </summary>
        private long _minimumAcceptedRevision;
        /// <summary>
        /// One static client shared by every instance, so all fuel-price requests use the same
        /// 12-second timeout and user agent.
        /// </summary>
        private static readonly HttpClient FuelPriceClient = CreateFuelPriceClient();
        private const string EiaSeriesId = "EER_EPJK_PF4_RGC_DPG"; // U.S. Gulf Coast Kerosene-Type Jet Fuel spot price, $/gallon
        private const double GallonsPerBarrel = 42d;
        /// <summary>
        /// Makes the background server license check run at most once per instance, on the first
        /// "license-status" request.
        /// </summary>
        private bool _statusChecked;

        // Only this exact shape of file name is accepted for the support-report bridge.
        private static readonly Regex SupportFileNamePattern = new(
            @"^EFR-\d{8}-\d{6}-[A-Z0-9]{4}\.json$", RegexOptions.Compiled);
        // A realistic upper bound — a report this big would already be hundreds of pages.
        private const int MaxSupportReportChars = 8 * 1024 * 1024;
        /// <summary>
        /// Count of one, so at most one save, history save, restore or clear runs at a time.
        /// Waiting is asynchronous and does not block the UI thread.
        /// </summary>
        private readonly SemaphoreSlim _saveLock = new(1, 1);

        // Fixed, allow-listed external pages: the renderer only ever names a key,
        // the main process resolves the URL.
        private static readonly Dictionary<string, string> StoreLinks = new(StringComparer.Ordinal)
        {
            ["msfs-store"] = "https://www.xbox.com/games/store/microsoft-flight-simulator-2024/9P2VGCTBMM52",
            ["msfs-steam"] = "https://store.steampowered.com/app/2537590/",
            ["xplane"] = "https://www.x-plane.com/",
            ["fsuipc"] = "https://fsuipc.com/",
            // Subscription renewal and referral terms pages; external links are opened only
            // through the bridge, never by following navigation inside the WebView.
            ["renew"] = "https://publisher.example/verlaengern",
            ["referral-terms"] = "https://publisher.example/empfehlen"
        };

        /// <summary>
        /// The WebView is used both to post replies and to print PDFs. The database is the only
        /// store written by save messages.
        /// </summary>
        public DesktopBridgeService(DatabaseService database, CoreWebView2 webView, Action<double>? setZoomFactor = null)
        {
            _database = database;
            _webView = webView;
            _setZoomFactor = setZoomFactor;
        }

        /// <summary>
        /// Because this is an async void event handler, a second message can start being handled
        /// while an earlier one is still awaiting. That is why the persistence paths share
        /// _saveLock. Any exception from the switch is caught below and reported to the renderer
        /// instead of escaping the event.
        /// </summary>
        public async void HandleMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // Malformed JSON throws a JsonException here, which ends up as a "desktop-error"
                // reply.
                using var document = JsonDocument.Parse(e.WebMessageAsJson);
                var root = document.RootElement;
                // A message with no "type" property is dropped without any reply.
                if (!root.TryGetProperty("type", out var typeElement)) return;

                switch (typeElement.GetString())
                {
                    case "save-game":
                        // GetRawText passes the "state" subtree on unchanged as the JSON to store.
                        // A message without a usable revision counts as revision 0.
                        if (root.TryGetProperty("state", out var state))
                            await SaveAsync(state.GetRawText(), ReadRevision(root));
                        break;
                    case "list-saves":
                        await PostSaveSlotsAsync();
                        break;
                    case "save-day-history":
                        if (root.TryGetProperty("state", out var historyState))
                            await SaveDayHistoryAsync(historyState.GetRawText(), ReadRevision(root));
                        break;
                    case "day-history-status":
                        // GetInt32 throws if currentDay is not an integer, and that surfaces as
                        // "desktop-error".
                        if (root.TryGetProperty("currentDay", out var currentDay))
                            await PostDayHistoryStatusAsync(currentDay.GetInt32());
                        break;
                    case "restore-previous-day":
                        if (root.TryGetProperty("currentDay", out var restoreDay))
                        {
                            // The renderer names the exact revision it decided to abandon, so
                            // no revision outside that decision can be suppressed.
                            var discardThrough = root.TryGetProperty("discardThroughRevision", out var value)
                                ? value.GetInt64() : 0L;
                            // When discardThroughRevision is missing, 0 is used, which raises the
                            // minimum to 1. Only saves with revision 0 or below, including those
                            // sent without a revision, are then dropped.
                            await RestorePreviousDayAsync(restoreDay.GetInt32(), discardThrough);
                        }
                        break;
                    case "clear-day-history":
                        await ClearDayHistoryAsync();
                        break;
                    case "license-status":
                        // Status is answered at once from local state. The server check below only
                        // posts again if the state actually changes.
                        await PostLicenseStatusAsync(LicenseService.GetStatus());
                        if (!_statusChecked)
                        {
                            _statusChecked = true;
                            // Background: refresh a stale signed status so a long-running
                            // session notices cancellation. Never blocks or alters the UI.
                            _ = CheckLicenseOnServerAsync();
                        }
                        break;
                    case "install-license":
                        await PostLicenseStatusAsync(
                            LicenseService.Install(root.TryGetProperty("content", out var licenseContent) ? licenseContent.GetString() : null),
                            installed: true);
                        break;
                    case "activate-license":
                        // The returned string is an error text or null. Status is read again
                        // afterwards so the reply reflects whatever the activation changed.
                        string? activateError = await ActivationService.ActivateAsync(AppVersion());
                        await PostLicenseStatusAsync(LicenseService.GetStatus(), activation: activateError);
                        break;
                    case "deactivate-license":
                        string? deactivateError = await ActivationService.DeactivateAsync();
                        await PostLicenseStatusAsync(LicenseService.GetStatus(), deactivation: deactivateError);
                        break;
                    case "referral-info":
                        // Forwards the referral lookup fields one by one under the same message
                        // type the renderer sent.
                        var referral = await ActivationService.GetReferralAsync();
                        await PostAsync(new
                        {
                            type = "referral-info",
                            result = referral.Result,
                            code = referral.Code,
                            credited = referral.Credited,
                            pending = referral.Pending,
                            renewals = referral.Renewals,
                            bars = referral.Bars,
                            licenseId = referral.LicenseId
                        });
                        break;
                    case "save-support-report":
                        // Missing properties arrive as null. Validation of both values happens in
                        // SaveSupportReportAsync.
                        await SaveSupportReportAsync(
                            root.TryGetProperty("fileName", out var reportFileName) ? reportFileName.GetString() : null,
                            root.TryGetProperty("content", out var reportContent) ? reportContent.GetString() : null);
                        break;
                    case "open-support-folder":
                        OpenSupportFolder();
                        break;
                    case "open-mail":
                        OpenMail(root.TryGetProperty("url", out var mailUrl) ? mailUrl.GetString() : null);
                        break;
                    case "open-store":
                        OpenStore(root.TryGetProperty("key", out var storeKey) ? storeKey.GetString() : null);
                        break;
                    case "open-manual":
                        await PostAsync(new
                        {
                            type = "manual-result",
                            opened = OpenManual(root.TryGetProperty("language", out var manualLanguage) ? manualLanguage.GetString() : null)
                        });
                        break;
                    case "quit-app":
                        // Closing runs through the dispatcher so it happens on the UI thread. It
                        // is queued, not awaited, and no reply is posted.
                        Application.Current?.Dispatcher.InvokeAsync(() => Application.Current.MainWindow?.Close());
                        break;
                    case "export-report-pdf":
                        await ExportReportPdfAsync(
                            root.TryGetProperty("fileName", out var pdfFileName) ? pdfFileName.GetString() : null);
                        break;
                    case "set-zoom":
                        // Only these five exact factors are applied. The JSON literal 1.25 parses
                        // to the same double as the C# literal, so exact equality holds. A value
                        // like 1.5 is ignored and gets no reply.
                        if (root.TryGetProperty("factor", out var zoomFactor) && zoomFactor.TryGetDouble(out var factor)
                            && (factor == 0.8 || factor == 0.9 || factor == 1.0 || factor == 1.1 || factor == 1.25))
                            _setZoomFactor?.Invoke(factor);
                        break;
                    case "eia-key-status":
                        await PostEiaKeyStatusAsync();
                        break;
                    case "set-eia-key":
                        await SetEiaKeyAsync(root.TryGetProperty("key", out var keyElement)
                            ? keyElement.GetString() : null);
                        break;
                    case "refresh-fuel-price":
                        await RefreshFuelPriceAsync();
                        break;
                }
            }
            catch (Exception exception)
            {
                // Only the exception's message text is sent back, under the type "desktop-error".
                await PostAsync(new { type = "desktop-error", message = exception.Message });
            }
        }

        private static HttpClient CreateFuelPriceClient()
        {
            // The 12-second timeout bounds how long a fuel-price refresh can wait before it fails
            // into the catch in RefreshFuelPriceAsync.
            var client = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };
            client.DefaultRequestHeaders.UserAgent.ParseAdd("AirlineManagerDesktop/1.33 (+local simulation)");
            return client;
        }

        /// <summary>
        /// The key is kept as a plain text file in the application data directory, separate from
        /// the database.
        /// </summary>
        private static string EiaKeyPath => Path.Combine(AppPaths.DataDirectory, "eia-api-key.txt");
        /// <summary>
        /// Accepts 20 to 64 ASCII letters or digits and nothing else. The same rule applies when
        /// reading and when saving.
        /// </summary>
        private static readonly Regex EiaKeyPattern = new("^[A-Za-z0-9]{20,64}$", RegexOptions.Compiled);

        /// <summary>
        /// Returns null when the file is missing, unreadable, or does not match the pattern, so
        /// callers treat a malformed file exactly like no key. Exceptions other than the two caught
        /// ones propagate.
        /// </summary>
        private static string? ReadEiaKey()
        {
            try
            {
                if (!File.Exists(EiaKeyPath)) return null;
                string key = File.ReadAllText(EiaKeyPath).Trim();
                return EiaKeyPattern.IsMatch(key) ? key : null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>A key is an API access secret. Only ever echo a masked form of it.</summary>
        private static string MaskKey(string key)
            => key.Length > 8 ? key[..4] + "••••" + key[^4..] : "••••";

        /// <summary>
        /// Only the masked form leaves this process. For a stored key, which is always at least 20
        /// characters, that is the first four and last four characters around the dots. "masked" is
        /// empty when no key is configured.
        /// </summary>
        private async Task PostEiaKeyStatusAsync()
        {
            string? key = ReadEiaKey();
            await PostAsync(new { type = "eia-key-status", configured = key != null, masked = key == null ? "" : MaskKey(key) });
        }

        /// <summary>
        /// Empty or whitespace-only input means "remove the key". The file is deleted if present, a
        /// cleared confirmation is posted, then the fresh status follows.
        /// </summary>
        private async Task SetEiaKeyAsync(string? rawKey)
        {
            string key = (rawKey ?? "").Trim();
            if (key.Length == 0)
            {
                if (File.Exists(EiaKeyPath)) File.Delete(EiaKeyPath);
                await PostAsync(new { type = "eia-key-saved", ok = true, cleared = true });
                await PostEiaKeyStatusAsync();
                return;
            }
            // EIA keys are short alphanumeric tokens. Refuse anything else instead of
            // storing arbitrary text that would only ever fail later.
            if (!EiaKeyPattern.IsMatch(key))
            {
                await PostAsync(new { type = "eia-key-saved", ok = false, error = "invalid-format" });
                return;
            }
            // The data directory may not exist yet on first use, so it is created before writing.
            Directory.CreateDirectory(AppPaths.DataDirectory);
            await File.WriteAllTextAsync(EiaKeyPath, key);
            await PostAsync(new { type = "eia-key-saved", ok = true, cleared = false });
            await PostEiaKeyStatusAsync();
        }

        /// <summary>
        /// Every path posts one "fuel-price-result" with an ok flag. Failures carry a code
        /// ("no-key", "key-rejected") or an exception message.
        /// </summary>
        private async Task RefreshFuelPriceAsync()
        {
            string? key = ReadEiaKey();
            if (key == null)
            {
                await PostAsync(new { type = "fuel-price-result", ok = false, code = "no-key", message = "Kein EIA-Schlüssel hinterlegt", fetchedAt = DateTimeOffset.UtcNow });
                return;
            }
            try
            {
                // Asks for the five most recent daily rows of the one series, sorted newest first
                // by period. TryReadEiaPrice's first acceptable row is therefore the newest usable
                // price.
                string url = "https://api.eia.gov/v2/petroleum/pri/spt/data/?api_key=" + Uri.EscapeDataString(key)
                    + "&frequency=daily&data[0]=value&facets[series][]=" + EiaSeriesId
                    + "&sort[0][column]=period&sort[0][direction]=desc&offset=0&length=5";
                using HttpResponseMessage response = await FuelPriceClient.GetAsync(url);
                // The body is read before any status check so the key-rejected test below can look
                // at it.
                string body = await response.Content.ReadAsStringAsync();
                // A 401 or 403, or any other failed response whose body mentions "api_key", is
                // reported as key-rejected instead of as a generic error.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden ||
                    (!response.IsSuccessStatusCode && body.Contains("api_key", StringComparison.OrdinalIgnoreCase)))
                {
                    await PostAsync(new { type = "fuel-price-result", ok = false, code = "key-rejected", message = "Der EIA-Schlüssel wurde abgelehnt", fetchedAt = DateTimeOffset.UtcNow });
                    return;
                }
                // Any remaining non-success status throws an HttpRequestException, which the catch
                // below turns into an ok=false reply.
                response.EnsureSuccessStatusCode();
                if (!TryReadEiaPrice(body, out double dollarsPerGallon, out string period))
                    throw new InvalidOperationException("Die EIA-Antwort enthielt keinen gültigen Preis.");
                // The conversion uses 42 gallons per barrel, rounded to cents. For example, 2.15
                // $/gal becomes 90.30 $/bbl.
                double dollarsPerBarrel = Math.Round(dollarsPerGallon * GallonsPerBarrel, 2);
                await PostAsync(new
                {
                    type = "fuel-price-result",
                    ok = true,
                    dollarsPerBarrel,
                    source = "U.S. EIA · Jet Fuel U.S. Gulf Coast · " + period,
                    period,
                    fetchedAt = DateTimeOffset.UtcNow
                });
            }
            catch (Exception exception)
            {
                // Any occurrence of the key in the exception text is replaced with dots before the
                // text is posted to the renderer.
                string safe = exception.Message.Replace(key, "••••", StringComparison.Ordinal);
                await PostAsync(new { type = "fuel-price-result", ok = false, message = safe, fetchedAt = DateTimeOffset.UtcNow });
            }
        }

        /// <summary>
        /// Reads the latest usable price from an EIA petroleum/pri/spt/data response:
        /// $/gallon, implausible values skipped, period must parse as a date.
        /// </summary>
        internal static bool TryReadEiaPrice(string json, out double dollarsPerGallon, out string period)
        {
            // The out values are set first so a false return always leaves 0 and an empty period.
            // Invalid JSON throws from Parse rather than returning false.
            dollarsPerGallon = 0;
            period = "";
            using var document = JsonDocument.Parse(json);
            // Returns false when the response.data array is absent or is not an array.
            if (!document.RootElement.TryGetProperty("response", out var response)
                || !response.TryGetProperty("data", out var rows)
                || rows.ValueKind != JsonValueKind.Array) return false;
            // Rows are taken in the order given, and the first row that passes every check wins.
            foreach (JsonElement row in rows.EnumerateArray())
            {
                // Only a string series naming a different ID causes a skip. Rows with no series,
                // or a non-string series, are still considered.
                if (row.TryGetProperty("series", out var series) && series.ValueKind == JsonValueKind.String
                    && !string.Equals(series.GetString(), EiaSeriesId, StringComparison.OrdinalIgnoreCase)) continue;
                if (!row.TryGetProperty("value", out var valueElement)) continue;
                double value;
                // Both numeric and string values are accepted. Strings are parsed with the
                // invariant culture, so "2.15" reads the same on any system locale.
                if (valueElement.ValueKind == JsonValueKind.Number) value = valueElement.GetDouble();
                else if (valueElement.ValueKind != JsonValueKind.String
                    || !double.TryParse(valueElement.GetString(), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out value)) continue;
                // The bounds are inclusive: 0.5 and 15 are both accepted.
                if (value < 0.5 || value > 15) continue; // outside any plausible $/gal band
                string candidatePeriod = row.TryGetProperty("period", out var periodElement) && periodElement.ValueKind == JsonValueKind.String
                    ? periodElement.GetString() ?? "" : "";
                // Only the four-two-two digit shape is checked, not whether the digits form a real
                // calendar date.
                if (!Regex.IsMatch(candidatePeriod, @"^\d{4}-\d{2}-\d{2}$")) continue; // not a date
                dollarsPerGallon = value;
                period = candidatePeriod;
                return true;
            }
            // Also returns false for an empty data array.
            return false;
        }

        /// <summary>
        /// Asks the user for a target path, then prints the WebView's current content to a PDF
        /// there. Each outcome posts one "report-pdf-result".
        /// </summary>
        private async Task ExportReportPdfAsync(string? suggestedName)
        {
            // Only file name characters are sanitized; the directory is whatever the user chose.
            string fileName = string.Join("_", (suggestedName ?? "Zalrifen Bericht.pdf")
                .Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).Trim();
            // A name made only of invalid characters, such as "///", leaves nothing and falls back
            // to the default name.
            if (fileName.Length == 0) fileName = "Zalrifen Bericht.pdf";
            if (!fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)) fileName += ".pdf";
            var dialog = new SaveFileDialog
            {
                FileName = fileName,
                DefaultExt = ".pdf",
                Filter = "PDF (*.pdf)|*.pdf",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                AddExtension = true,
                OverwritePrompt = true
            };
            bool? chosen;
            try
            {
                // Yield first so the modal dialog is not opened inside the message handler itself.
                await Task.Yield();
                // Falls back to the current thread's dispatcher when there is no Application. The
                // dialog is owned by the main window when one exists.
                chosen = await (Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher)
                    .InvokeAsync(() =>
                    {
                        var dialogOwner = Application.Current?.MainWindow;
                        return dialogOwner == null ? dialog.ShowDialog() : dialog.ShowDialog(dialogOwner);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception exception)
            {
                await PostAsync(new { type = "report-pdf-result", ok = false, cancelled = false, message = exception.Message });
                return;
            }
            // Both false and null from ShowDialog count as a cancel.
            if (chosen != true)
            {
                // Cancelling is not a failure — the renderer is just told it was cancelled.
                await PostAsync(new { type = "report-pdf-result", ok = false, cancelled = true });
                return;
            }
            try
            {
                // A4 portrait, no header or footer, background colors carried over so the
                // gradients and status colors survive into the PDF.
                CoreWebView2PrintSettings settings = _webView.Environment.CreatePrintSettings();
                settings.Orientation = CoreWebView2PrintOrientation.Portrait;
                settings.PageWidth = 8.27;
                settings.PageHeight = 11.69;
                settings.MarginTop = 0.5;
                settings.MarginBottom = 0.5;
                settings.MarginLeft = 0.45;
                settings.MarginRight = 0.45;
                settings.ShouldPrintBackgrounds = true;
                settings.ShouldPrintHeaderAndFooter = false;
                // A false result is reported as ok=false without a message. Only the bare file
                // name, not the chosen directory, goes back to the renderer.
                bool ok = await _webView.PrintToPdfAsync(dialog.FileName, settings);
                await PostAsync(new
                {
                    type = "report-pdf-result",
                    ok,
                    cancelled = false,
                    fileName = Path.GetFileName(dialog.FileName)
                });
            }
            catch (Exception exception)
            {
                await PostAsync(new { type = "report-pdf-result", ok = false, cancelled = false, message = exception.Message });
            }
        }

        /// <summary>
        /// The revision is checked before taking the lock, to skip waiting, and again inside it,
        /// because a restore may have raised the minimum in the meantime. Unlike SaveAsync, a
        /// dropped snapshot gets no reply at all.
        /// </summary>
        private async Task SaveDayHistoryAsync(string json, long revision)
        {
            if (revision < Interlocked.Read(ref _minimumAcceptedRevision))
                return;
            await _saveLock.WaitAsync();
            try
            {
                if (revision < Interlocked.Read(ref _minimumAcceptedRevision))
                    return;
                await _database.SaveDayHistoryAsync("autosave", json, 30);
                using var document = JsonDocument.Parse(json);
                // This runs after the database write. If game.currentDay is missing, the snapshot
                // is already stored and the resulting exception becomes a "desktop-error" reply.
                int currentDay = document.RootElement.GetProperty("game").GetProperty("currentDay").GetInt32();
                await PostAsync(new { type = "day-history-saved", currentDay });
            }
            finally
            {
                _saveLock.Release();
            }
        }

        /// <summary>
        /// A read-only query taken without the lock. previousAvailable is null when the database
        /// reports no earlier day.
        /// </summary>
        private async Task PostDayHistoryStatusAsync(int currentDay)
        {
            int? previous = await _database.GetPreviousHistoryDayAsync("autosave", currentDay);
            await PostAsync(new { type = "day-history-status", previousAvailable = previous });
        }

        /// <summary>
        /// The whole restore holds the lock, so no autosave can be written between loading the
        /// previous day and raising the minimum revision.
        /// </summary>
        private async Task RestorePreviousDayAsync(int currentDay, long discardThroughRevision)
        {
            await _saveLock.WaitAsync();
            try
            {
                var restored = await _database.RestorePreviousDayAsync("autosave", currentDay);
                if (restored == null)
                {
                    await PostAsync(new { type = "day-history-unavailable" });
                    return;
                }
                // Only now is the autosave slot synchronized to the restored previous-day
                // document. A pending close during this transaction cannot flush the old day.
                AdvanceMinimumAcceptedRevision(checked(discardThroughRevision + 1L));
                using var state = JsonDocument.Parse(restored.Json);
                await PostAsync(new
                {
                    type = "previous-day-restored",
                    gameDay = restored.GameDay,
                    previousDay = restored.PreviousDay,
                    historyAvailable = true,
                    state = state.RootElement.Clone()
                });
            }
            finally
            {
                _saveLock.Release();
            }
        }

        /// <summary>
        /// Holds the lock so a clear cannot interleave with a save or restore. The "nothing
        /// available" status is posted directly, without querying again.
        /// </summary>
        private async Task ClearDayHistoryAsync()
        {
            await _saveLock.WaitAsync();
            try
            {
                await _database.ClearDayHistoryAsync("autosave");
                await PostAsync(new { type = "day-history-status", previousAvailable = (int?)null });
            }
            finally
            {
                _saveLock.Release();
            }
        }

        /// <summary>
        /// A stale save is still acknowledged with its revision but without savedAt, so the
        /// renderer stops waiting for it while the presence of savedAt marks a real write. The
        /// check is repeated inside the lock for the same reason as in SaveDayHistoryAsync.
        /// </summary>
        private async Task SaveAsync(string json, long revision)
        {
            if (revision < Interlocked.Read(ref _minimumAcceptedRevision))
            {
                await PostAsync(new { type = "save-completed", revision });
                return;
            }
            await _saveLock.WaitAsync();
            try
            {
                if (revision < Interlocked.Read(ref _minimumAcceptedRevision))
                {
                    await PostAsync(new { type = "save-completed", revision });
                    return;
                }
                await _database.SaveGameAsync("autosave", json, null);
                await PostAsync(new { type = "save-completed", revision, savedAt = DateTimeOffset.UtcNow });
            }
            finally { _saveLock.Release(); }
        }

        /// <summary>
        /// A missing revision, or one that is not a 64-bit integer, reads as 0.
        /// </summary>
        private static long ReadRevision(JsonElement root)
            => root.TryGetProperty("revision", out var revision) && revision.TryGetInt64(out var value) ? value : 0L;

        /// <summary>
        /// A compare-and-swap loop that only ever raises the value. For example, with current 10
        /// and minimum 42 it sets 42. If another call set 50 in between, the swap fails, the reread
        /// sees 50, and since 50 is at least 42 it returns without lowering it.
        /// </summary>
        private void AdvanceMinimumAcceptedRevision(long minimum)
        {
            long current;
            do
            {
                current = Interlocked.Read(ref _minimumAcceptedRevision);
                if (current >= minimum)
                    return;
            }
            while (Interlocked.CompareExchange(ref _minimumAcceptedRevision, minimum, current) != current);
        }

        /// <summary>
        /// Lists every slot the database reports. It is not limited to "autosave" and does not take
        /// the lock.
        /// </summary>
        private async Task PostSaveSlotsAsync()
        {
            IReadOnlyList<SaveSlotSummary> slots = await _database.ListSlotsAsync();
            await PostAsync(new { type = "save-slots", slots });
        }

        /// <summary>
        /// installed, activation and deactivation tell the renderer which action produced this
        /// status. A null activation or deactivation string means no error text was returned, or
        /// that the reply is not for that action.
        /// </summary>
        private async Task PostLicenseStatusAsync(LicenseInfo info, bool installed = false, string? activation = null, string? deactivation = null)
            => await PostAsync(new
            {
                type = "license-status",
                installed,
                activation,
                deactivation,
                activationAvailable = LicenseKeys.HasServerKey,
                state = info.State,
                name = info.Name,
                email = info.Email,
                edition = info.Edition,
                expires = info.Expires,
                licenseId = info.LicenseId,
                message = info.Message,
                currentMinimumVersion = "2026-11-09",
                trialDays = 30
            });

        /// <summary>
        /// Compares only the State value before and after the server check, and posts only when it
        /// changed. Every exception is swallowed so this background check never reaches the
        /// renderer.
        /// </summary>
        private async Task CheckLicenseOnServerAsync()
        {
            try
            {
                string before = LicenseService.GetStatus().State;
                await ActivationService.CheckStatusAsync(AppVersion());
                LicenseInfo info = LicenseService.GetStatus();
                if (info.State != before)
                    await PostLicenseStatusAsync(info);
            }
            catch (Exception)
            {
            }
        }

        private static string AppVersion()
            => typeof(DesktopBridgeService).Assembly.GetName().Version?.ToString(3) ?? "";

        /// <summary>
        /// Both the report writer and the folder opener use this path under the data directory.
        /// </summary>
        private static string SupportDirectory => Path.Combine(AppPaths.DataDirectory, "Support");

        /// <summary>
        /// The name must be exactly "EFR-", eight digits, a dash, six digits, a dash, four
        /// uppercase letters or digits, then ".json". No path separator can appear, so the file
        /// always lands in the Support folder. Content is limited to 8,388,608 UTF-16 characters.
        /// </summary>
        private async Task SaveSupportReportAsync(string? fileName, string? content)
        {
            if (fileName == null || !SupportFileNamePattern.IsMatch(fileName)
                || content == null || content.Length > MaxSupportReportChars)
            {
                await PostAsync(new { type = "support-report-saved", ok = false, fileName = fileName ?? "" });
                return;
            }
            try
            {
                Directory.CreateDirectory(SupportDirectory);
                // UTF8Encoding(false) writes without a byte-order mark. An existing file with the
                // same name is overwritten.
                await File.WriteAllTextAsync(Path.Combine(SupportDirectory, fileName), content, new System.Text.UTF8Encoding(false));
                await PostAsync(new { type = "support-report-saved", ok = true, fileName });
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                await PostAsync(new { type = "support-report-saved", ok = false, fileName, message = exception.Message });
            }
        }

        /// <summary>Opens the local Support folder in Explorer — no specific file, so nothing
        /// unvalidated ever reaches the shell.</summary>
        private static void OpenSupportFolder()
        {
            // The folder is created first so the shell always has an existing directory to open.
            Directory.CreateDirectory(SupportDirectory);
            Process.Start(new ProcessStartInfo { FileName = SupportDirectory, UseShellExecute = true });
        }

        private static void OpenMail(string? url)
        {
            // Only the exact mailto: prefix the UI builds is forwarded to the shell.
            if (url == null || url.Length > 8000 || !url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) return;
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        /// <summary>Opens a fixed, allow-listed page. Unknown keys are ignored.</summary>
        private static void OpenStore(string? key)
        {
            // Keys are matched case-sensitively. A missing handler for the URL (Win32Exception) is
            // ignored, and no reply is sent either way.
            if (key == null || !StoreLinks.TryGetValue(key, out var url)) return;
            try { Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true }); }
            catch (System.ComponentModel.Win32Exception) { }
        }

        /// <summary>Opens the shipped PDF manual in the requested language (falling back to
        /// English, then German) with the system's default PDF app.</summary>
        private static bool OpenManual(string? language)
        {
            // Candidates are tried in order. For example, "pt-BR" gives pt-BR, pt, en, de. A value
            // that fails the pattern, such as "../x", adds nothing, so only en and de are tried.
            string manualDirectory = Path.Combine(AppContext.BaseDirectory, "Manual");
            var candidates = new List<string>();
            if (language != null && language.Length <= 8 && Regex.IsMatch(language, "^[A-Za-z]{2,3}(-[A-Za-z]{2})?$"))
            {
                candidates.Add(language);
                int dash = language.IndexOf('-');
                if (dash > 0) candidates.Add(language[..dash]);
            }
            candidates.Add("en");
            candidates.Add("de");
            foreach (string code in candidates)
            {
                string path = Path.Combine(manualDirectory, "Zalrifen-Anleitung-" + code + ".pdf");
                // The first existing file is the only one launched. If launching it throws a
                // Win32Exception, the result is false without trying later candidates.
                if (File.Exists(path))
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo { FileName = path, UseShellExecute = true });
                        return true;
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        return false;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Serializes with default options, so the anonymous objects' property names are sent
        /// exactly as written. Posting happens synchronously, and the returned task is already
        /// complete.
        /// </summary>
        private Task PostAsync(object message)
        {
            string json = JsonSerializer.Serialize(message);
            _webView.PostWebMessageAsJson(json);
            return Task.CompletedTask;
        }
    }
}
