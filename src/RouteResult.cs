/// <summary>
/// Describes one web endpoint's address, HTTP verb, handler, return type and text; every string
/// starts empty.
/// </summary>
internal record RouteResult
{
    public string Url { get; set; } = "";
    public string HttpMethod { get; set; } = "";
    public string MethodName { get; set; } = "";
    public string ReturnType { get; set; } = "";
    public string CodeText { get; set; } = "";
}
