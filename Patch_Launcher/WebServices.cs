/*
 * Sends one SOAP call for each subclass and maps the answer onto string properties by reflection.
 * Each subclass supplies the operation name through its class name, plus its request and response
 * types. DoRequest turns every request property into an element, wraps them in Soap._soapEnvelope,
 * posts the result to Soap._webServiceUri, and fills a new response from the children of the first
 * "return" element. Response is null after any failure, so callers check it after each call.
 */
namespace Patch_Launcher.WebServices {
  using System;
  using System.Linq;
  using System.Net;
  using System.Security;
  using System.Xml.Linq;
  using Util;

  // A SOAP operation of the patch service, named after the class in lower camel case.
  public abstract class WebService<TRequest, TResponse> where TRequest : new() where TResponse : new() {
    public TRequest Request { get; } = new TRequest();

    // Null when the service can't be reached or answers a fault.
    public TResponse Response { get; private set; }

    /// <summary>
    /// Lowercases only the first character, so "ReleaseType" becomes "releaseType"; an empty name
    /// would throw.
    /// </summary>
    private static string LowerCamelCase(string name) {
      return Char.ToLowerInvariant(name[0]) + name.Substring(1);
    }

    public void DoRequest() {
      var operation = LowerCamelCase(this.GetType().Name);
      // Each TRequest property must be a string, or the cast throws when the envelope is built,
      // which happens before the try. Values are XML-escaped, so "a < b && c" is sent as "a &lt; b
      // &amp;&amp; c".
      var fields = typeof(TRequest).GetProperties().Select(property => String.Format("<{0}>{1}</{0}>",
        LowerCamelCase(property.Name), SecurityElement.Escape((string) property.GetValue(this.Request))));
      var envelope = String.Format(Soap._soapEnvelope, String.Format("<pat:{0}>{1}</pat:{0}>", operation, String.Concat(fields)));

      try {
        using(var webClient = new WebClient()) {
          webClient.Headers["Content-Type"] = "text/xml;charset=utf-8";
          webClient.Headers["SOAPAction"] = "";
          var answer = XDocument.Parse(webClient.UploadString(Soap._webServiceUri, "POST", envelope));
          // The match ignores namespaces. If no "return" element is found, every response property
          // stays null, but Response is still set.
          var result = answer.Descendants("return", StringComparison.Ordinal).FirstOrDefault();
          var response = new TResponse();
          foreach(var property in typeof(TResponse).GetProperties()) {
            var name = LowerCamelCase(property.Name);
            property.SetValue(response, result?.Elements().FirstOrDefault(element => element.Name.LocalName == name)?.Value);
          }
          this.Response = response;
        }
      } catch {
        this.Response = default(TResponse);
      }
    }
  }

  public class LatestPatchVersion : WebService<LatestPatchVersion.RequestData, LatestPatchVersion.ResponseData> {
    public class RequestData {
      public string ReleaseType { get; set; }
    }

    public class ResponseData {
      public string Version { get; set; }
      public string FileName { get; set; }
      public string FileSize { get; set; }
      public string Date { get; set; }
    }
  }

  /// <summary>
  /// With object as TResponse there are no properties to fill, so a successful call leaves a bare
  /// object in Response.
  /// </summary>
  public class ReportPatchError : WebService<ReportPatchError.RequestData, object> {
    public class RequestData {
      public string Service { get; set; }
      public string Message { get; set; }
      public string PatchVersion { get; set; }
    }
  }

  public class ReportHackingIncident : WebService<ReportHackingIncident.RequestData, object> {
    public class RequestData {
      public string Details { get; set; }
      public string EsoName { get; set; }
      public string FilePath { get; set; }
      public string Flag { get; set; }
      public string Guid { get; set; }
      public string IpAddress { get; set; }
      public string MacAddress { get; set; }
      public string PatchVersion { get; set; }
    }
  }
}
