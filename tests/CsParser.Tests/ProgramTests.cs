/*
 * End-to-end tests that start the compiled CsParser through the dotnet host, give it a temporary
 * file of C# source, and check the JSON it prints. Run starts the process and collects its exit
 * code and both output streams. Parse writes the source to disk, calls Run, requires exit code 0
 * and parses standard output as JSON. Chunk picks one entry out of the "chunks" array by name.
 */
using System.Diagnostics;
using System.Text.Json;
using Xunit;

public class ProgramTests
{
    // Runs the built program as its users do and returns its exit code and output.
    static (int Code, string Out, string Err) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        // The dll is looked up beside the test assembly, so the build must put CsParser.dll in the
        // test output directory.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CsParser.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // Standard output is read asynchronously while standard error is read to its end, so
        // neither pipe can fill up and block the child while the other one is drained.
        var output = process.StandardOutput.ReadToEndAsync();
        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result, error);
    }

    static JsonElement Parse(string code)
    {
        // GetTempFileName creates an empty file, which the source then overwrites; the file is
        // deleted before the exit code is asserted, so a failed run still removes it.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, code);
        var (exitCode, output, _) = Run(path);
        File.Delete(path);
        Assert.Equal(0, exitCode);
        return JsonDocument.Parse(output).RootElement;
    }

    /// <summary>
    /// Single throws when no chunk or more than one chunk has the name, so each lookup also checks
    /// that the name is unique.
    /// </summary>
    static JsonElement Chunk(JsonElement result, string name) =>
        result.GetProperty("chunks").EnumerateArray().Single(c => c.GetProperty("name").GetString() == name);

    [Fact]
    public void CodePiecesComeBackWithKindAndLines()
    {
        var result = Parse("class Shop\n{\n    void Sell() { }\n}\ninterface IShop { }\nenum Size\n{\n    Small\n}\n");
        foreach (var (name, type, start, end) in new[] {
            ("Shop", "class", 1, 4), ("Sell", "function", 3, 3), ("IShop", "interface", 5, 5), ("Size", "enum", 6, 9) })
        {
            var chunk = Chunk(result, name);
            Assert.Equal(type, chunk.GetProperty("type").GetString());
            Assert.Equal(start, chunk.GetProperty("startLine").GetInt32());
            Assert.Equal(end, chunk.GetProperty("endLine").GetInt32());
        }
    }

    [Fact]
    public void ImportsComeBackInOrder()
    {
        var result = Parse("using System;\nusing System.Text;\nusing Microsoft.AspNetCore.Mvc;\nclass A { }\n");
        Assert.Equal(new[] { "System", "System.Text", "Microsoft.AspNetCore.Mvc" },
            result.GetProperty("imports").EnumerateArray().Select(i => i.GetString()));
    }

    [Fact]
    public void EndpointsComeBackWithUrlVerbAndRouteChunk()
    {
        var result = Parse("class ItemsController\n{\n    [HttpGet(\"items/{id}\")]\n    public Item Get(int id) => null;\n"
            + "    [HttpPost]\n    public void Add(Item item) { }\n    [Route(\"x\")]\n    public string Other() => \"\";\n}\n");
        var routes = result.GetProperty("routes").EnumerateArray().ToList();
        Assert.Equal(3, routes.Count);
        Assert.Equal("items/{id}", routes[0].GetProperty("url").GetString());
        Assert.Equal("GET", routes[0].GetProperty("httpMethod").GetString());
        Assert.Equal("Get", routes[0].GetProperty("methodName").GetString());
        Assert.Equal("Item", routes[0].GetProperty("returnType").GetString());
        // Each route also yields a chunk named after its method with "_route" appended.
        Assert.Equal("route", Chunk(result, "Get_route").GetProperty("type").GetString());
        // HttpPost without an argument gives an empty url, not a missing property, and a Route
        // attribute gives the verb "ROUTE".
        Assert.Equal("", routes[1].GetProperty("url").GetString());
        Assert.Equal("POST", routes[1].GetProperty("httpMethod").GetString());
        Assert.Equal("ROUTE", routes[2].GetProperty("httpMethod").GetString());
    }

    [Fact]
    public void UsageErrorsExitWithMessage()
    {
        var (code, _, error) = Run();
        Assert.Equal(1, code);
        Assert.Contains("Usage: CsParser <file-path>", error);

        // The error message must repeat the full path that was passed in.
        string missing = Path.Combine(Path.GetTempPath(), "no-such-file.cs");
        (code, _, error) = Run(missing);
        Assert.Equal(1, code);
        Assert.Contains($"File not found: {missing}", error);
    }
}
