// Stand-in for the GIF hosting service that GameUI.UploadGIF calls over HTTPS: a loopback server that WWW
// reaches as its http_proxy. It takes the proxy's CONNECT and answers inside TLS under its own certificate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public static class GiphyServer
{
	static TcpListener listener;
	static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

	// A self-signed certificate for the service's hosts; the host trusts it through WWW.TrustedRoot.
	public static X509Certificate2 Certificate { get; private set; }

	// Listens on a port that the system picks and returns it.
	public static int Start()
	{
		if (listener == null)
		{
			var names = new SubjectAlternativeNameBuilder();
			names.AddDnsName("upload.giphy.com");
			names.AddDnsName("api.giphy.com");
			var request = new CertificateRequest("CN=GIF hosting replacement", ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
			request.CertificateExtensions.Add(names.Build());
			using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30)))
			{
				Certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
			}
			TcpListener l = listener = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			new Thread(() => Accept(l)) { IsBackground = true }.Start();
		}
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	// One connection at a time, one request each.
	static void Accept(TcpListener l)
	{
		while (true)
		{
			TcpClient client;
			try
			{
				client = l.AcceptTcpClient();
			}
			catch (Exception)
			{
				return;
			}
			using (client)
				try
				{
					Serve(client.GetStream());
				}
				catch (Exception e) when (e is IOException || e is AuthenticationException)
				{
				}
		}
	}

	static void Serve(Stream stream)
	{
		// Latin-1 keeps every byte as one char, so binary bodies survive string handling.
		Encoding latin = Encoding.Latin1;
		var data = new MemoryStream();
		var buffer = new byte[16384];
		string head = null;
		int bodyStart = 0, length = 0;
		while (head == null || data.Length < bodyStart + length)
		{
			int n = stream.Read(buffer, 0, buffer.Length);
			if (n <= 0) return;
			data.Write(buffer, 0, n);
			if (head != null) continue;
			int end = latin.GetString(data.GetBuffer(), 0, (int)data.Length).IndexOf("\r\n\r\n");
			if (end < 0) continue;
			head = latin.GetString(data.GetBuffer(), 0, end);
			bodyStart = end + 4;
			Match m = Regex.Match(head, @"content-length:\s*(\d+)", RegexOptions.IgnoreCase);
			length = m.Success ? int.Parse(m.Groups[1].Value) : 0;
		}
		string[] request = head.Split(' ');
		// The tunnel to the service: everything after it is TLS.
		if (request[0] == "CONNECT")
		{
			byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
			stream.Write(established, 0, established.Length);
			using (var tls = new SslStream(stream))
			{
				tls.AuthenticateAsServer(Certificate);
				Serve(tls);
			}
			return;
		}
		string path = new Uri(new Uri("http://localhost"), request[1]).AbsolutePath.TrimEnd('/');
		Match get = Regex.Match(path, "/v1/gifs/([^/]+)$");
		string status = "200 OK", json;
		// Plain HTTP is not served.
		if (!(stream is SslStream))
		{
			status = "403 Forbidden";
			json = "{\"meta\":{\"status\":403}}";
		}
		else if (request[0] == "POST" && path.EndsWith("/v1/gifs"))
		{
			string file = FormFile(head, latin.GetString(data.GetBuffer(), bodyStart, length));
			string id = Guid.NewGuid().ToString("N").Substring(0, 16);
			if (file != null) files[id] = latin.GetBytes(file);
			else status = "400 Bad Request";
			json = file != null ? "{\"data\":{\"id\":\"" + id + "\"}}" : "{\"meta\":{\"status\":400}}";
		}
		else if (request[0] == "GET" && get.Success && files.ContainsKey(get.Groups[1].Value))
		{
			json = "{\"data\":{\"id\":\"" + get.Groups[1].Value + "\",\"bitly_gif_url\":\"http://gph.is/" + get.Groups[1].Value + "\"}}";
		}
		else
		{
			status = "404 Not Found";
			json = "{\"meta\":{\"status\":404}}";
		}
		byte[] body = Encoding.UTF8.GetBytes(json);
		byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
		stream.Write(answer, 0, answer.Length);
		stream.Write(body, 0, body.Length);
	}

	// The content of the multipart form's "file" field, or null.
	static string FormFile(string head, string body)
	{
		Match boundary = Regex.Match(head, @"boundary=""?([^"";\r\n]+)", RegexOptions.IgnoreCase);
		if (!boundary.Success) return null;
		foreach (string part in body.Split("--" + boundary.Groups[1].Value))
		{
			int end = part.IndexOf("\r\n\r\n");
			if (end >= 0 && Regex.IsMatch(part.Substring(0, end), @"\bname=""?file""?(;|\r|$)", RegexOptions.IgnoreCase))
				return part.Substring(end + 4, part.Length - end - 6);
		}
		return null;
	}
}
