using System.ComponentModel;

namespace PDFLight.Forms;

partial class SignatureForm
{
	private System.Windows.Forms.Label labelHint;
	private Controls.SignaturePad signaturePad;
	private System.Windows.Forms.Label labelStorage;
	private System.Windows.Forms.Button buttonLoadImage;
	private System.Windows.Forms.Button buttonClear;
	private System.Windows.Forms.Button buttonOK;
	private System.Windows.Forms.Button buttonCancel;

	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = @"Windows Forms Designer generated code")]
	private IContainer? components = null;

	protected override void Dispose(bool disposing)
	{
		if(disposing && components is not null)
			components.Dispose();

		base.Dispose(disposing);
	}

	#region Windows-Formularcode

	private void InitializeComponent()
	{
		labelHint = new System.Windows.Forms.Label();
		signaturePad = new Controls.SignaturePad();
		labelStorage = new System.Windows.Forms.Label();
		buttonLoadImage = new System.Windows.Forms.Button();
		buttonClear = new System.Windows.Forms.Button();
		buttonOK = new System.Windows.Forms.Button();
		buttonCancel = new System.Windows.Forms.Button();
		SuspendLayout();
		// 
		// labelHint
		// 
		labelHint.AutoSize = true;
		labelHint.Location = new System.Drawing.Point(12, 12);
		labelHint.Name = "labelHint";
		labelHint.Size = new System.Drawing.Size(518, 15);
		labelHint.TabIndex = 0;
		labelHint.Text = "Hier kannst du die Unterschrift direkt zeichnen oder eine Bilddatei deiner Unterschrift importieren";
		// 
		// signaturePad
		// 
		signaturePad.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		signaturePad.BackColor = System.Drawing.Color.White;
		signaturePad.Cursor = System.Windows.Forms.Cursors.Cross;
		signaturePad.EmptyText = "Hier unterschreiben";
		signaturePad.Location = new System.Drawing.Point(12, 36);
		signaturePad.Name = "signaturePad";
		signaturePad.Size = new System.Drawing.Size(536, 200);
		signaturePad.TabIndex = 1;
		signaturePad.ContentChanged += SignaturePad_ContentChanged;
		// 
		// labelStorage
		// 
		labelStorage.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
		labelStorage.ForeColor = System.Drawing.SystemColors.GrayText;
		labelStorage.Location = new System.Drawing.Point(12, 242);
		labelStorage.Name = "labelStorage";
		labelStorage.Size = new System.Drawing.Size(536, 32);
		labelStorage.TabIndex = 6;
		labelStorage.Text = "Speicherort: {0} (verschlüsselt über Windows-Datenschutz-API)\r\n" +
			"signatures.dat ist ausschließlich mit dem aktuellen Windows-Benutzerkonto auf diesem PC lesbar.";
		// 
		// buttonLoadImage
		// 
		buttonLoadImage.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonLoadImage.Location = new System.Drawing.Point(12, 282);
		buttonLoadImage.Name = "buttonLoadImage";
		buttonLoadImage.Size = new System.Drawing.Size(140, 27);
		buttonLoadImage.TabIndex = 2;
		buttonLoadImage.Text = "&Bild laden…";
		buttonLoadImage.UseVisualStyleBackColor = true;
		buttonLoadImage.Click += ButtonLoadImage_Click;
		// 
		// buttonClear
		// 
		buttonClear.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
		buttonClear.Enabled = false;
		buttonClear.Location = new System.Drawing.Point(158, 282);
		buttonClear.Name = "buttonClear";
		buttonClear.Size = new System.Drawing.Size(95, 27);
		buttonClear.TabIndex = 3;
		buttonClear.Text = "&Leeren";
		buttonClear.UseVisualStyleBackColor = true;
		buttonClear.Click += ButtonClear_Click;
		// 
		// buttonOK
		// 
		buttonOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		buttonOK.Enabled = false;
		buttonOK.Location = new System.Drawing.Point(352, 282);
		buttonOK.Name = "buttonOK";
		buttonOK.Size = new System.Drawing.Size(95, 27);
		buttonOK.TabIndex = 4;
		buttonOK.Text = "Übernehmen";
		buttonOK.UseVisualStyleBackColor = true;
		// 
		// buttonCancel
		// 
		buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		buttonCancel.Location = new System.Drawing.Point(453, 282);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new System.Drawing.Size(95, 27);
		buttonCancel.TabIndex = 5;
		buttonCancel.Text = "Abbrechen";
		buttonCancel.UseVisualStyleBackColor = true;
		// 
		// SignatureForm
		// 
		AcceptButton = buttonOK;
		AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		CancelButton = buttonCancel;
		ClientSize = new System.Drawing.Size(560, 321);
		Controls.Add(buttonCancel);
		Controls.Add(buttonOK);
		Controls.Add(buttonClear);
		Controls.Add(buttonLoadImage);
		Controls.Add(labelStorage);
		Controls.Add(signaturePad);
		Controls.Add(labelHint);
		FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "SignatureForm";
		ShowInTaskbar = false;
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = "Unterschrift hinzufügen";
		ResumeLayout(false);
		PerformLayout();
	}

	#endregion
}
