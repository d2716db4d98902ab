/*
 * Holds the user's preferences as one object that is serialized to indented JSON through a
 * source-generated context. The object is read once into the shared static Current, and Save
 * writes that state back. Load falls back to a fresh default object when the file is missing,
 * inaccessible or malformed. Property initializers supply the defaults for any value absent from
 * the file. Save writes a temporary file first and then moves it over settings.json.
 */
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
		public bool    FavoritesEnabled { get; set; } = true;
		public bool    HistoryEnabled { get; set; } = true;
		/// <summary>
		/// Starts as an empty list, so callers can add favourites without a null check, even when
		/// the file has no Favorites entry.
		/// </summary>
		public List<Favorite> Favorites { get; set; } = new();
		public Dictionary<string, DateTime> RecentFiles { get; set; } = new();
		public bool    FavoritesCollapsed { get; set; }
		public bool    RecentCollapsed { get; set; }

		/// <summary>settings.json in the user's application-data folder.</summary>
		public static string SettingsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PDFlight", "settings.json");

		/// <summary>The settings read at start; a missing or unreadable file gives the defaults.</summary>
		public static AppSettings Current { get; } = Load();

		/// <summary>
		/// Deserialize returns null when the file contains the JSON literal null, so the ?? also
		/// yields the defaults in that case.
		/// </summary>
		private static AppSettings Load() {
			try {
				return JsonSerializer.Deserialize(File.ReadAllBytes(SettingsPath), AppSettingsJsonContext.Default.AppSettings) ?? new AppSettings();
			} catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException) {
				return new AppSettings();
			}
		}

		/// <summary>
		/// Exceptions are not caught here, so callers see any I/O or access failure.
		/// </summary>
		public void Save() {
			// Creating the folder is needed on the first save, before the PDFlight folder exists.
			// It does nothing if the folder is already there.
			Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
			string temp = SettingsPath + ".tmp";
			File.WriteAllBytes(temp, JsonSerializer.SerializeToUtf8Bytes(this, AppSettingsJsonContext.Default.AppSettings));
			// The serialized bytes are complete on disk before the move. A failure while writing
			// therefore leaves the previous settings.json untouched, and overwrite: true replaces
			// it only at the end.
			File.Move(temp, SettingsPath, true);
		}
	}

	/// <summary>A favourite on the start page: the file and the name it is listed under.</summary>
	public sealed class Favorite {
		public string  Path { get; set; } = "";
		public string  Name { get; set; } = "";
	}

	[JsonSourceGenerationOptions(WriteIndented = true)]
	[JsonSerializable(typeof(AppSettings))]
	internal sealed partial class AppSettingsJsonContext : JsonSerializerContext { }
}
