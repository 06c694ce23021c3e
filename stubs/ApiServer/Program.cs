// Stand-in for the backend REST API (api/sec/nextofkin), the identity providers' sign-in pages (/sso) and
// ID-porten (/idporten): seed data from seed.json, changes kept in memory, HTTPS on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var port = int.TryParse(Environment.GetEnvironmentVariable("API_PORT"), out var p) ? p : 5443;
var certDir = Environment.GetEnvironmentVariable("CERT_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".veltelio-cert");
var seedFile = Environment.GetEnvironmentVariable("SEED_FILE") ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
const string Callback = "no.veltelio.safecall.nextofkin://callback";

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var cert = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(certDir, "server.pfx"), "");
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(port, l => l.UseHttps(cert)));
var app = builder.Build();

// Seed: every "xxxAgo" (minutes before now) becomes "xxx" in epoch milliseconds UTC; these times move
// on with the clock (see the gate below), so a fresh position stays fresh however long the server runs.
var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
var moving = new List<(JsonObject, string)>();
void Ago(JsonNode n)
{
	if (n is JsonArray a) foreach (var i in a) Ago(i);
	if (n is not JsonObject o) return;
	foreach (var kv in o.ToList())
		if (kv.Key.EndsWith("Ago") && kv.Value is JsonValue)
		{
			o.Remove(kv.Key);
			o[kv.Key[..^3]] = now - (long)(kv.Value.GetValue<double>() * 60000);
			moving.Add((o, kv.Key[..^3]));
		}
		else Ago(kv.Value);
}
var seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
Ago(seed);
var users = seed["users"].AsArray().Select(u => u.AsObject()).ToList();
var devices = seed["devices"].AsArray().Select(d => d.AsObject()).ToList();
JsonObject Map(string key) => seed[key] as JsonObject ?? new JsonObject();
var images = Map("images").ToDictionary(kv => kv.Key, kv => Convert.FromBase64String((string)kv.Value));
var logo = images.Values.FirstOrDefault() ?? Array.Empty<byte>();
var locked = seed["lockedSetups"].AsArray().Select(x => (long)x).ToHashSet();
var setupId = Map("eventsetups").SelectMany(kv => kv.Value.AsArray()).Select(s => (long)s["deviceEventSetupId"]).DefaultIfEmpty(0).Max();
var pushTokens = new Dictionary<string, JsonObject>();
var actions = new JsonArray(); // tracking, find-me and password resets, in order
var codes = new Dictionary<string, JsonObject>(); // ID-porten authorization codes
var idOutcome = "ok"; JsonObject idUser = null;
var gate = new SemaphoreSlim(1);

IResult Err(int status, string message) => Results.Json(new JsonObject { ["status"] = status, ["message"] = message }, statusCode: status);
JsonObject FindUser(string name) => users.FirstOrDefault(u => string.Equals((string)u["username"], name, StringComparison.OrdinalIgnoreCase));
string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
JsonObject Clone(JsonNode n) => n.DeepClone().AsObject();
async Task<JsonObject> Body(HttpRequest r)
{
	try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject ?? new JsonObject(); }
	catch (Exception) { return new JsonObject(); }
}

// Every request runs alone; api calls marked (A) need HTTP Basic of a seed user.
app.Use(async (c, next) =>
{
	await gate.WaitAsync();
	try
	{
		var shift = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - now;
		now += shift;
		foreach (var (o, k) in moving) o[k] = (long)o[k] + shift;
		var path = c.Request.Path.Value ?? "";
		Console.WriteLine($"{c.Request.Method} {path}{c.Request.QueryString}");
		string[] open = { "/api/sec/nextofkin/credentials/", "/api/sec/nextofkin/identityproviders", "/api/sec/nextofkin/password/" };
		if (path.StartsWith("/api/") && !open.Any(path.StartsWith))
		{
			JsonObject user = null;
			var h = c.Request.Headers.Authorization.ToString();
			if (h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					var up = Encoding.UTF8.GetString(Convert.FromBase64String(h[6..].Trim())).Split(':', 2);
					user = FindUser(up[0]);
					if (user != null && (up.Length < 2 || up[1] != (string)user["password"])) user = null;
				}
				catch (FormatException) { }
			}
			if (user == null)
			{
				c.Response.Headers.WWWAuthenticate = "Basic realm=\"nextofkin\"";
				await Err(401, "Wrong username or password").ExecuteAsync(c);
				return;
			}
			c.Items["user"] = user;
		}
		await next();
	}
	finally { gate.Release(); }
});

