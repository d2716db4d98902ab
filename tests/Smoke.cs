using Xunit;
namespace PDFLight.Tests;
public class Smoke { [Fact] public void Runs() => Assert.Equal(96, PDFLight.Classes.Dpi.DeviceDpi); }
