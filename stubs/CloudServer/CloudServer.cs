// Stand-in for the cloud save service, a game's server that can't be had here: users.php, usersWrite.php and
// usersAppend.php under /Unity/Cloud/, with each user's saved text kept in memory. Not the service itself.
// Users are registered on the command line as devid/gameid/userid, for example:
//   dotnet run --project stubs/CloudServer -- --urls http://127.0.0.1:5080 dev/example-game/player
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CloudServer
{
    public static class Service
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// The service, not yet started; arguments that are neither switches nor addresses are users.
        public static WebApplication Create(string[] args)
        {
            var texts = args.Where(arg => !arg.StartsWith("-") && !arg.Contains("://"))
                            .ToDictionary(user => user, user => string.Empty);
            WebApplication app = WebApplication.CreateBuilder(args).Build();

            // The user's saved text, or "false" for a user that is not in the database.
            app.MapPost("/Unity/Cloud/users.php", async (HttpRequest request) =>
            {
                (string user, _) = await ReadAsync(request);
                lock (texts)
                {
                    return texts.TryGetValue(user, out string text) ? text : "false";
                }
            });
            // The uploaded file "action" replaces the user's text, or is appended to it.
            app.MapPost("/Unity/Cloud/usersWrite.php",
                        (HttpRequest request) => ChangeAsync(request, texts, (text, action) => action));
            app.MapPost("/Unity/Cloud/usersAppend.php",
                        (HttpRequest request) => ChangeAsync(request, texts, (text, action) => text + action));
            return app;
        }

        private static async Task<string> ChangeAsync(HttpRequest request, Dictionary<string, string> texts,
                                                      Func<string, string, string> change)
        {
            (string user, string action) = await ReadAsync(request);
            lock (texts)
            {
                if (!texts.ContainsKey(user))
                {
                    return "false";
                }
                texts[user] = change(texts[user], action);
                return "true";
            }
        }

        /// The user the form names, and the text of its uploaded file "action".
        private static async Task<(string user, string action)> ReadAsync(HttpRequest request)
        {
            IFormCollection form = await request.ReadFormAsync();
            string user = form["devid"] + "/" + form["gameid"] + "/" + form["userid"];
            IFormFile file = form.Files["action"];
            if (file == null)
            {
                return (user, string.Empty);
            }
            using var reader = new StreamReader(file.OpenReadStream());
            return (user, await reader.ReadToEndAsync());
        }
    }
}