var api = app.MapGroup("/api/sec/nextofkin");
JsonObject U(HttpContext c) => (JsonObject)c.Items["user"];
// The device when the signed-in user has it, else null (answered 404).
JsonObject Dev(HttpContext c, string sn) =>
	U(c)["devices"].AsArray().Any(x => (string)x == sn) ? devices.FirstOrDefault(d => (string)d["deviceSNNum"] == sn) : null;
JsonArray List(string map, string sn) => (Map(map)[sn] ??= new JsonArray()).AsArray();
bool Allowed(string sn, string what) => (bool?)Map("allowance")[sn]?[what] ?? false;

api.MapGet("/authenticate", (HttpContext c) =>
{
	var u = U(c);
	if (u["sso"] != null) return Err(409, (string)u["sso"]);
	if ((string)u["type"] == "I") { idOutcome = (string)u["idporten"] ?? "ok"; idUser = u; }
	return Results.Json(new JsonObject { ["type"] = (string)u["type"], ["loginType"] = (string)u["loginType"], ["market"] = (string)u["market"] });
});
api.MapPost("/authenticate/code", async (HttpContext c) =>
{
	var code = (string)(await Body(c.Request))["code"];
	return code != null && code == ((string)U(c)["code"] ?? "123456") ? Results.Ok() : Err(403, "Wrong code");
});
api.MapGet("/credentials/{id}", (string id) =>
{
	var u = FindUser((string)Map("safemateIds")[id]);
	return u == null ? Err(403, "Unknown SAFEMATEID") : Results.Json(new JsonObject { ["username"] = (string)u["username"], ["password"] = (string)u["password"] });
});
api.MapGet("/devices", (HttpContext c) =>
	Results.Json(new JsonArray(devices.Where(d => Dev(c, (string)d["deviceSNNum"]) != null).Select(d => (JsonNode)Clone(d)).ToArray())));

// Per-device calls: the device must be one of the user's.
var dev = api.MapGroup("/devices/{sn}").AddEndpointFilter(async (ctx, next) =>
	Dev(ctx.HttpContext, (string)ctx.HttpContext.Request.RouteValues["sn"]) == null ? Err(404, "Unknown device") : await next(ctx));
dev.MapGet("/locations", (string sn) => Results.Json(List("locations", sn).DeepClone()));
dev.MapGet("/allowance", (string sn) => Results.Json(Map("allowance")[sn]?.DeepClone() ?? new JsonObject
	{ ["familyMemberCallingAllowed"] = false, ["familyMemberImageAllowed"] = false, ["familyMemberScheduleAllowed"] = false, ["familyMemberTrackingAllowed"] = false }));
