// Stand-in for the company's Titan server: hosting, routing of `POST /{Class}/{Method}/{arg}...` to the handlers,
// the login token check and the reply (JSON by Api.Serializer, failures as HTTP status), as ServiceClientBase sends them.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Titan.Server
{
    public sealed class TitanServer : IDisposable
    {
        public const string NullMarker = "-";

        public WebApplication App { get; private set; }
        public Store Store { get; private set; }
        public string BaseUrl { get; private set; }

        // The app, not started: urls from args (--urls), data from dataPath (or --data, or data.json by the exe).
        public static WebApplication Build(string[] args, string dataPath = null)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(o => { o.Limits.MaxRequestLineSize = 1 << 19; o.Limits.MaxRequestHeadersTotalSize = 1 << 19; o.Limits.MaxRequestBodySize = null; });
            if (String.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Services.AddSingleton(Store.Load(dataPath ?? builder.Configuration["data"]));

            WebApplication app = builder.Build();
            Store store = app.Services.GetRequiredService<Store>();
            app.MapPost("/{**path}", context => Handle(context, store));
            app.MapGet("/download/{**path}", context => Handlers.Download(context, store));
            return app;
        }

        // Started in-process, e.g. Start("http://127.0.0.1:0") on a free port with fresh data.
        public static TitanServer Start(string url = "http://127.0.0.1:0", string dataPath = null)
        {
            WebApplication app = Build(new[] { "--urls", url }, dataPath);
            app.Start();
            string address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new TitanServer { App = app, Store = app.Services.GetRequiredService<Store>(), BaseUrl = address.TrimEnd('/') };
        }

        public void Stop()
        {
            if (App == null) return;
            App.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)App).Dispose();
            App = null;
        }

        public void Dispose()
        {
            Stop();
        }

        static async Task Handle(HttpContext context, Store store)
        {
            string raw = context.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0];
            string[] path = raw.TrimStart('/').Split('/');
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            string reply = null;
            int status = 200;
            try
            {
                string name = path.Length >= 2 ? path[0] + "/" + path[1] : string.Empty;
                if (store.Fail.TryGetValue(name, out int forced))
                {
                    if (forced == 0) { context.Abort(); return; }
                    throw new Class.ServiceException((HttpStatusCode)forced);
                }
                if (!Handlers.All.TryGetValue(name, out Func<Call, object> handler)) throw new Class.ServiceException(HttpStatusCode.NotFound);
                Call call = new Call(store, path.Skip(2).ToArray(), body, context.Connection.RemoteIpAddress?.ToString() ?? string.Empty);
                lock (store)
                {
                    if (!Handlers.Open.Contains(path[0]))
                    {
                        string auth = context.Request.Headers.Authorization.ToString();
                        string token = auth.StartsWith("Bearer ") ? auth.Substring(7) : string.Empty;
                        if (!store.Sessions.TryGetValue(token, out Class.ServiceHeader header)) throw new Class.ServiceException(HttpStatusCode.Unauthorized);
                        call.Header = header;
                    }
                    object result = handler(call);
                    if (result != null) reply = Serializer.Serialize(result);
                }
            }
            catch (Class.ServiceException e)
            {
                status = e.StatusCode;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Server error in " + raw + ": " + e);
                status = 500;
            }
            context.Response.StatusCode = status;
            if (reply != null)
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(reply);
            }
        }
    }

    // One request: its path arguments, JSON body, the caller's session (null on open calls) and the store.
    public class Call
    {
        public Store Store { get; }
        public string[] Args { get; }
        public string Body { get; }
        public string Remote { get; }
        public Class.ServiceHeader Header { get; set; }

        public Call(Store store, string[] args, string body, string remote)
        {
            Store = store;
            Args = args;
            Body = body;
            Remote = remote;
        }

        public string Text(int i)
        {
            if (i >= Args.Length) throw new Class.ServiceException(HttpStatusCode.BadRequest);
            return Args[i] == TitanServer.NullMarker ? null : Uri.UnescapeDataString(Args[i]); // the marker is tested before unescaping
        }

        public bool Bool(int i)
        {
            if (!Boolean.TryParse(Text(i), out bool value)) throw new Class.ServiceException(HttpStatusCode.BadRequest);
            return value;
        }

        public int Int(int i)
        {
            if (!Int32.TryParse(Text(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value)) throw new Class.ServiceException(HttpStatusCode.BadRequest);
            return value;
        }

        public T Enum<T>(int i) where T : struct
        {
            if (!System.Enum.TryParse(Text(i), out T value) || !System.Enum.IsDefined(typeof(T), value)) throw new Class.ServiceException(HttpStatusCode.BadRequest);
            return value;
        }
    }
}
