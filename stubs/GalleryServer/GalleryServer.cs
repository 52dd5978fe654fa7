// Stand-in for the gallery web server (www.gallery-host.example), which can't be had here. The ad
// service serves a page with the marker chosen at start (--marker ALROLOR0..3) and plain banner pages;
// the sign-in service answers "success" for the account given at start (--account NAME:PASSWORD),
// posted as a form, and "fail" otherwise. The upload is a small working replacement: it checks the
// account of its Basic Authorization header the same way, keeps the GIF for that user in memory and
// serves it back at the gallery address it answers with.
// It listens on 127.0.0.1:5080 (or --urls); the program reaches it through http_proxy.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GalleryServer
{
    public static class Server
    {
        private const string Banner = "<html><body>Banner</body></html>";

        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        public static WebApplication Create(string[] args)
        {
            WebApplication app = WebApplication.Create(args);
            if (app.Configuration["urls"] == null)
            {
                app.Urls.Add("http://127.0.0.1:5080");
            }
            string marker = app.Configuration["marker"] ?? "";
            string[] account = (app.Configuration["account"] ?? ":").Split(':', 2);
            ConcurrentDictionary<string, byte[]> gifs = new ConcurrentDictionary<string, byte[]>();
            Func<string, string, bool> isAccount = (name, password) => name == account[0] && password == account[1];

            app.MapGet("/myoindex.php", (HttpRequest request) => Results.Content(request.Query.ContainsKey("pcode") ? Banner : "<html><body>" + marker + "</body></html>", "text/html"));
            app.MapGet("/myoindex2.php", () => Results.Content(Banner, "text/html"));
            app.MapGet("/social-galleries/index.php/signup", () => Results.Content("<html><body>Sign up</body></html>", "text/html"));
            app.MapPost("/social-galleries/index.php/login2/", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return isAccount(form["username"], form["password"]) ? "success" : "fail";
            });
            app.MapPost("/social-galleries/index.php/upload/", async (HttpRequest request) =>
            {
                string[] user = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers.Authorization.ToString().Substring("Basic ".Length))).Split(':', 2);
                if (!isAccount(user[0], user[1]))
                {
                    return "fail";
                }
                MemoryStream gif = new MemoryStream();
                await request.Body.CopyToAsync(gif);
                string path = "/social-galleries/gallery/" + user[0] + "/" + Path.GetFileName(request.Query["filename"].ToString());
                gifs[path] = gif.ToArray();
                return "http://" + request.Host + path;
            });
            app.MapGet("/social-galleries/gallery/{user}/{file}", (HttpRequest request) =>
            {
                byte[] gif;
                return gifs.TryGetValue(request.Path, out gif) ? Results.File(gif, "image/gif") : Results.NotFound();
            });
            return app;
        }
    }
}
