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

		public float progress
		{
			get { return m_IsDone ? 1f : 0f; }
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

		public static string UnEscapeURL(string s)
		{
			return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		public void Dispose()
		{
			if (!m_IsDone)
			{
				m_Cancel.Cancel();
			}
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
