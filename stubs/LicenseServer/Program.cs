// Stand-in for the licence server, which can't be had here. It answers the health check and refuses
// every licence request (products, register, unregister, download) with an error in the response
// body; it never grants a licence. Start it with --urls at the address of src/appsettings.json.
var app = WebApplication.Create(args);

app.MapGet("/health", () => "Healthy");
app.MapFallback(() => Results.Json(
    new { isSuccess = false, errors = new[] { "Lizenz abgelehnt: dieser Lizenzserver ist ein Platzhalter und vergibt keine Lizenzen" } },
    statusCode: StatusCodes.Status403Forbidden));

app.Run();
