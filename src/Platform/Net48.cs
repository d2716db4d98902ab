using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using PDFLight.Classes;

namespace PDFLight.Classes
{
    /// <summary>Static members of newer .NET that net48 lacks and the files call.</summary>
    internal static class Net48Extensions
    {
        extension(Environment)
        {
            public static long TickCount64 => System.Diagnostics.Stopwatch.GetTimestamp() * 1000 / System.Diagnostics.Stopwatch.Frequency;
        }

        extension(HttpStatusCode)
        {
            public static HttpStatusCode TooManyRequests => (HttpStatusCode)429;
        }

        extension(string)
        {
            public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second) => first.ToString() + second.ToString();
        }

        extension(FolderBrowserDialog dialog)
        {
            /// <summary>Mono's dialog has no title of its own: the description is shown either way.</summary>
            public bool UseDescriptionForTitle { get => true; set { } }

            /// <summary>Preselects the folder.</summary>
            public string InitialDirectory { get => dialog.SelectedPath; set => dialog.SelectedPath = value; }
        }
    }

    /// <summary>
    /// What the regex source generator does on .NET: the pattern of a method's
    /// <see cref="GeneratedRegexAttribute"/> built once into a compiled <see cref="Regex"/>.
    /// </summary>
    internal static class GeneratedRegexes
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<MethodBase, Regex> cache = new();

        public static Regex For(MethodBase method) => cache.GetOrAdd(method, m =>
        {
            var attribute = m.GetCustomAttribute<GeneratedRegexAttribute>()!;
            return new Regex(attribute.Pattern, attribute.Options | RegexOptions.Compiled);
        });
    }

    internal static partial class GeminiClient
    {
        private static partial Regex MessageQuotaRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex MessageRetryRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex WhitespaceRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
    }

    /// <summary>SendMessage for the handful of edit-control messages; Mono has no user32, so there it sends nothing.</summary>
    internal static class NativeMethods
    {
        internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessageW")]
        private static extern nint SendMessageW(nint hWnd, uint msg, nint wParam, nint lParam);

        public static nint SendMessage(nint hWnd, uint msg, nint wParam, nint lParam)
            => IsMono ? 0 : SendMessageW(hWnd, msg, wParam, lParam);
    }
}

namespace PDFLight.Controls
{
    internal static partial class SummaryPresets
    {
        private static partial Regex NumberPrefixRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
    }

    public partial class SummaryPanel
    {
        private static partial Regex CitationGroupRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex HeadingRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex BulletRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex NumberRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex RuleRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex CitationRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);
        private static partial Regex InlineRegex() => GeneratedRegexes.For(MethodBase.GetCurrentMethod()!);

        private static partial nint SendMessage(nint hWnd, uint msg, nint wParam, ref ScrollPoint lParam)
            => NativeMethods.IsMono ? 0 : SendMessageW(hWnd, msg, wParam, ref lParam);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern nint SendMessageW(nint hWnd, uint msg, nint wParam, ref ScrollPoint lParam);
    }
}

namespace System.Text.RegularExpressions
{
    /// <summary>The attribute of the regex source generator, which net48 lacks; <see cref="GeneratedRegexes"/> reads it.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    internal sealed class GeneratedRegexAttribute(string pattern, RegexOptions options = RegexOptions.None) : Attribute
    {
        public string Pattern { get; } = pattern;
        public RegexOptions Options { get; } = options;
    }
}

namespace System.Runtime.InteropServices
{
    /// <summary>The attribute of the P/Invoke source generator, which net48 lacks; the partial method's other part calls the function.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class LibraryImportAttribute(string libraryName) : Attribute
    {
        public string LibraryName { get; } = libraryName;
        public string? EntryPoint { get; set; }
    }
}
