/*
 * Immutable positional records hold one annotation's details, and a group pairing a key and header
 * with its entries.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PDFLight.Viewer;

/// <summary>
/// Modified and Color are nullable, so an entry can lack a timestamp or colour.
/// </summary>
public sealed record AnnotationEntry(
    int Page,
    int Number,
    int Subtype,
    string Author,
    DateTime? Modified,
    string Contents,
    string Excerpt,
    Color? Color,
    RectangleF Bounds);

public sealed record AnnotationGroup(
    string Key,
    string Header,
    IReadOnlyList<AnnotationEntry> Entries);
