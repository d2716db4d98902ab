/*
 * Lets the user draw a signature on the pad or import it from an image file; either way the pad
 * holds the result. The pad's ContentChanged event enables OK and Clear only while it has content.
 * The Signature property is filled from the pad when the dialog closes with OK.
 */
using System.Diagnostics.CodeAnalysis;
using PDFLight.Classes;
using PDFLight.Controls;

namespace PDFLight.Forms;

/// <summary>
/// Dialog to draw or import a signature.
/// </summary>
public partial class SignatureForm : Form
{
	/// <summary>
	/// Returns the signature the user has drawn or imported.
	/// </summary>
	internal Signature Signature { get; private set; } = null!;

	public SignatureForm()
	{
		InitializeComponent();
		Lng.Apply(this);
		signaturePad.EmptyText = Lng.T("Hier unterschreiben");

		string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		// The designer text, which contains a {0} placeholder, is the fallback for the
		// translation, and the storage file is shown relative to AppData under %APPDATA%.
		labelStorage.Text = string.Format(Lng.T("Unterschrift.Speicherort", labelStorage.Text),
			System.IO.Path.Combine("%APPDATA%", System.IO.Path.GetRelativePath(appData, SignatureStore.FilePath)));
	}

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		base.OnFormClosing(e);
		// Only an OK close sets Signature; after Cancel it stays unassigned.
		if(DialogResult == DialogResult.OK)
		{
			Signature = signaturePad.CreateSignature();
		}
	}

	private void SignaturePad_ContentChanged(object? sender, EventArgs e)
	{
		buttonOK.Enabled = buttonClear.Enabled = signaturePad.HasContent;
	}

	private void ButtonClear_Click(object? sender, EventArgs e)
	{
		signaturePad.Clear();
		signaturePad.Focus();
	}

	private void ButtonLoadImage_Click(object? sender, EventArgs e)
	{
		using OpenFileDialog dialog = new();
		dialog.Title = Lng.T("Bild der Unterschrift laden");
		dialog.Filter = Lng.T("Bilder (*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff)|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff");
		if(dialog.ShowDialog(this) != DialogResult.OK)
			return;

		Signature? signature;
		try
		{
			using Image image = Image.FromFile(dialog.FileName);
			using Bitmap bitmap = new(image);
			// Copies the source resolution onto the copied bitmap so the signature is built with
			// the image's own DPI.
			bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
			signature = Classes.Signature.FromImage(bitmap);
		}
		catch(Exception ex) when(ex is OutOfMemoryException or System.Runtime.InteropServices.ExternalException or IOException or UnauthorizedAccessException or ArgumentException)
		{
			TaskDlg.ErrTaskDlg(Handle, Lng.T("Das Bild konnte nicht geladen werden."), ex);
			return;
		}

		// A null result means FromImage found only light background, with no signature strokes.
		if(signature is null)
		{
			TaskDlg.MsgTaskDlg(Handle, Lng.T("Auf dem Bild ist keine Unterschrift zu erkennen."),
				Lng.T("Es scheint nur hellen Hintergrund zu enthalten."), TaskDialogIcon.Warning);
			return;
		}

		signaturePad.ShowImage(signature);
	}
}
