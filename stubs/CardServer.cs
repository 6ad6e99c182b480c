// Stand-in for the card server, which can't be had here: a web server on a loopback port. A POST is answered
// from cards.json; a GET gets a page that passes the connection check, for runs whose HTTP proxy points here.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

public static class CardServer
{
	static readonly JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cards.json")));

	// Port 0 takes a free one. Returns the address.
	public static string Start(int port)
	{
		WebApplicationBuilder builder = WebApplication.CreateBuilder();
		builder.Logging.ClearProviders();
		WebApplication app = builder.Build();
		app.MapGet("{**path}", () => "<html itemscope itemtype=\"http://schema.org/WebPage\">card server</html>");
		app.MapPost("{**path}", (HttpRequest request) => Answer(request.Form["vrcard_id"], request.Form["lang"]));
		app.Urls.Add("http://127.0.0.1:" + port);
		app.StartAsync().Wait();
		return app.Urls.First();
	}

	// A listed card gets its entry; any other code the refusal in the language sent, Dutch by default.
	static string Answer(string card, string lang) => (data["cards"][card] is JsonNode entry
		? new JsonObject { ["success"] = "1", ["card"] = entry.DeepClone() }
		: new JsonObject { ["success"] = "0", ["msg"] = (data["refusals"][lang] ?? data["refusals"]["nl"]).DeepClone() }).ToJsonString();
}
