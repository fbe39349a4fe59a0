// Stand-in for the content service: a small HTTP server on 127.0.0.1 that serves a folder.
// GET /svc/content.php?t=ID answers the folder's ID.json, or {"ErrorCode":"1"} when there is none;
// any other path answers that file of the folder, 404 when absent. "{host}" in a target's JSON is
// replaced by this server's address. Usage: ContentService PORT FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public static class ContentService
{
	public static readonly List<string> Requests = new List<string>();

	public static void Main(string[] args)
	{
		Start(int.Parse(args[0]), args[1]);
		Console.WriteLine("content service on http://127.0.0.1:" + args[0] + "/ serving " + args[1]);
		Thread.Sleep(Timeout.Infinite);
	}

	public static HttpListener Start(int port, string folder)
	{
		string host = "http://127.0.0.1:" + port;
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(host + "/");
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				try { Answer(listener.GetContext(), host, folder); }
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException) { }
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static void Answer(HttpListenerContext context, string host, string folder)
	{
		string path = context.Request.Url.AbsolutePath;
		Console.WriteLine(path + context.Request.Url.Query);
		lock (Requests) Requests.Add(path + context.Request.Url.Query);
		byte[] body;
		if (path == "/svc/content.php")
		{
			string file = Path.Combine(folder, context.Request.QueryString["t"] + ".json");
			body = Encoding.UTF8.GetBytes(File.Exists(file) ? File.ReadAllText(file).Replace("{host}", host) : "{\"ErrorCode\":\"1\"}");
		}
		else
		{
			string file = Path.Combine(folder, path.TrimStart('/'));
			body = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
			if (!File.Exists(file)) context.Response.StatusCode = 404;
		}
		context.Response.OutputStream.Write(body);
		context.Response.Close();
	}
}
