// Stand-in for the company's Titan server: the exe, `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Titan.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            WebApplication app = TitanServer.Build(args);
            app.Start();
            Store store = app.Services.GetRequiredService<Store>();
            Console.WriteLine("Titan server stand-in: company " + store.Company.Name + ", CID " + store.Company.Cid + ", on " + String.Join(", ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
