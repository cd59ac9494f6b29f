// Stand-in for the vendor's activation web service (ActivationWS), which is not available here.
// It ALWAYS refuses: every SOAP request (Activate, ActivateEvaluationLicense)
// is answered with a SOAP fault naming the refused operation. No activation code is ever made.
// Start: mono ActivationService.exe [prefix], default http://127.0.0.1:8731/ (the client's default
// address is http://127.0.0.1:8731/ActivationService.asmx).
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace ActivationService
{
    public static class Program
    {
        static void Main(string[] args)
        {
            HttpListener listener = Start(args.Length > 0 ? args[0] : "http://127.0.0.1:8731/");
            Console.WriteLine("Activation service stand-in (refuses every request) on " + string.Join(" ", listener.Prefixes) + "; Ctrl+C stops it");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        /// <summary>Listens on the prefix and refuses every request until the listener stops.</summary>
        public static HttpListener Start(string prefix)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(Refuse, listener);
            return listener;
        }

        static void Refuse(IAsyncResult ar)
        {
            var listener = (HttpListener)ar.AsyncState;
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(Refuse, listener);
            }
            catch (Exception) { return; } // stopped
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            string operation = action.Substring(action.LastIndexOf('/') + 1);
            new StreamReader(context.Request.InputStream).ReadToEnd();
            byte[] body = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><soap:Fault>" +
                "<faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(operation == "" ? "The request" : operation) +
                " refused: this activation service activates no licence.</faultstring></soap:Fault></soap:Body></soap:Envelope>");
            context.Response.StatusCode = 500;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
