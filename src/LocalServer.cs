/*
 * Serves the ERP's browser page over HTTP: /pair trades a pairing code for a token, /printers
 * lists printer names, and any other path prints the body on the printer in the query, the last
 * two only with the token as a Bearer header. Every answer goes back as JSON.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Ixdaria.Printing
{
    /// <summary>HTTP server on localhost:17843 for the ERP, a page in the browser.</summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Pairing pairing; private readonly PrintCore core; private readonly Func<string[]> list;

        public LocalServer(Pairing pairing, PrintCore core, Func<string[]> list) { this.pairing = pairing; this.core = core; this.list = list; }

        public void Start() { listener.Prefixes.Add("http://localhost:17843/"); listener.Start(); listener.BeginGetContext(Serve, null); }

        public void Dispose() { listener.Close(); }

        private void Serve(IAsyncResult result)
        {
            HttpListenerResponse response = null;
            try
            {
                // Asking for the next request before handling this one lets several requests run
                // at once, which is why Pairing and PrintCore lock the Disk.
                var context = listener.EndGetContext(result); listener.BeginGetContext(Serve, null);
                var request = context.Request; var path = request.Url.AbsolutePath; var body = new MemoryStream(); object answer = null;
                // The wildcard origin lets a page from any origin read the answers.
                request.InputStream.CopyTo(body); response = context.Response; response.AddHeader("Access-Control-Allow-Origin", "*");
                // Preflights need no token and get back the JSON literal null.
                if (request.HttpMethod == "OPTIONS") response.AddHeader("Access-Control-Allow-Headers", "Authorization, Content-Type");
                else if (path == "/pair") { var token = pairing.Connect(Encoding.UTF8.GetString(body.ToArray())); answer = token != null ? new { token } : Fail(response, 403, "Código inválido."); }
                else if (!pairing.Accepts(request.Headers["Authorization"]?.Replace("Bearer ", ""))) answer = Fail(response, 401, "ERP não conectado.");
                else if (path == "/printers") answer = list();
                else try { answer = new { job = core.Print(request.QueryString["printer"], body.ToArray()) }; } catch (Exception e) { answer = Fail(response, 400, e.Message); }
                response.Close(Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer)), true);
            }
            // Closed, or dropped by the ERP.
            catch (Exception) { response?.Abort(); }
        }

        /// <summary>
        /// Sets the status on the response and returns the object serialized as its body, so
        /// callers assign the result to answer.
        /// </summary>
        private static object Fail(HttpListenerResponse response, int status, string error) { response.StatusCode = status; return new { error }; }
    }
}
