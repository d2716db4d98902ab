/*
 * Opens, saves or bulk-saves files embedded in a document. Each file comes as a raw name plus a
 * loader delegate, and the bytes are fetched only after the user has agreed. Every path first runs
 * the name through SafeFileName. Opening refuses types that ShellUtil flags as dangerous and
 * offers Save As instead; other files need confirmation. The bytes are then written into a fresh
 * temp subfolder, tagged with a zone marker and handed to the shell's default program. Expected
 * I/O and process errors are shown in an error dialog instead of being thrown.
 */
namespace PDFLight.Classes;

using System.Diagnostics;
using System.Windows.Forms;

internal static class AttachmentFiles {
	/// <summary>Zeigt den Hinweis und öffnet die Datei anschließend in ihrem Standardprogramm.</summary>
	public static async Task OpenAsync(IWin32Window owner, string name, Func<Task<byte[]>> load) {
		string fileName = SafeFileName(name);
		if (ShellUtil.IsDangerousFileType(fileName)) {
			if (Ask(owner, string.Format(Lng.T("„{0}“ wird nicht geöffnet."), fileName),
					Lng.T("Programme, Skripte und ähnliche Dateien öffnet PDFlight aus Sicherheitsgründen nicht. Möchtest du die Datei stattdessen speichern?"),
					TaskDialogIcon.Shield, Lng.T("Speichern unter…"))) {
				// The result of SaveAsAsync is ignored. Either way the dangerous file is never
				// started.
				await SaveAsAsync(owner, name, load);
			}
			return;
		}
		if (!Ask(owner, string.Format(Lng.T("„{0}“ öffnen?"), fileName),
				Lng.T("Anhänge können schädliche Programme, Makros oder Viren enthalten.") + "\n" +
				Lng.T("Öffne die Datei nur, wenn du sie von einer sicheren Quelle erhalten hast."),
				TaskDialogIcon.ShieldWarningYellowBar, Lng.T("Öffnen"))) {
			return;
		}
		try {
			// The loader runs only after confirmation, so declining never reads the attachment
			// data.
			byte[] data = await load();
			// Each open gets its own subfolder. Two attachments with the same name therefore never
			// overwrite a file that an earlier viewer may still hold.
			string path = Path.Combine(TempFolder(), fileName);
			await File.WriteAllBytesAsync(path, data);
			// Writes a Zone.Identifier alternate data stream with ZoneId=3, the Internet zone.
			// Windows then treats the file like a download. Volumes without stream support just
			// skip the marker.
			MarkFromInternet(path);
			Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
		} catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or System.ComponentModel.Win32Exception) {
			TaskDlg.ErrTaskDlg(owner.Handle, Lng.T("Die eingebettete Datei konnte nicht geöffnet werden."), ex);
		}
	}

	/// <summary>Zeigt den Speichern-unter-Dialog und schreibt die Datei an den gewählten Ort.</summary>
	public static async Task<bool> SaveAsAsync(IWin32Window owner, string name, Func<Task<byte[]>> load) {
		using var dialog = new SaveFileDialog {
			Title = Lng.T("Eingebettete Datei speichern"),
			Filter = Lng.T("Alle Dateien (*.*)|*.*"),
			FileName = SafeFileName(name)
		};
		if (dialog.ShowDialog(owner) != DialogResult.OK) return false;
		try {
			string target = dialog.FileName;
			byte[] data = await load();
			await File.WriteAllBytesAsync(target, data);
			return true;
		} catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException) {
			TaskDlg.ErrTaskDlg(owner.Handle, Lng.T("Die eingebettete Datei konnte nicht gespeichert werden."), ex);
			return false;
		}
	}

	/// <summary>Sammelt alle eingebetteten Dateien in einem vom Benutzer gewählten Ordner.</summary>
	public static async Task<(string Folder, int Count)?> SaveAllAsync(IWin32Window owner, IReadOnlyList<(string Name, Func<Task<byte[]>> Load)> files, string initialFolder) {
		using var dialog = new FolderBrowserDialog {
			Description = Lng.T("Ordner für die eingebetteten Dateien"),
			UseDescriptionForTitle = true,
			InitialDirectory = initialFolder
		};
		if (dialog.ShowDialog(owner) != DialogResult.OK) return null;
		string folder = dialog.SelectedPath;
		int count = 0;
		try {
			// The first failure ends the loop, but the method still returns the folder and the
			// count written so far. For example, if the third of five files fails, the result is
			// (folder, 2) after the error dialog.
			foreach ((string name, Func<Task<byte[]>> load) in files) {
				string target = FileUtil.UniquePath(Path.Combine(folder, SafeFileName(name)));
				byte[] data = await load();
				await File.WriteAllBytesAsync(target, data);
				count++;
			}
		} catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException) {
			TaskDlg.ErrTaskDlg(owner.Handle, Lng.T("Die eingebettete Datei konnte nicht gespeichert werden."), ex);
		}
		return (folder, count);
	}

	/// <summary>
	/// Returns true only when the action button closed the dialog. Cancel, Escape and the close box
	/// all give false.
	/// </summary>
	private static bool Ask(IWin32Window owner, string heading, string text, TaskDialogIcon icon, string action) {
		var open = new TaskDialogButton(action, allowCloseDialog: true);
		var page = new TaskDialogPage {
			Caption = Application.ProductName,
			SizeToContent = true,
			Heading = heading,
			Text = text,
			Icon = icon,
			AllowCancel = true,
			Buttons = { open, TaskDialogButton.Cancel },
			DefaultButton = open
		};
		return TaskDialog.ShowDialog(owner.Handle, page, TaskDialogStartupLocation.CenterOwner) == open;
	}

	/// <summary>
	/// Before creating a new folder, it removes sibling folders created more than a day ago.
	/// Folders it cannot delete, such as ones whose files are still open, are skipped silently.
	/// </summary>
	private static string TempFolder() {
		string root = Path.Combine(Path.GetTempPath(), "PDFlight", "Anhänge");
		if (Directory.Exists(root)) {
			foreach (string old in Directory.GetDirectories(root).Where(d => Directory.GetCreationTimeUtc(d) < DateTime.UtcNow.AddDays(-1))) {
				try { Directory.Delete(old, true); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
			}
		}
		// The subfolder name is the first 8 hex digits of a new GUID.
		string folder = Path.Combine(root, Guid.NewGuid().ToString("N")[..8]);
		Directory.CreateDirectory(folder);
		return folder;
	}

	private static void MarkFromInternet(string path) {
		try { File.WriteAllText(path + ":Zone.Identifier", "[ZoneTransfer]\r\nZoneId=3\r\n"); }
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException) { }
	}

	/// <summary>
	/// Keeps only the last path segment, replaces invalid characters and drops trailing dots and
	/// spaces. Example: "docs/sub\report?.pdf. " becomes "docs\sub\report?.pdf. ", then
	/// "report?.pdf. ", then "report_.pdf. ", and finally "report_.pdf". A name that ends up empty,
	/// such as "...", yields "attachment".
	/// </summary>
	public static string SafeFileName(string name) {
		string fileName = name.Replace('/', '\\');
		fileName = fileName[(fileName.LastIndexOf('\\') + 1)..];
		foreach (char c in Path.GetInvalidFileNameChars()) fileName = fileName.Replace(c, '_');
		fileName = fileName.Trim().TrimEnd('.');
		return fileName.Length > 0 ? fileName : "attachment";
	}
}
