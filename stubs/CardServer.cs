// Stand-in for the card server: answers a POST from cards.json, a GET with a page for the connection check.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class CardServer
{
	static readonly JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cards.json")));

	public static string Start(int port)
	{
		WebApplication app = WebApplication.Create(["--urls", "http://127.0.0.1:" + port, "--Logging:LogLevel:Default=None"]);
		app.MapGet("{**path}", () => "<html itemscope itemtype=\"http://schema.org/WebPage\">card server</html>");
		app.MapPost("{**path}", (HttpRequest request) => Answer(request.Form["vrcard_id"], request.Form["lang"]));
		app.StartAsync().Wait();
		return app.Urls.First();
	}

	static string Answer(string card, string lang) => (data["cards"][card] is JsonNode entry
		? new JsonObject { ["success"] = "1", ["card"] = entry.DeepClone() }
		: new JsonObject { ["success"] = "0", ["msg"] = (data["refusals"][lang] ?? data["refusals"]["nl"]).DeepClone() }).ToJsonString();
}
