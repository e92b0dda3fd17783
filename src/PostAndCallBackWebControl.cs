/*
 * Gives derived web controls two ways to act on a client event: a full form postback, or a
 * synchronous in-page script request (a callback) that returns only this control's markup. OnLoad
 * marks the request as a callback when CrystalWebControl_CALLBACKID equals this control's
 * UniqueID, and restores callback state from the control's hidden field. OnPreRender then raises
 * the postback and callback hooks and registers the shared script and hidden fields. On a
 * callback, Render replaces the page output with the serialized state, a comma and the callback
 * markup, and then ends the response. Subclasses supply behaviour by overriding the five virtual
 * hooks.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Page = System.Web.UI.Page;

namespace CrystalDecisions.Enterprise.WebControls
{
	[ToolboxItem(false)]
	public class PostAndCallBackWebControl : WebControl
	{
		bool	forceNoCallBack = false;
		/// <summary>
		/// Set only in OnLoad, so it reads false until the load phase has run.
		/// </summary>
		bool	isCallBack = false;
		
		[Browsable(false)]
		public bool IsCallBack
		{
			get {return isCallBack;	}
		}
		
		[Browsable(false)]
		public bool SupportsCallBack
		{
			get {
				if (forceNoCallBack) 
				{
					return false;
				}
				// && binds tighter than ||, so this is true when the browser reports ActiveX
				// support, or when the user agent contains "gecko" but not "safari", compared
				// case-insensitively. For example, a user agent containing both "Gecko" and
				// "Safari" gives false unless ActiveXControls is true.
				return Page.Request.Browser.ActiveXControls ||	Page.Request.UserAgent != null && Page.Request.UserAgent.ToLower().IndexOf("gecko") >= 0	&& Page.Request.UserAgent.ToLower().IndexOf("safari") < 0;
			}
		}

		[Browsable(true)]
		[LocalizedCategory("IDS_CATEGORY_BEHAVIOR")]
		[LocalizedDescription("IDS_PROP_FORCE_NO_CALLBACK")]
		public bool ForceNoCallBack
		{
			get {return forceNoCallBack; }
			set { forceNoCallBack = value;	}
		}

		private string PostBackScript
		{
			get
			{
				// The generated function calls the form's onsubmit handler first and submits only
				// when there is no handler or it returns true. It puts the target and argument
				// into the two hidden fields that OnPreRender registers.
				return	"<script language=\"javascript\">"	+ "function CrystalWebControl_doPostBack(eventTarget, eventArgument) {" +  "  if (CrystalWebControl_theForm.onsubmit == null || CrystalWebControl_theForm.onsubmit()) {"		+	"    CrystalWebControl_theForm.CrystalWebControl_EVENTTARGET.value = eventTarget;" +
					"    CrystalWebControl_theForm.CrystalWebControl_EVENTARGUMENT.value = eventArgument;" +
					"    CrystalWebControl_theForm.submit();" +
					"  }"+
					"}" +
                    "</script>";
			}
		}

		private string StartupScript
		{
			get
			{
				// Uses the form id "Form1" when the page has no server form. The value goes in the
				// startup script, which is written after the form markup.
				return	"<script language=\"javascript\">" + "var CrystalWebControl_theForm = document.forms['" + (null == Page.Form ? "Form1" : Page.Form.ClientID) + "'];</script>";
			}
		}

		private string CallBackScript
		{
			get 
			{
				// We need to use the raw path, because the path info in Page.Path has been decoded from 
				// %2b into spaces. 
				
				string  pageUrl = getApplicationPath() + getRawUrl()   ;
				// The URL is placed inside a single-quoted script string, so quotes are escaped as
				// %27 before the JavaScript encoding.
				pageUrl = HttpUtility.JavaScriptStringEncode(pageUrl.Replace("'", "%27"));
				// The generated callback posts synchronously, because the third argument of open
				// is false. It then splits the response at the first comma: the part before the
				// comma goes into this target's _CALLBACKVIEWSTATE field, and the rest is returned
				// to the caller. This matches the "state,markup" output of Render, and it works
				// because LosFormatter output is base64, which contains no comma.
				return	"<script language=\"javascript\">" +
					"var CrystalWebControl_PageUrl = '" + pageUrl + "';" +
					"function CrystalWebControl_doCallBack(eventTarget, eventArgument)" +
					"{" +
					"  var postData = CrystalWebControl_GetFormData() + '&CrystalWebControl_CALLBACKID=' + eventTarget" +
					"+ '&CrystalWebControl_CALLBACKARG=' + eventArgument;" +
					(Page.Request.Browser.ActiveXControls ?
					"  var xmlRequest = new ActiveXObject(\"Microsoft.XMLHTTP\");" :
					"  var xmlRequest = new XMLHttpRequest();")	+
					"  xmlRequest.open('POST', CrystalWebControl_PageUrl, false);" +
					"  xmlRequest.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');" +
					"  xmlRequest.send(postData);" +
					"  var iResponseContentSep = xmlRequest.responseText.indexOf(',');" +
					"  CrystalWebControl_theForm.elements[eventTarget + '_CALLBACKVIEWSTATE'].value = " +
					"xmlRequest.responseText.substring(0, iResponseContentSep);" +
					"  return xmlRequest.responseText.substring(iResponseContentSep + 1);" +
					"}" +
				"function CrystalWebControl_GetFormData(){" +	
					"  count = CrystalWebControl_theForm.elements.length;" +
					"  var element;" +
					"  var data = '';" +
					"  for (i = 0; i < count; i++) {" +
					"    element = CrystalWebControl_theForm.elements[i];" +
					"    if ((element.tagName.toLowerCase() == 'input')" +
					" && (element.type.toLowerCase() != 'submit')" +
					" && ((element.type.toLowerCase() != 'checkbox' && element.type.toLowerCase() != 'radio') || element.checked)" +
					" || (element.tagName.toLowerCase() == 'select') || (element.tagName.toLowerCase() == 'textarea')) {" +
					"\t     data += element.name + '=' + encodeURIComponent(element.value) + '&';" +
					"    }" +
					"  }" +
					"  return data;" +
					"}" +
					"</script>";
			}
		}

		/// <summary>
		/// Returns one "../" per folder level between the application root and the page. For
		/// example, ApplicationPath "/app" and Path "/app/a/b/page.aspx" give start 5, then
		/// "a/b/page.aspx", then three parts, and so "../../". A page directly under the root gives
		/// "".
		/// </summary>
		private string getApplicationPath()
		{				
			string result = "";
			string oneLevelUp = "../";
			
			string rawUrl = Page.Request.Path;			
			string appPath = Page.Request.ApplicationPath;
			int start = appPath.EndsWith("/") ? appPath.Length : appPath.Length + 1;
			
			string pathInfo = rawUrl.Substring( start );
			string[] splitPath = pathInfo.Split('/');
			
			if( splitPath.Length <= 1)
			{
				return "";
			}
					
			for( int counter = 0; counter < (splitPath.Length - 1 ) ; counter ++)
			{
				result = result + oneLevelUp;
			}
			return result;
		}

		/// <summary>
		/// Strips the application path from RawUrl but keeps the query string. For example,
		/// "/app/a/page.aspx?x=1" gives "a/page.aspx?x=1", which becomes "../a/page.aspx?x=1" once
		/// the prefix from getApplicationPath is added.
		/// </summary>
		private string getRawUrl()
		{				
			string rawUrl = Page.Request.RawUrl;			

			string appPath = Page.Request.ApplicationPath;
			int start = appPath.EndsWith("/") ? appPath.Length : appPath.Length + 1;

			return rawUrl.Substring( start );
		}	

	
		public PostAndCallBackWebControl()
			: base("div ") { }

        public PostAndCallBackWebControl(string tag)
			: base(tag + " ") { }

		/// <summary>
		/// These hooks do nothing by default. The two Raise hooks are called from OnPreRender,
		/// RenderCallBack and SaveCallBackViewState are called from Render during a callback, and
		/// LoadCallBackViewState is called from OnLoad.
		/// </summary>
		protected virtual void RaiseCallBackEvent(string arg){ }
		protected virtual void RaisePostBackEvent(string arg){ }
		protected virtual void RenderCallBack(HtmlTextWriter output){ }
		protected virtual object SaveCallBackViewState(){ return null; }
		protected virtual void LoadCallBackViewState(object savedState) { }


		public string GetPostBackClientHyperlink(string arg)
		{
			return "javascript:" + GetPostBackClientCall(arg);
		}

		public string GetPostBackClientCall(string arg)
		{
			// UniqueID is wrapped in quotes to form a script string, but arg is inserted as-is, so
			// the caller must pass a valid script expression, such as a quoted literal.
			return GetPostBackClientCall("'" + UniqueID + "'", arg);
		}

		/// <summary>
		/// target is a script expression that gives the control's UniqueID in the browser, for
		/// script shared by several controls.
		/// </summary>
		protected string GetPostBackClientCall(string target, string arg)
		{
			return "CrystalWebControl_doPostBack(" + target + "," + arg + ")";
		}

		public string GetCallBackClientHyperlink(string arg)
		{
			return "javascript:" + GetCallBackClientCall(arg);
		}

		public string GetCallBackClientCall(string arg)
		{
			return GetCallBackClientCall("'" + UniqueID + "'", arg);
		}

		protected string GetCallBackClientCall(string target, string arg)
		{
			if (SupportsCallBack) 
			{
				return "CrystalWebControl_doCallBack(" + target + "," + arg + ")";
			}
			// When callbacks are not supported, the same link falls back to a full postback, so
			// the client call still works.
			return GetPostBackClientCall(target, arg);
		}

        protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// The postback hook fires here in PreRender, after the page's load phase, and only for
			// the control whose UniqueID was posted as the target.
			string eventTarget = Page.Request.Params.Get("CrystalWebControl_EVENTTARGET");
			if (eventTarget != null && eventTarget.Equals(UniqueID))
			{
				RaisePostBackEvent(Page.Request.Params.Get("CrystalWebControl_EVENTARGUMENT"));
			}

			if (IsCallBack) 
			{
				RaiseCallBackEvent(Page.Request.Params.Get("CrystalWebControl_CALLBACKARG"));	
			}

			// The keys are fixed, so when several instances are on one page, each script block and
			// the two event fields are registered once. Only the _CALLBACKVIEWSTATE field is
			// registered per control.
			Page.RegisterStartupScript("CrystalWebControl", StartupScript);
			Page.RegisterClientScriptBlock("CrystalWebControl_CallBack", CallBackScript);
			Page.RegisterClientScriptBlock("CrystalWebControl_PostBack", PostBackScript);
			Page.RegisterHiddenField("CrystalWebControl_EVENTTARGET", "");
			Page.RegisterHiddenField("CrystalWebControl_EVENTARGUMENT", "");
			Page.RegisterHiddenField(UniqueID + "_CALLBACKVIEWSTATE", "");
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			string callBackId = Page.Request.Params.Get("CrystalWebControl_CALLBACKID");
			if (callBackId != null && callBackId.Equals(UniqueID))
			{
				isCallBack = true;	
			}

			// Runs on every request that carries a non-empty field, including plain postbacks,
			// because the hidden field travels with the whole form.
			string savedViewState = Page.Request.Params.Get(UniqueID + "_CALLBACKVIEWSTATE");
			if (savedViewState != null && savedViewState.Length > 0)
			{
				LoadCallBackViewState(DeserializeObject(savedViewState));
			}
		}

		protected sealed override	void Render(HtmlTextWriter output)
		{
			
			if (IsCallBack) 
			{
				// Clears the buffered page output and ends the response after writing, so only
				// "state,markup" reaches the script request.
				Page.Response.Clear();
				output.Write(SerializeObject(SaveCallBackViewState()));
				output.Write(",");
				RenderCallBack(output);
				Page.Response.End();
			}
			else 
			{
				base.Render(output);
			}
		}

		protected override object SaveViewState()
		{
			// LoadViewState unpacks this exact Pair shape: the base state first, then
			// ForceNoCallBack.
			return new Pair(base.SaveViewState(), ForceNoCallBack);
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(((Pair) savedState).First);
			ForceNoCallBack = (bool) ((Pair) savedState).Second;
		}


		private string SerializeObject(object obj)
		{
			// With null state the callback response starts with a bare comma, and the empty field
			// that results is skipped by OnLoad on the next request.
			if (obj == null) 
			{
				return "";
			}
			StringWriter stream = new StringWriter();
			// MAC is enabled with the key modifier "CrystalWebControl", and DeserializeObject must
			// use the same pair to accept the string.
			LosFormatter formatter = new LosFormatter(true, "CrystalWebControl");
			try 
			{
				formatter.Serialize(stream, obj);
				stream.Close();
			}
			catch (System.Runtime.Serialization.SerializationException e) 
			{
				throw e;
			}
			return stream.ToString();
		}

		private object DeserializeObject(string savedState)
		{			
			if (savedState.Length == 0) 
			{
				return null;
			}
			LosFormatter formatter = new LosFormatter(true, "CrystalWebControl");
			return formatter.Deserialize(savedState);
		}
	}
}
