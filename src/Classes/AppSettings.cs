using System.Text.Json;
using System.Text.Json.Serialization;

namespace PDFLight.Classes {
	public class AppSettings {
		public int     ViewZoomPercent { get; set; }
		public bool    TwoPageLayout { get; set; } = true;
		public bool    SearchMatchCase { get; set; }
		public bool    SearchWholeWord { get; set; }
		public string  LastPrinter { get; set; } = "";
		public bool    ExperimentalFeatures { get; set; }
		public string  AnnotationBorderColor { get; set; } = "#ff0000";
		public string  AnnotationBackground { get; set; } = "#ffffe0";
		public string  AnnotationTextColor { get; set; } = "#000000"; // Black
		public string  InkColor { get; set; } = "#ff0000"; // Red
		public string  HighlightColor { get; set; } = "#ffff00"; // Yellow
		public float   InkWidth { get; set; } = 2f;
		public string  Language { get; set; } = "";
		public string  AiModel { get; set; } = "gemma4:26b";
		public bool    AiConfirmSend { get; set; } = true;
		public string  InstallerLanguage { get; set; } = "";
		public int     InstallerToolbarLevel { get; set; } = 1;
		public string  LastFile { get; set; } = "";
		public int     WindowX { get; set; }
		public int     WindowY { get; set; }
		public int     WindowWidth { get; set; } = 700;
		public int     WindowHeight { get; set; } = 600;
		public bool    WindowMaximized { get; set; }
		public int     BookmarkWindowX { get; set; }
		public int     BookmarkWindowY { get; set; }
		public int     BookmarkWindowWidth { get; set; }
		public int     BookmarkWindowHeight { get; set; }
	}

	[JsonSourceGenerationOptions(WriteIndented = true)]
	[JsonSerializable(typeof(AppSettings))]
	internal sealed partial class AppSettingsJsonContext : JsonSerializerContext { }
}
