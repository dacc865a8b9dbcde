// Stand-in for Unity's UnityEngine.WWW: a real HTTP GET (or a file:// read) of the URL, started on construction on a background task; a coroutine yielding it waits until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		static readonly HttpClient s_Client = new HttpClient();

		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		volatile bool m_IsDone;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url)
		{
			this.url = url;
			Task.Run(() => Fetch(url));
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_IsDone ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get { return m_IsDone ? Encoding.UTF8.GetString(m_Bytes) : string.Empty; }
		}

		// A new texture each call, sized from the PNG or JPG header of the bytes (the pixels are not decoded);
		// bytes that are not such an image give an empty 2x2 texture.
		public Texture2D texture
		{
			get
			{
				int width;
				int height;
				if (!ImageSize(bytes, out width, out height))
				{
					width = 2;
					height = 2;
				}
				return new Texture2D(width, height);
			}
		}

		public AssetBundle assetBundle
		{
			get { return null; }
		}

		public override bool keepWaiting
		{
			get { return !m_IsDone; }
		}

		public static string EscapeURL(string s)
		{
			if (s == null)
			{
				return null;
			}
			StringBuilder escaped = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				char c = (char)b;
				if (c == ' ')
				{
					escaped.Append('+');
				}
				else if (b < 0x20 || b > 0x7e || Forbidden.IndexOf(c) >= 0)
				{
					escaped.Append('%').Append(((int)b).ToString("x2"));
				}
				else
				{
					escaped.Append(c);
				}
			}
			return escaped.ToString();
		}

		public void Dispose()
		{
			if (!m_IsDone)
			{
				m_Cancel.Cancel();
			}
		}

		static bool ImageSize(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
			}
			else if (data.Length >= 4 && data[0] == 0xff && data[1] == 0xd8)
			{
				int at = 2;
				while (at + 9 < data.Length && data[at] == 0xff)
				{
					byte marker = data[at + 1];
					if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
					{
						height = BigEndian(data, at + 5, 2);
						width = BigEndian(data, at + 7, 2);
						break;
					}
					at += 2 + BigEndian(data, at + 2, 2);
				}
			}
			return width > 0 && height > 0;
		}

		static int BigEndian(byte[] data, int at, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
			{
				value = (value << 8) | data[at + i];
			}
			return value;
		}

		async Task Fetch(string address)
		{
			try
			{
				Uri uri = new Uri(address);
				if (uri.IsFile)
				{
					m_Bytes = File.ReadAllBytes(uri.LocalPath);
				}
				else
				{
					using (HttpResponseMessage response = await s_Client.GetAsync(uri, m_Cancel.Token).ConfigureAwait(false))
					{
						m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
						{
							m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			}
			catch (Exception e)
			{
				m_Bytes = new byte[0];
				m_Error = e is OperationCanceledException ? "Aborted" : e.Message;
			}
			m_IsDone = true;
		}
	}
}
