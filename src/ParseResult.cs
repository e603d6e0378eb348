/*
 * Collects the code pieces, imported namespaces and endpoints found in one parse; each list starts
 * empty.
 */
using System.Collections.Generic;

internal record ParseResult
{
    public List<ChunkResult> Chunks { get; set; } = [];
    public List<string> Imports { get; set; } = [];
    public List<RouteResult> Routes { get; set; } = [];
}
