namespace System.Windows.Forms;

// SKELETON (to be replaced)
internal enum TaskDialogIcon { None, Information, Warning, Error, Shield, ShieldWarningYellowBar }
internal enum TaskDialogStartupLocation { CenterScreen, CenterOwner }
internal sealed class TaskDialogButton(string text, bool allowCloseDialog = true)
{
    public string Text { get; } = text;
    public static TaskDialogButton Cancel { get; } = new("Abbrechen");
}
internal sealed class TaskDialogPage
{
    public string? Caption { get; set; }
    public bool SizeToContent { get; set; }
    public string? Heading { get; set; }
    public string? Text { get; set; }
    public TaskDialogIcon Icon { get; set; }
    public bool AllowCancel { get; set; }
    public List<TaskDialogButton> Buttons { get; } = [];
    public TaskDialogButton? DefaultButton { get; set; }
}
internal static class TaskDialog
{
    public static TaskDialogButton ShowDialog(nint owner, TaskDialogPage page, TaskDialogStartupLocation location = TaskDialogStartupLocation.CenterOwner) => throw new NotImplementedException();
}
internal static class TextBoxExtensions
{
    extension(TextBox box)
    {
        public string PlaceholderText { get => ""; set { } }
    }
}
