using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace WebControls.Tests
{
	/// <summary>
	/// Runs the tests' pages through real ASP.NET in an application of their own: the test
	/// assemblies are copied to its bin, and *.page requests make the page class of that name.
	/// Its view state key is the one that Mono's LosFormatter sets at the first callback (see
	/// example/web.config).
	/// </summary>
	public class Host : MarshalByRefObject
	{
		static readonly Dictionary<string, Host> hosts = new Dictionary<string, Host>();

		public static Host For(string extraConfig)
		{
			lock (hosts)
			{
				Host host;
				if (!hosts.TryGetValue(extraConfig, out host))
				{
					string dir = Path.Combine(Path.GetTempPath(), "webcontrols-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(Path.Combine(dir, "bin"));
					foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
						File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
					File.WriteAllText(Path.Combine(dir, "web.config"), "<configuration>" + extraConfig +
						"<system.web><machineKey validationKey=\"4372797374616C576562436F6E74726F6C\" /><httpHandlers><add verb=\"*\" path=\"*.page\" type=\"WebControls.Tests.PageFactory, WebControls.Tests\" />" +
						"</httpHandlers></system.web></configuration>");
					host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", dir);
					hosts[extraConfig] = host;
				}
				return host;
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>Returns the response body and the Set-Cookie header.</summary>
		public string[] Process(string page, string query, string body, string userAgent, string cookie)
		{
			StringWriter output = new StringWriter();
			Worker worker = new Worker(page, query, output, body, userAgent, cookie);
			HttpRuntime.ProcessRequest(worker);
			worker.Done.WaitOne();
			return new string[] { output.ToString(), worker.SetCookie };
		}

		class Worker : SimpleWorkerRequest
		{
			readonly byte[] body;
			readonly string userAgent, cookie;
			public readonly ManualResetEvent Done = new ManualResetEvent(false);
			public string SetCookie;

			public Worker(string page, string query, TextWriter output, string body, string userAgent, string cookie)
				: base(page, query, output)
			{
				this.body = body == null ? null : Encoding.UTF8.GetBytes(body);
				this.userAgent = userAgent;
				this.cookie = cookie;
			}

			public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }
			public override byte[] GetPreloadedEntityBody() { return body; }
			public override int GetPreloadedEntityBodyLength() { return body == null ? 0 : body.Length; }
			public override int GetTotalEntityBodyLength() { return GetPreloadedEntityBodyLength(); }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }

			public override string GetKnownRequestHeader(int index)
			{
				switch (index)
				{
					case HeaderUserAgent: return userAgent;
					case HeaderCookie: return cookie;
					case HeaderContentType: return body == null ? null : "application/x-www-form-urlencoded";
					case HeaderContentLength: return body == null ? null : body.Length.ToString();
				}
				return base.GetKnownRequestHeader(index);
			}

			public override void SendKnownResponseHeader(int index, string value)
			{
				if (index == HeaderSetCookie) SetCookie = value;
			}

			public override void SendUnknownResponseHeader(string name, string value)
			{
				if (name == "Set-Cookie") SetCookie = value;
			}

			public override void EndOfRequest()
			{
				Done.Set();
			}
		}
	}

	public class PageFactory : IHttpHandlerFactory
	{
		public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			return (IHttpHandler)Activator.CreateInstance(Type.GetType("WebControls.Tests." + Path.GetFileNameWithoutExtension(url)));
		}

		public void ReleaseHandler(IHttpHandler handler) { }
	}

	/// <summary>
	/// A browser for the tests: it posts back the hidden fields of the last page, as the
	/// controls' scripts leave them, with the fields a test sets.
	/// </summary>
	public class Client
	{
		public const string Chromium = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
		public const string Gecko = "Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0";
		static readonly Regex hidden = new Regex("<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"");

		readonly Host host;
		readonly string page, userAgent;
		string cookie;
		public string Query;
		public string Html;
		Dictionary<string, string> fields = new Dictionary<string, string>();

		public Client(string page, string query, string userAgent = Chromium, string config = "")
		{
			host = Host.For(config);
			this.page = page;
			Query = query;
			this.userAgent = userAgent;
			Load(null);
		}

		string Send(string body)
		{
			string[] response = host.Process(page, Query, body, userAgent, cookie);
			if (response[1] != null) cookie = response[1].Split(';')[0];
			return response[0];
		}

		string Load(string body)
		{
			Html = Send(body);
			fields.Clear();
			foreach (Match m in hidden.Matches(Html))
				fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
			return Html;
		}

		string Body(string[] nameValues)
		{
			Dictionary<string, string> posted = new Dictionary<string, string>(fields);
			for (int i = 0; i < nameValues.Length; i += 2)
				posted[nameValues[i]] = nameValues[i + 1];
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in posted)
				body.Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value)).Append('&');
			return body.ToString();
		}

		/// <summary>Posts the form with these name, value pairs set.</summary>
		public string Post(params string[] nameValues)
		{
			return Load(Body(nameValues));
		}

		/// <summary>What CrystalWebControl_doPostBack(target, argument) posts.</summary>
		public string PostBack(string target, string argument, params string[] nameValues)
		{
			List<string> all = new List<string> { "CrystalWebControl_EVENTTARGET", target, "CrystalWebControl_EVENTARGUMENT", argument };
			all.AddRange(nameValues);
			return Post(all.ToArray());
		}

		/// <summary>What CrystalWebControl_doCallBack(target, argument) sends; gives the answer after the view state.</summary>
		public string CallBack(string target, string argument)
		{
			string response = Send(Body(new[] { "CrystalWebControl_CALLBACKID", target, "CrystalWebControl_CALLBACKARG", argument }));
			int separator = response.IndexOf(',');
			fields[target + "_CALLBACKVIEWSTATE"] = response.Substring(0, separator);
			return response.Substring(separator + 1);
		}

		/// <summary>The unique id of the node that shows this text.</summary>
		public string Node(string text)
		{
			return Regex.Match(Html, "id=\"([^\"]+)_Node\"[^>]*>(?:<[^>]+>)*" + Regex.Escape(text) + "<").Groups[1].Value;
		}

		/// <summary>The texts of the nodes, in the order they show.</summary>
		public string Nodes
		{
			get
			{
				List<string> texts = new List<string>();
				foreach (Match m in Regex.Matches(Html, "id=\"[^\"]+_Node\"[^>]*>(?:<[^>]+>)*([^<]*)<"))
					texts.Add(m.Groups[1].Value);
				return string.Join(", ", texts);
			}
		}

		/// <summary>The text that the page's Log label shows.</summary>
		public string Log
		{
			get { return Regex.Match(Html, "<span id=\"Log\">(.*?)</span>").Groups[1].Value; }
		}
	}

	/// <summary>
	/// A page of the tests' own: a form with id Form1, the controls that Build adds, and a Log
	/// label that the events write to.
	/// </summary>
	public abstract class TestPage : Page, IRequiresSessionState
	{
		protected HtmlForm Form1 = new HtmlForm { ID = "Form1" };
		Label log = new Label { ID = "Log", EnableViewState = false };

		protected override void OnInit(EventArgs e)
		{
			Controls.Add(Form1);
			Build();
			Form1.Controls.Add(log);
			base.OnInit(e);
		}

		protected abstract void Build();

		protected void Say(string text)
		{
			log.Text += text + ";";
		}
	}
}
