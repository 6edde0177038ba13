// Stand-in for the patch web service, which can't be had here: a small SOAP server on HttpListener that answers
// the operations the launcher sends from the files of a folder.
// Start: mono PatchService.exe FOLDER PREFIX (PREFIX such as http://127.0.0.1:8080/)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Xml.Linq;

namespace PatchService
{
    class Program
    {
        private const string Envelope = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>{0}</soap:Body></soap:Envelope>";

        private static string _folder;

        static void Main(string[] args)
        {
            _folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            var listener = new HttpListener();
            listener.Prefixes.Add(args[1]);
            listener.Start();
            Console.WriteLine("Listening on {0}", args[1]);

            while (true)
            {
                var context = listener.GetContext();
                int status = 200;
                string body;
                try
                {
                    XElement operation;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        operation = XDocument.Parse(reader.ReadToEnd()).Descendants().First(element => element.Name.LocalName == "Body").Elements().First();
                    var answer = Answer(operation);
                    body = string.Format("<ns2:{0}Response xmlns:ns2=\"http://patch.service.example/\">{1}</ns2:{0}Response>", operation.Name.LocalName, answer);
                }
                catch (Exception e)
                {
                    status = 500;
                    body = string.Format("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>{0}</faultstring></soap:Fault>", SecurityElement.Escape(e.Message));
                }

                var bytes = Encoding.UTF8.GetBytes(string.Format(Envelope, body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml;charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string Field(XElement operation, string name)
        {
            return operation.Elements().FirstOrDefault(element => element.Name.LocalName == name)?.Value;
        }

        private static string Answer(XElement operation)
        {
            var name = operation.Name.LocalName;
            switch (name)
            {
                case "latestPatchVersion":
                {
                    // The .zip of the channel's folder whose name is the highest version, compared part by part.
                    var releaseType = Field(operation, "releaseType");
                    var channel = Path.Combine(_folder, releaseType);
                    var latest = Directory.Exists(channel)
                        ? Directory.GetFiles(channel, "*.zip").Select(path => new FileInfo(path))
                            .OrderByDescending(file => string.Join(".", Path.GetFileNameWithoutExtension(file.Name).Split('.').Select(part => part.PadLeft(10, '0'))))
                            .FirstOrDefault()
                        : null;
                    if (latest == null)
                        return "<return/>";
                    return new XElement("return",
                        new XElement("version", Path.GetFileNameWithoutExtension(latest.Name)),
                        new XElement("fileName", releaseType + "/" + latest.Name),
                        new XElement("fileSize", latest.Length),
                        new XElement("date", latest.LastWriteTime.ToString("yyyy-MM-dd"))).ToString(SaveOptions.DisableFormatting);
                }
                case "downloadFile":
                {
                    var path = Path.GetFullPath(Path.Combine(_folder, Field(operation, "fileName")));
                    if (!path.StartsWith(_folder + Path.DirectorySeparatorChar) || !File.Exists(path))
                        throw new FileNotFoundException("No such file: " + Field(operation, "fileName"));
                    return "<fileBytes>" + Convert.ToBase64String(File.ReadAllBytes(path)) + "</fileBytes>";
                }
                case "reportPatchError":
                case "reportHackingIncident":
                {
                    var report = new StringBuilder(name + Environment.NewLine);
                    foreach (var field in operation.Elements())
                        report.AppendFormat("{0}: {1}{2}", field.Name.LocalName, field.Value, Environment.NewLine);
                    File.AppendAllText(Path.Combine(_folder, "reports.log"), report.ToString());
                    return "";
                }
                default:
                    throw new NotSupportedException("Unknown operation: " + name);
            }
        }
    }
}
