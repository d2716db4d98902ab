namespace System.Runtime.CompilerServices;

/// <summary>Declared here: PDFLight's and PDFsharp's own copies of it clash in the tests.</summary>
[AttributeUsage(AttributeTargets.Method)]
internal sealed class ModuleInitializerAttribute : Attribute;
