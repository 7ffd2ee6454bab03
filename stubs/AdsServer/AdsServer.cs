// Stand-in for the game's ad-settings server: answers the form posted to
// /casms/APIs/V1.1/AdsAPI.php with the settings that a JSON file holds for the form's apackage.
// It listens on this machine only; the game reaches it through the proxy setting.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class AdsServer {
	/// <summary>
	/// Arguments: the port (8080 if none) and the settings file (adsettings.json beside it if none).
	/// </summary>
	public static void Main(string[] args) {
		Create(args.Length > 0 ? args[0] : "8080", args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "adsettings.json")).Run();
	}

	public static WebApplication Create(string port, string settingsFile) {
		WebApplication app = WebApplication.Create();
		app.Urls.Add("http://127.0.0.1:" + port);
		JsonNode settings = JsonNode.Parse(File.ReadAllText(settingsFile));
		app.MapPost("/casms/APIs/V1.1/AdsAPI.php", async (HttpRequest request) => {
			JsonNode ads = settings[(await request.ReadFormAsync())["apackage"].ToString()];
			if(ads == null) {
				return new JsonObject { ["status"] = "Failed", ["msg"] = "Unknown package" };
			}
			return new JsonObject { ["status"] = "Success", ["ads"] = ads.DeepClone() };
		});
		return app;
	}
}
