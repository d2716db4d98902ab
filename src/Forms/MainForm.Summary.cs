/*
 * Connects the summary sidebar to Gemini: a preset run starts a new thread that carries the
 * document's text, and a question continues the thread with every earlier prompt and answer sent
 * as conversation turns. One request runs at a time, marked by summaryCancel, which the panel's
 * cancel and ClearSummary use to stop it. Partial replies show in the panel as they arrive; the
 * finished reply is split into the answer and follow-up suggestions, added to the thread and shown
 * with a footer naming the model. When a failure may go away with another model, one fallback
 * model is tried.
 */
using System.Text;
using PDFLight.Classes;
using PDFLight.Controls;

namespace PDFLight.Forms;

/// <summary>The summary sidebar: <see cref="SummaryPanel"/> joined to <see cref="GeminiClient"/>.</summary>
internal sealed partial class MainForm
{
    private readonly SummaryPanel summaryPanel = new() { Dock = DockStyle.Fill };

    /// <summary>The thread: each turn with what the user sent for it (the first: the request and the document).</summary>
    private readonly List<(string Prompt, SummaryTurnView Turn)> summaryThread = [];
    /// <summary>
    /// Follow-ups of the latest answer only, replaced with each reply.
    /// </summary>
    private IReadOnlyList<string> summaryFollowUps = [];
    private string summaryFooter = string.Empty;
    /// <summary>
    /// Non-null while a request runs, which keeps AskGeminiAsync from starting another.
    /// </summary>
    private CancellationTokenSource? summaryCancel;

    partial void InitSummary()
    {
        sidebar.TabPages.Add(Tab("Zusammenfassung", summaryPanel));
        summaryPanel.RunRequested += async (_, _) => await AskGeminiAsync(null);
        summaryPanel.QuestionAsked += async (_, question) => await AskGeminiAsync(question);
        summaryPanel.CancelRequested += (_, _) => summaryCancel?.Cancel();
        // The panel gives 1-based page numbers and GoToPageAsync takes 0-based ones: page 3 goes
        // to index 2.
        summaryPanel.PageRequested += async (_, page) => await GoToPageAsync(page - 1);
        summaryPanel.SaveRequested += (_, _) => SaveSummary();
        summaryPanel.ClearRequested += (_, _) => ClearSummary();
        DocumentClosed += ClearSummary;
    }

