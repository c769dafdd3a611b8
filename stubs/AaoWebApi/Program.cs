// Stand-in for the AAO WebAPI, for trying the bridge without AAO: listens on 127.0.0.1 at
// the port given on the command line (default 9080), answers 200 to every /webapi request
// and prints each one's method and query string on its own line.
string port = args.Length > 0 ? args[0] : "9080";

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
WebApplication app = builder.Build();

app.Map("/webapi", (HttpRequest request) =>
{
    Console.WriteLine(request.Method + " " + request.QueryString);
    return Results.Ok();
});

Console.WriteLine("AAO WebAPI stand-in listening on http://127.0.0.1:" + port);
app.Run("http://127.0.0.1:" + port);