dev.MapGet("/eventsetups", (string sn) => Results.Json(List("eventsetups", sn).DeepClone()));
dev.MapPost("/eventsetups", async (HttpContext c, string sn) =>
{
	var m = await Body(c.Request);
	var id = (long?)m["deviceEventSetupId"] ?? 0;
	var list = List("eventsetups", sn);
	if (!Allowed(sn, "familyMemberScheduleAllowed")) return Err(403, "Alert rules are not allowed for this device");
	if (locked.Contains(id)) return Err(403, "This alert rule can not be changed");
	if (id == 0) { m["deviceEventSetupId"] = id = ++setupId; list.Add(m); }
	else
	{
		var old = list.FirstOrDefault(s => (long)s["deviceEventSetupId"] == id);
		if (old == null) return Err(404, "Unknown alert rule");
		list[list.IndexOf(old)] = m;
	}
	return Results.Json(m.DeepClone());
});
dev.MapDelete("/eventsetups/{id:long}", (string sn, long id) =>
{
	var list = List("eventsetups", sn);
	var old = list.FirstOrDefault(s => (long)s["deviceEventSetupId"] == id);
	if (old == null) return Err(404, "Unknown alert rule");
	if (locked.Contains(id) || !Allowed(sn, "familyMemberScheduleAllowed")) return Err(403, "This alert rule can not be deleted");
	list.Remove(old);
	return Results.Ok();
});
dev.MapGet("/logs", (string sn, string culture) =>
{
	var lang = (culture ?? "en").Split('-', '_')[0].ToLowerInvariant();
	var names = (Map("eventNames")[lang] ?? Map("eventNames")["en"]) as JsonObject;
	return Results.Json(new JsonArray(List("logs", sn).OrderByDescending(l => (long)l["date"]).Select(l =>
		(JsonNode)new JsonObject { ["date"] = (long)l["date"], ["typeId"] = (int)l["typeId"], ["typeName"] = (string)names?[l["typeId"].ToString()] ?? "Event " + l["typeId"] }).ToArray()));
});
dev.MapGet("/image", (string sn) => images.TryGetValue(sn, out var b) ? Results.Bytes(b, "application/octet-stream") : Results.NoContent());
dev.MapPost("/image", async (HttpContext c, string sn) =>
{
	var ms = new MemoryStream();
	await c.Request.Body.CopyToAsync(ms);
	if (ms.Length == 0) return Err(400, "No image");
	images[sn] = ms.ToArray();
	return Results.Ok();
});
JsonObject Act(HttpContext c, string what, string sn) => new JsonObject
	{ ["action"] = what, ["deviceSNNum"] = sn, ["username"] = (string)U(c)["username"], ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
dev.MapPost("/tracking", (HttpContext c, string sn) => { actions.Add(Act(c, "tracking", sn)); return Results.Ok(); });
dev.MapPost("/findme", (HttpContext c, string sn) =>
{
	if (!new[] { 8, 10, 28, 25, 11 }.Contains((int)Dev(c, sn)["detyId"])) return Err(403, "Find me is not supported by this device");
	actions.Add(Act(c, "findme", sn));
	return Results.Ok();
});

JsonArray Notes(HttpContext c) => List("notifications", (string)U(c)["username"]);
api.MapGet("/notifications", (HttpContext c) => Results.Json(new JsonArray(Notes(c).OrderByDescending(n => (long)n["timestamp"]).Select(n => n.DeepClone()).ToArray())));
IResult Mark(HttpContext c, long id, string field, bool value)
{
	var n = Notes(c).FirstOrDefault(x => (long)x["notId"] == id);
	if (n == null) return Err(404, "Unknown notification");
	n[field] = value;
	return Results.Ok();
}
api.MapPost("/notifications/{id:long}/read", (HttpContext c, long id, bool? value) => Mark(c, id, "read", value ?? true));
api.MapPost("/notifications/{id:long}/received", (HttpContext c, long id) => Mark(c, id, "received", true));

api.MapGet("/identityproviders", (HttpRequest r) => Results.Json(new JsonArray(seed["providers"].AsArray().Select(pr => (JsonNode)new JsonObject
{
	["name"] = (string)pr["name"],
	["logoAbsolutePath"] = $"{Base(r)}/sso/{pr["key"]}/logo.png",
	["request"] = $"{Base(r)}/sso/{pr["key"]}",
	["requestSafecallNextOfKin"] = $"{Base(r)}/sso/{pr["key"]}",
}).ToArray())));
api.MapPost("/password/reset", async (HttpRequest r) =>
{
	var u = FindUser((string)(await Body(r))["username"]);
	if (u == null) return Err(404, "Unknown user");
	actions.Add(new JsonObject { ["action"] = "passwordreset", ["username"] = (string)u["username"], ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() });
	return Results.Ok();
});
api.MapPost("/push/register", async (HttpContext c) =>
{
	var b = await Body(c.Request);
	if (string.IsNullOrEmpty((string)b["token"]) || string.IsNullOrEmpty((string)b["guiId"])) return Err(400, "token and guiId are required");
	pushTokens[(string)b["guiId"]] = new JsonObject { ["token"] = (string)b["token"], ["username"] = (string)U(c)["username"] };
	return Results.Ok();
});
api.MapPost("/push/unregister", async (HttpContext c) =>
{
	var id = (string)(await Body(c.Request))["guiId"];
	if (id != null) pushTokens.Remove(id);
	return Results.Ok();
});

// What the server recorded, for tests and for a look by hand.
app.MapGet("/state", () => Results.Json(new JsonObject
{
	["pushTokens"] = new JsonObject(pushTokens.Select(kv => KeyValuePair.Create(kv.Key, kv.Value.DeepClone()))),
	["actions"] = actions.DeepClone(),
	["images"] = new JsonObject(images.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value.Length))),
	["idportenOutcome"] = idOutcome,
}));