    /// <summary>Runs the chosen preset as a new thread (question null), or asks the question
    /// with the thread so far as the conversation.</summary>
    private async Task AskGeminiAsync(string? question)
    {
        // A request while another runs is ignored.
        if (document is not { } shown || summaryCancel != null)
            return;
        // Without a stored key the key dialog opens; cancelling it ends the request.
        string key = GeminiKeyStore.Load();
        if (key.Length == 0)
        {
            using var form = new GeminiKeyForm(settings);
            if (form.ShowDialog(this) != DialogResult.OK)
                return;
            key = form.Key;
        }

        // A preset's heading is its name through Lng.T; a question is its own heading.
        string heading = question ?? Lng.T(SummaryPresets.All[summaryPanel.PresetIndex].Name);
        string prompt = question ?? SummaryPresets.All[summaryPanel.PresetIndex].Instruction;
        // A question with no thread yet counts as a new thread, so the first turn always carries
        // the document's text.
        if (question == null || summaryThread.Count == 0)
        {
            // A new thread sends the document's text along.
            if (settings.AiConfirmSend && !Confirm(Lng.T("Dokument an Google senden?"),
                    Lng.T("Der Text des Dokuments wird zur Verarbeitung an Google Gemini gesendet.")))
                return;
            var text = new StringBuilder();
            IReadOnlyList<string> pages = await shown.PageTextsAsync();
            // Blank pages are skipped but markers keep the real numbers: text on pages 1 and 3
            // gives [Page 1] and [Page 3].
            for (int i = 0; i < pages.Count; i++)
                if (pages[i].Trim().Length > 0)
                    text.Append("\n\n[Page ").Append(i + 1).Append("]\n").Append(pages[i].Trim());
            // The old thread goes before the empty-text check, so a document without text also
            // clears the sidebar.
            summaryThread.Clear();
            summaryFollowUps = [];
            if (text.Length == 0)
            {
                ShowSummary();
                summaryPanel.ShowStatus(Lng.T("Das Dokument enthält keinen lesbaren Text."), error: true);
                return;
            }
            // The document's text follows the instruction in the same user turn.
            prompt += text;
        }
        // Contents alternate user (true) and model (false) turns, each stored prompt followed by
        // its answer's markdown, then the new prompt: two earlier turns give five entries.
        var contents = summaryThread.SelectMany(t => new[] { (true, t.Prompt), (false, t.Turn.Markdown) }).Append((true, prompt)).ToList();

        // The finally block clears summaryCancel before the using disposes the source.
        using var cancel = summaryCancel = new CancellationTokenSource();
        ShowSummary();
        summaryPanel.ShowStatus(Lng.T("Gemini antwortet…"), busy: true, heading: heading);
        // A local copy, so the fallback can switch the model GenerateAsync uses for the retry and
        // the footer names the one that answered.
        string model = settings.AiModel;
        try
        {
            string reply;
            try
            {
                reply = await GenerateAsync();
            }
            catch (GeminiException ex) when (ex.OtherModelMayHelp)
            {
                // Another model of the key's list, kept for the next requests.
                if (await GeminiClient.FallbackModelAsync(key, model, cancel.Token) is not { } other)
                    throw;
                // The local model changes too, since GenerateAsync reads it when called again.
                settings.AiModel = model = other;
                SaveSettings();
                reply = await GenerateAsync();
            }
            (string answer, summaryFollowUps) = SummaryPresets.Split(reply);
            // The stored prompt of a first turn includes the document's text, so each later
            // question sends it again.
            summaryThread.Add((prompt, new SummaryTurnView(heading, answer)));
            summaryFooter = string.Format(Lng.T("Antwort von Google Gemini ({0})"), model);
            // Scrolls to the new last turn.
            ShowSummary(summaryThread.Count - 1);
        }
        catch (OperationCanceledException)
        {
            // A cancelled request leaves the thread as it was; redrawing replaces the partial
            // answer shown.
            ShowSummary();
        }
        catch (GeminiException ex)
        {
            ShowSummary();
            // The thread is redrawn unchanged, then the error shows beneath it.
            summaryPanel.ShowStatus(ex.Message, error: true);
        }
        finally
        {
            summaryCancel = null;
        }

        // Partial text reaches the panel through Invoke on the UI thread, split like the final
        // reply so only its answer part shows while streaming.
        Task<string> GenerateAsync() => GeminiClient.GenerateAsync(key, model, SummaryPresets.SystemInstruction(Lng.CultureCode), contents,
            partial => Invoke(new Action(() => summaryPanel.ShowPending(heading, SummaryPresets.Split(partial).Answer))), cancel.Token);
    }

    private void ShowSummary(int scrollTo = -1)
        => summaryPanel.ShowThread(summaryThread.Select(t => t.Turn).ToList(), summaryFollowUps, summaryFooter, scrollTo);

    /// <summary>Starts anew: a running request stops, the thread goes.</summary>
    private void ClearSummary()
    {
        // A running request is asked to stop before the thread is emptied and redrawn.
        summaryCancel?.Cancel();
        summaryThread.Clear();
        summaryFollowUps = [];
        summaryFooter = string.Empty;
        ShowSummary();
    }

    private void SaveSummary()
    {
        // The suggested name is the document's name without extension, a dash, the localised word
        // for summary and .rtf.
        using var dialog = new SaveFileDialog
        {
            Title = Lng.T("Zusammenfassung speichern"),
            Filter = Lng.T("RTF-Dokumente (*.rtf)|*.rtf"),
            FileName = Path.GetFileNameWithoutExtension(documentPath) + " – " + Lng.T("Zusammenfassung") + ".rtf",
        };
        if (dialog.ShowDialog(this) != DialogResult.OK)
            return;
        try
        {
            summaryPanel.SaveRtf(dialog.FileName);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only read, write and access errors are reported; others leave the method.
            TaskDlg.ErrTaskDlg(Handle, Lng.T("Die Zusammenfassung konnte nicht gespeichert werden."), ex);
        }
    }
}
