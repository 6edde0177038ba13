/*
 * Downloads a named file from a SOAP patch service: Download wraps the name in a downloadFile
 * envelope, posts it asynchronously with WebClient and returns at once. A one-second timer sets a
 * flag that throttles progress reports, which derive a percentage, a smoothed speed, transferred
 * megabytes and a remaining-time text from bytes received against the caller's file size. On
 * completion, the base64 text between the fileBytes tags is decoded into a MemoryStream and passed
 * to completed with code 0. Failures pass code 1 and a dynamic object holding a header and three
 * text lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Timers;

namespace Patch_Launcher.Util {
	public static class Soap {

		// The patch service address: the setting PATCH_SERVICE_URL where it is set, read at each request.
		internal static Uri _webServiceUri => new Uri(Environment.GetEnvironmentVariable("PATCH_SERVICE_URL") ?? "http://patches.example:8080/launcher/PatchService?WSDL");
		/// <summary>
		/// The {0} placeholder receives the request body; the pat prefix used by that body is
		/// declared here.
		/// </summary>
		internal static string _soapEnvelope = "<soapenv:Envelope xmlns:pat=\"http://patch.service.example/\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Header/><soapenv:Body>{0}</soapenv:Body></soapenv:Envelope>";

		public static void Download(string fileName, double fileSize, Action<int, dynamic> completed, Action<double, string, string, string> progress) {
			var body = "<pat:downloadFile>";
			body += String.Format("<fileName>{0}</fileName>", fileName);
			body += "</pat:downloadFile>";
			var envelope = String.Format(_soapEnvelope, body);

			// Set by the timer each second and cleared by the progress handler, so at most one
			// report goes out per tick.
			var updateDownloadProgress = false;
			var stopWatch = new Stopwatch();
			// Example: 5,242,880 bytes becomes "5.00", the total in the transferred text.
			var fileSizeStr = (fileSize / 1024d / 1024d).ToString("0.00");
			var speedBytesAverage = new List<double>();
			var timer = new Timer(1000);
			timer.Elapsed += (s, e) => updateDownloadProgress = true;

			var webClient = new WebClient();
			webClient.Headers["Content-Type"] = "text/xml;charset=utf-8";
			webClient.Headers["SOAPAction"] = "";
			// The timer and client are disposed before the result is inspected, on both the error
			// and the success path.
			webClient.UploadStringCompleted += (sender, args) => {
				timer.Dispose();
				webClient.Dispose();
				if (args.Cancelled || args.Error != null) {
					dynamic msgBox = new ExpandoObject();
					msgBox.textHeader = Texts.Soap.ErrorWhileDownloadFile;
					msgBox.text1 = args.Error.Message;
					msgBox.text2 = args.Error.InnerException?.Message;
					msgBox.text3 = Texts.Global.TryAgainKeepErrorDownloadInstall;
					completed(1, msgBox);
				} else {
					try {
						var fileBytesPosStart = args.Result.IndexOf("<fileBytes>");
						// IndexOf for the opening tag and LastIndexOf for the closing tag take the
						// widest span; if either is missing the FormatException maps to the
						// corrupted-download message.
						var fileBytesPosEnd = args.Result.LastIndexOf("</fileBytes>");
						if (fileBytesPosStart == -1 || fileBytesPosEnd == -1)
							throw new FormatException("Invalid SOAP response.");
						fileBytesPosStart += "<fileBytes>".Length;
						// Invalid base64 also throws FormatException and lands in the same
						// corrupted-download branch.
						completed(0, new MemoryStream(Convert.FromBase64String(args.Result.Substring(fileBytesPosStart, fileBytesPosEnd - fileBytesPosStart))));

					} catch (Exception e) {
						dynamic msgBox = new ExpandoObject();
						if (e is FormatException || e is ArgumentNullException) {
							msgBox.textHeader = Texts.Soap.DownloadCorrupted;
							msgBox.text1 = Texts.Soap.DownloadCorruptedExplanation;
							msgBox.text2 = null;
						} else if (e is IOException || e is UnauthorizedAccessException) {
							msgBox.textHeader = Texts.Soap.DownloadCantWrite;
							msgBox.text1 = Texts.Soap.DownloadCantWriteExplanation;
							msgBox.text2 = null;
						} else {
							msgBox.textHeader = Texts.Global.UnknownErrorOccurred;
							msgBox.text1 = e.Message;
							msgBox.text2 = e.InnerException?.Message;
						}
						msgBox.text3 = Texts.Global.TryAgainKeepErrorDownloadInstall;
						completed(1, msgBox);
					}
				}
			};
			webClient.UploadProgressChanged += (sender, args) => {
				if (!updateDownloadProgress) return;
				updateDownloadProgress = false;
				// Example: 2,621,440 of 5,242,880 bytes gives 50.
				var percentage = args.BytesReceived / fileSize * 100;
				// This is the mean rate since the stopwatch started, not the rate of the last
				// second.
				var speedBytes = args.BytesReceived / stopWatch.Elapsed.TotalSeconds;
				speedBytesAverage.Add(speedBytes);
				// Averages the last ten samples; with fewer than ten, the negative skip count
				// keeps them all.
				speedBytes = speedBytesAverage.Skip(speedBytesAverage.Count - 10).Average();
				// Rates of 1,048,576 B/s or more show in MB/s, e.g. 1,572,864 as "1.50 MB/s";
				// lower rates show in KB/s.
				var speed = (speedBytes >= Math.Pow(1024, 2)) ? String.Format("{0} MB/s", (speedBytes / 1024 / 1024).ToString("0.00")) : String.Format("{0} KB/s", (speedBytes / 1024).ToString("0.00"));
				var transferred = String.Format("{0} / {1} MB", (args.BytesReceived / 1024d / 1024d).ToString("0.00"), fileSizeStr);
				var remaining = "";
				// A zero speed makes this infinite, or NaN if nothing remains, which falls through
				// to the estimating text.
				var secondsLeft = (fileSize - args.BytesReceived) / speedBytes;
				if (!Double.IsNaN(secondsLeft) && !Double.IsInfinity(secondsLeft)) {
					var timeLeft = TimeSpan.FromSeconds(secondsLeft);
					if (percentage < 100) {
						// Example: 3725 s gives the "01" Hour text then "02" Minutes, with no
						// seconds because hours are nonzero and minutes are not zero.
						if (timeLeft.Hours > 1) remaining += String.Format("{0} {1}, ", timeLeft.Hours.ToString("00"), Texts.Soap.Hours);
						else if (timeLeft.Hours == 1) remaining += String.Format("{0} {1}, ", timeLeft.Hours.ToString("00"), Texts.Soap.Hour);
						if (timeLeft.Minutes > 1) remaining += String.Format("{0} {1}", timeLeft.Minutes.ToString("00"), Texts.Soap.Minutes);
						else if (timeLeft.Minutes == 1) remaining += String.Format("{0} {1}", timeLeft.Minutes.ToString("00"), Texts.Soap.Minute);
						// Seconds are added when there are no hours or when minutes are zero; e.g.
						// 125 s gives "02" Minutes, then "05" Seconds.
						if ((timeLeft.Seconds != 0 && timeLeft.Hours == 0) || timeLeft.Minutes == 0) {
							if (timeLeft.Minutes > 0)
								remaining = remaining + ", ";
							if (timeLeft.Seconds > 1)
								remaining = remaining + String.Format("{0} {1}", timeLeft.Seconds.ToString("00"), Texts.Soap.Seconds);
							else
								remaining = remaining + String.Format("{0} {1}", timeLeft.Seconds.ToString("00"), Texts.Soap.Second);
						}
					} else {
						// Stopping the timer means the flag is never set again, so no further
						// progress reports follow.
						remaining = Texts.Soap.Finished;
						stopWatch.Stop();
						timer.Stop();
					}
				} else {
					remaining = String.Format("{0}..", Texts.Soap.Estimating);
				}
				progress(percentage, speed, transferred, remaining);
			};
			// Timing starts just before the request, so speed covers the whole transfer.
			stopWatch.Start();
			timer.Start();
			webClient.UploadStringAsync(_webServiceUri, "POST", envelope);
		}
	}
}
