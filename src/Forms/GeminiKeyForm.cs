/*
 * Dialog that takes a Gemini API key and accepts it only after GeminiClient.PreferredModelAsync
 * succeeds with it; then the key goes to GeminiKeyStore, the model into the settings, and the
 * dialog closes with OK. OK, also reached by Enter, starts CheckAsync, which locks the field and
 * button while the request runs. Closing the form cancels a pending check through the shared
 * checking source. A failed check shows the exception's message in the status label and unlocks
 * the input again.
 */
using System.ComponentModel;
using System.Diagnostics;
using PDFLight.Classes;

namespace PDFLight.Forms;

/// <summary>
/// Asks for the Gemini API key. OK checks it with Google's model list; a good key is kept
/// (<see cref="GeminiKeyStore"/>) together with the model it should use, a rejected one shows
/// Google's reason and the dialog stays open.
/// </summary>
internal sealed class GeminiKeyForm : Form
{
    /// <summary>
    /// The caller's settings; CheckAsync writes the chosen model into them and saves them.
    /// </summary>
    private readonly AppSettings settings;
    private readonly TextBox textKey = new() { Width = 400, Margin = new Padding(3, 8, 3, 3) };
    private readonly Label labelStatus = new() { AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(3, 6, 3, 6) };
    private readonly Button buttonOK = new() { Text = Lng.T("OK"), MinimumSize = new Size(80, 26), AutoSize = true };
    /// <summary>
    /// Cancel's DialogResult closes the dialog without a handler, passing through OnFormClosing,
    /// which cancels a running check.
    /// </summary>
    private readonly Button buttonCancel = new() { Text = Lng.T("Abbrechen"), DialogResult = DialogResult.Cancel, MinimumSize = new Size(80, 26), AutoSize = true };
    /// <summary>
    /// Set only while CheckAsync waits for the check, so OnFormClosing can cancel it; null
    /// otherwise.
    /// </summary>
    private CancellationTokenSource? checking;

    public GeminiKeyForm(AppSettings settings)
    {
        this.settings = settings;
        Text = Lng.T("Google-Gemini-API-Schlüssel");
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MinimizeBox = MaximizeBox = ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Padding = new Padding(9);

        var intro = new Label
        {
            AutoSize = true, MaximumSize = new Size(400, 0),
            Text = Lng.T("Für Zusammenfassungen und Fragen zum Dokument braucht PDFLight einen API-Schlüssel für Google Gemini. Du bekommst ihn kostenlos in Google AI Studio."),
        };
        // Right-to-left flow puts Cancel, added first, at the right edge with OK to its left.
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill, Margin = Padding.Empty };
        buttons.Controls.AddRange([buttonCancel, buttonOK]);
        var layout = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Fill };
        layout.Controls.AddRange([intro, Link(Lng.T("API-Schlüssel in Google AI Studio erstellen"), GeminiClient.KeyUrl),
            textKey, labelStatus, Link(Lng.T("Nutzungsbedingungen der Gemini API"), GeminiClient.TermsUrl), buttons]);
        Controls.Add(layout);
        ActiveControl = textKey;
        AcceptButton = buttonOK;
        CancelButton = buttonCancel;
        // OK has no DialogResult, so a click does not close the form; only a successful check sets
        // DialogResult.
        buttonOK.Click += async (_, _) => await CheckAsync();
    }

    /// <summary>The key that was checked and saved.</summary>
    public string Key { get; private set; } = string.Empty;

    /// <summary>A link that opens the address in the browser; where none starts, nothing happens.</summary>
    private static LinkLabel Link(string text, string url)
    {
        var link = new LinkLabel { Text = text, AutoSize = true, Margin = new Padding(3, 6, 3, 3) };
        link.LinkClicked += (_, _) =>
        {
            // Shell execution lets the system open the address; the listed exceptions, thrown when
            // nothing can start, are swallowed.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or FileNotFoundException) { }
        };
        return link;
    }

    private async Task CheckAsync()
    {
        // The key is trimmed, so spaces pasted around it are neither checked nor stored.
        string key = textKey.Text.Trim();
        // With OK disabled, no second check can start while one is pending.
        textKey.Enabled = buttonOK.Enabled = false;
        // Resets the red a previous failure left on the status.
        labelStatus.ForeColor = ForeColor;
        labelStatus.Text = Lng.T("Der Schlüssel wird geprüft…");
        // The finally block clears checking before the using disposes the source, so OnFormClosing
        // never cancels a disposed source.
        using var cancel = checking = new CancellationTokenSource();
        try
        {
            string? model = await GeminiClient.PreferredModelAsync(key, cancel.Token);
            // The key is saved before the settings; if saving it throws one of the caught
            // exceptions, its message shows and no model is stored.
            GeminiKeyStore.Save(key);
            // A null model from the check falls back to DefaultModel.
            settings.AiModel = model ?? GeminiClient.DefaultModel;
            settings.Save();
            Key = key;
            // Setting DialogResult closes the modal dialog; the caller then reads Key.
            DialogResult = DialogResult.OK;
        }
        catch (OperationCanceledException)
        {
            // the dialog was closed while the key was checked
        }
        catch (Exception ex) when (ex is GeminiException or IOException or UnauthorizedAccessException)
        {
            // Only the listed exception kinds are shown; others leave the method with the input
            // still locked.
            labelStatus.ForeColor = Color.Firebrick;
            labelStatus.Text = ex.Message;
            textKey.Enabled = buttonOK.Enabled = true;
            textKey.Focus();
        }
        finally
        {
            checking = null;
        }
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Cancelling makes the pending check end in OperationCanceledException, which CheckAsync
        // ignores; closing goes on.
        checking?.Cancel();
        base.OnFormClosing(e);
    }
}
