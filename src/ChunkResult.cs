/// <summary>
/// Describes one code piece by name, kind, text and line span; every string starts empty.
/// </summary>
internal record ChunkResult
{
    public string Name { get; set; } = "";
    public string Type { get; set; } = "";
    public string CodeText { get; set; } = "";
    public int StartLine { get; set; }
    public int EndLine { get; set; }
}