// Identity providers' sign-in pages: straight back to the app, with a SAFEMATEID when the seed gives one.
app.MapGet("/sso/{key}", (string key) =>
{
	var pr = seed["providers"].AsArray().FirstOrDefault(x => (string)x["key"] == key);
	if (pr == null) return Results.NotFound();
	return Results.Redirect(pr["safemateId"] == null ? Callback : Callback + "?SAFEMATEID=" + Uri.EscapeDataString((string)pr["safemateId"]));
});
app.MapGet("/sso/{key}/logo.png", () => Results.Bytes(logo, "image/png"));

// ID-porten: authorization code flow with PKCE; the outcome (ok, error, cancel) follows the type-I
// seed user who last called authenticate.
app.MapGet("/idporten/authorize", (HttpRequest r) =>
{
	var q = r.Query;
	string redirect = q["redirect_uri"], state = q["state"];
	if (string.IsNullOrEmpty(redirect) || q["response_type"] != "code") return Results.BadRequest("redirect_uri and response_type=code are required");
	var sep = redirect.Contains('?') ? "&" : "?";
	if (idOutcome == "cancel") return Results.Redirect("/idporten/cancelled");
	if (idOutcome == "error")
		return Results.Redirect($"{redirect}{sep}error=access_denied&error_description={Uri.EscapeDataString("The user was not allowed to sign in")}&state={Uri.EscapeDataString(state ?? "")}");
	// The code is issued at once, with no sign-in page, unlike ID-porten, where the user
	// authenticates before being sent back with a code.
	var code = B64(RandomNumberGenerator.GetBytes(24));
	codes[code] = new JsonObject
	{
		["client_id"] = (string)q["client_id"] ?? "", ["redirect_uri"] = redirect, ["nonce"] = (string)q["nonce"],
		["challenge"] = (string)q["code_challenge"], ["method"] = (string)q["code_challenge_method"] ?? "plain",
		["sub"] = (string)idUser?["pid"] ?? "01017012345",
	};
	return Results.Redirect($"{redirect}{sep}code={code}&state={Uri.EscapeDataString(state ?? "")}");
});
app.MapGet("/idporten/cancelled", () => Results.Content("<html><body>Sign-in cancelled. You may close this window.</body></html>", "text/html"));
app.MapPost("/idporten/token", async (HttpRequest r) =>
{
	var f = await r.ReadFormAsync();
	IResult Bad(string e) => Results.Json(new JsonObject { ["error"] = e }, statusCode: 400);
	if (f["grant_type"] != "authorization_code") return Bad("unsupported_grant_type");
	if (!codes.Remove((string)f["code"] ?? "", out var g)) return Bad("invalid_grant");
	if ((string)f["redirect_uri"] != (string)g["redirect_uri"] || (f.ContainsKey("client_id") && (string)f["client_id"] != (string)g["client_id"])) return Bad("invalid_grant");
	string verifier = f["code_verifier"], challenge = (string)g["challenge"];
	if (challenge != null && (verifier == null || challenge != ((string)g["method"] == "S256" ? B64(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) : verifier)))
		return Bad("invalid_grant");
	var t = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	var claims = new JsonObject
	{
		["iss"] = Base(r) + "/idporten/", ["aud"] = (string)g["client_id"], ["sub"] = (string)g["sub"], ["nonce"] = (string)g["nonce"],
		["iat"] = t, ["nbf"] = t, ["exp"] = t + 3600, ["auth_time"] = t, ["acr"] = "Level4", ["amr"] = new JsonArray("pwd"),
	};
	if (g["nonce"] == null) claims.Remove("nonce");
	// The ID token is unsigned here: its header names alg none and the signature part is empty,
	// unlike ID-porten, which signs its ID tokens.
	var idToken = B64(Encoding.UTF8.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(claims.ToJsonString())) + ".";
	return Results.Json(new JsonObject
		{ ["id_token"] = idToken, ["access_token"] = B64(RandomNumberGenerator.GetBytes(32)), ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = "openid" });
});

Console.WriteLine($"ApiServer (backend stand-in) on https://127.0.0.1:{port}/ seed {seedFile}");
app.Run();
