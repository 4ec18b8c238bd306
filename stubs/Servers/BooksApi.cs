// Stand-in for the Google Books API server: answers GET .../volumes?q= from catalogue.json in the API's JSON shape.
// A volume matches when q is one of its ISBNs or is found in its title or an author, case ignored.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

static class BooksApi
{
    public static async Task Run(int port, string cataloguePath)
    {
        var catalogue = JsonNode.Parse(File.ReadAllText(cataloguePath))!.AsArray();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        while (true)
        {
            var context = await listener.GetContextAsync();
            var q = context.Request.QueryString["q"] ?? "";
            var items = new JsonArray(catalogue.Where(v => Matches(v!["volumeInfo"]!, q)).Select(v => v!.DeepClone()).ToArray());
            var result = new JsonObject { ["kind"] = "books#volumes", ["totalItems"] = items.Count };
            if (items.Count > 0) result["items"] = items;
            context.Response.StatusCode = context.Request.Url!.AbsolutePath.EndsWith("/volumes") ? 200 : 404;
            context.Response.ContentType = "application/json; charset=UTF-8";
            var body = Encoding.UTF8.GetBytes(result.ToJsonString());
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    static bool Matches(JsonNode info, string q) =>
        info["industryIdentifiers"]!.AsArray().Any(i => (string?)i!["identifier"] == q)
        || q.Length > 0 && info["authors"]!.AsArray().Append(info["title"])
            .Any(s => ((string)s!).Contains(q, StringComparison.OrdinalIgnoreCase));
}
