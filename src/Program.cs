using PDFLight.Classes;
using PDFLight.Forms;
using PdfSharp;

namespace PDFLight;

static class Program
{
  /// <summary>
  ///  The main entry point for the application.
  /// </summary>
  [STAThread]
  static void Main(string[] args)
  {
    PdfSharpLicense.SetAgplLicense();

    // To customize application configuration such as set high DPI settings or default font,
    // see https://aka.ms/applicationconfiguration.
    ApplicationConfiguration.Initialize();
    Application.Run(new MainForm(StartOptions.Parse(args)));
  }
}
