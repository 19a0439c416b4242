// Stand-in for Owin's IAppBuilder (package Owin): the startup classes (GatewayAPI, FirmwareUpdateAPI) read
// Properties["System.Net.HttpListener"] and add the file server and Web API through extension methods.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    // The app built by WebApp.Start: handlers asked in the order the startup added them; the first that answers wins.
    internal class AppBuilder : IAppBuilder
    {
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        internal readonly List<Func<HttpListenerContext, Task<bool>>> Handlers = new List<Func<HttpListenerContext, Task<bool>>>();

        internal readonly List<IDisposable> Disposables = new List<IDisposable>();
    }
}
