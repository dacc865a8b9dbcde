// Stand-in for the game's meta server: serves the client's meta requests over HTTP on 127.0.0.1 (--port N, default 8642; --data DIR, default the Data folder beside the program).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
	public static class Program
	{
		// What ServerDataManager's connectivity test expects from "TC/".
		private const string ConnectivityReply = "AJ:31.8.13";

		public static void Main(string[] args)
		{
			int port = 8642;
			string dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
				{
					port = int.Parse(args[i + 1]);
				}
				else if (args[i] == "--data")
				{
					dataFolder = args[i + 1];
				}
			}

			MetaServer server = new MetaServer(new DataFiles(dataFolder));
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
			while (listener.IsListening)
			{
				HttpListenerContext context = listener.GetContext();
				Task.Run(() => Serve(server, context));
			}
		}

		private static void Serve(MetaServer server, HttpListenerContext context)
		{
			try
			{
				string type = context.Request.Url.AbsolutePath.Trim('/');
				Console.WriteLine("GameServer: request " + type);
				byte[] reply;
				if (type == "TC")
				{
					reply = Encoding.ASCII.GetBytes(ConnectivityReply);
				}
				else
				{
					string q = context.Request.QueryString["Q"];
					string h = context.Request.QueryString["H"];
					string request = q == null || h == null ? null : MetaCrypto.DecodeRequest(q, h);
					reply = MetaCrypto.EncodeReply(server.Handle(type, request));
				}
				context.Response.ContentType = "application/octet-stream";
				context.Response.ContentLength64 = reply.Length;
				context.Response.OutputStream.Write(reply, 0, reply.Length);
			}
			catch (Exception e)
			{
				Console.WriteLine("GameServer: " + e);
				context.Response.StatusCode = 500;
			}
			finally
			{
				context.Response.Close();
			}
		}
	}
}
