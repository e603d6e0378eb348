/*
 * Reads the C# file named by the first argument, parses it with Roslyn and prints one JSON object
 * to standard output. Using directives are collected as import names, and class, method, interface
 * and enum declarations become chunks carrying their text and 1-based line range. Methods whose
 * attributes start with "Http" or "Route" also yield a route chunk and a route record. Chunks are
 * grouped by kind, so their order is not source order.
 */
using System.Text.Json;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

class Program
{
    static async Task Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("Usage: CsParser <file-path>");
            // Exit ends the process here, so later code can assume args[0] exists and names a
            // file.
            Environment.Exit(1);
        }

        string filePath = args[0];
        if (!File.Exists(filePath))
        {
            Console.Error.WriteLine($"File not found: {filePath}");
            Environment.Exit(1);
        }

        string code = await File.ReadAllTextAsync(filePath);
        var tree = CSharpSyntaxTree.ParseText(code);
        // DescendantNodes on this root walks the whole tree, so nested classes and methods inside
        // classes get their own chunks even though their text also appears inside the enclosing
        // class chunk.
        var root = await tree.GetRootAsync();

        var chunks = new List<ChunkResult>();
        var imports = new List<string>();
        var routes = new List<RouteResult>();

        // Extract Imports
        foreach (var node in root.DescendantNodes().OfType<UsingDirectiveSyntax>())
        {
            // A using directive with no Name node is recorded as an empty string rather than
            // skipped.
            imports.Add(node.Name?.ToString() ?? "");
        }

        // Extract Classes, Methods, Interfaces, Enums
        foreach (var node in root.DescendantNodes().OfType<ClassDeclarationSyntax>())
        {
            // Span leaves out leading trivia, so comments above a declaration are neither in the
            // line range nor in ToString(); attributes are part of the node and are included.
            // GetLineSpan is zero-based, hence the +1.
            var lineSpan = tree.GetLineSpan(node.Span);
            chunks.Add(new ChunkResult
            {
                Name = node.Identifier.Text,
                Type = "class",
                CodeText = node.ToString(),
                StartLine = lineSpan.StartLinePosition.Line + 1,
                EndLine = lineSpan.EndLinePosition.Line + 1
            });
        }

        foreach (var node in root.DescendantNodes().OfType<MethodDeclarationSyntax>())
        {
            var lineSpan = tree.GetLineSpan(node.Span);
            chunks.Add(new ChunkResult
            {
                Name = node.Identifier.Text,
                Type = "function",
                CodeText = node.ToString(),
                StartLine = lineSpan.StartLinePosition.Line + 1,
                EndLine = lineSpan.EndLinePosition.Line + 1
            });
        }

        foreach (var node in root.DescendantNodes().OfType<InterfaceDeclarationSyntax>())
        {
            var lineSpan = tree.GetLineSpan(node.Span);
            chunks.Add(new ChunkResult
            {
                Name = node.Identifier.Text,
                Type = "interface",
                CodeText = node.ToString(),
                StartLine = lineSpan.StartLinePosition.Line + 1,
                EndLine = lineSpan.EndLinePosition.Line + 1
            });
        }

        foreach (var node in root.DescendantNodes().OfType<EnumDeclarationSyntax>())
        {
            var lineSpan = tree.GetLineSpan(node.Span);
            chunks.Add(new ChunkResult
            {
                Name = node.Identifier.Text,
                Type = "enum",
                CodeText = node.ToString(),
                StartLine = lineSpan.StartLinePosition.Line + 1,
                EndLine = lineSpan.EndLinePosition.Line + 1
            });
        }

        // Extract Route Attributes
        foreach (var node in root.DescendantNodes().OfType<MethodDeclarationSyntax>())
        {
            foreach (var attrList in node.AttributeLists)
            {
                foreach (var attr in attrList.Attributes)
                {
                    string attrName = attr.Name.ToString();
                    // One method can match several attributes; each match adds its own route chunk
                    // and route record under the same "_route" name.
                    if (attrName.StartsWith("Http") || attrName.StartsWith("Route"))
                    {
                        // Takes the first argument's source text and trims quote characters at its
                        // ends: [HttpGet("items/{id}")] gives items/{id}, and an attribute with no
                        // arguments gives an empty string.
                        string url = attr.ArgumentList?.Arguments.FirstOrDefault()?.ToString().Trim('"', '\'') ?? "";
                        string returnType = node.ReturnType.ToString();
                        string paramsStr = string.Join(", ", node.ParameterList.Parameters.Select(p => $"{p.Type} {p.Identifier}"));
                        // Strips "Http" and "Attribute" and upper-cases the rest:
                        // HttpPostAttribute becomes POST, while a Route attribute becomes ROUTE.
                        string httpMethod = attrName.Replace("Http", "").Replace("Attribute", "").ToUpper();

                        // Rebuilds a one-line signature rather than copying source, so [HttpGet]
                        // with no argument is shown as [HttpGet("")].
                        string routeCode = $"[{attrName}(\"{url}\")] {returnType} {node.Identifier.Text}({paramsStr})";

                        chunks.Add(new ChunkResult
                        {
                            Name = node.Identifier.Text + "_route",
                            Type = "route",
                            CodeText = routeCode,
                            StartLine = tree.GetLineSpan(node.Span).StartLinePosition.Line + 1,
                            EndLine = tree.GetLineSpan(node.Span).EndLinePosition.Line + 1
                        });

                        routes.Add(new RouteResult
                        {
                            Url = url,
                            HttpMethod = httpMethod,
                            MethodName = node.Identifier.Text,
                            ReturnType = returnType,
                            CodeText = routeCode
                        });
                    }
                }
            }
        }

        var result = new ParseResult
        {
            Chunks = chunks,
            Imports = imports,
            Routes = routes
        };

        // CamelCase naming makes properties such as StartLine appear as startLine in the JSON.
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        // Only the JSON goes to standard output; usage and missing-file messages go to standard
        // error.
        Console.WriteLine(JsonSerializer.Serialize(result, options));
    }
}
