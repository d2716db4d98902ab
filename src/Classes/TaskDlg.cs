namespace PDFLight.Classes;

/// <summary>Short messages on the task dialog.</summary>
internal static class TaskDlg
{
    /// <summary>An error: the text as heading, the exception's message under it.</summary>
    public static void ErrTaskDlg(nint owner, string text, Exception exception)
        => MsgTaskDlg(owner, text, exception.Message, TaskDialogIcon.Error);

    /// <summary>A message with heading, text and icon, closed with OK.</summary>
    public static void MsgTaskDlg(nint owner, string heading, string text, TaskDialogIcon icon)
        => TaskDialog.ShowDialog(owner, new TaskDialogPage
        {
            Caption = Application.ProductName,
            Heading = heading,
            Text = text,
            Icon = icon,
            AllowCancel = true,
            Buttons = { TaskDialogButton.OK },
        });
}
