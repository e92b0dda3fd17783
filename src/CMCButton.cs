using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.ComponentModel ;
using System.Resources;

using CrystalDecisions.Enterprise.WebControls ;

using SWC = System.Web.UI.WebControls;
using SWF = System.Web.UI.HtmlControls;

namespace CrystalDecisions.Enterprise.WebControls {
	/// <summary>
	/// Renders a one-row, three-cell table: a left cap image, a centre cell holding the link, and a
	/// right cap image.
	/// </summary>
	[ToolboxItem(false)]
	/// <summary>
    /// Defines a button with rendering logic to accomodate the arrow buttons
    /// with just one button
    /// </summary>
	public class CMCButton : LinkButton {

		/// <summary>
		/// Image names are appended straight to this prefix, so a folder prefix must end in "/".
		/// For example, "images/" + "buttonl" + "d" + ".gif" gives "images/buttonld.gif".
		/// </summary>
		private	string	imagesUrlPrefix	= "";
		private string	buttonCssPrefix = "";

		public CMCButton () : base() {}

		/// <summary>
        /// Gets or sets the web path of the images required for constructing
        /// the button appearance
        /// </summary>
		[Category("Appearance")]
		[Bindable(true)]
		[Description("The folder in which the various images (e.g. buttonl.gif) reside")]
		public string ImagesUrlPrefix {
			get {
				return imagesUrlPrefix;
			}

			set {
				imagesUrlPrefix = value;
			}
		}
	
		[Bindable(true)]
		[Category("Appearance")]
		[Description("The css class prefix for a CMCButton ('d' or '' must be abled to be appended)")]
        
		public string ButtonCssPrefix {
			get {
				return buttonCssPrefix;
			}
			set {
				buttonCssPrefix = value;
			}
		}
	
        /// <summary>
        /// Override the render method on this button
        /// </summary>
        /// <param name="writer">The HTML being written</param>
		protected override void Render(HtmlTextWriter writer) {
			
			// The "d" suffix picks the disabled image variants and CSS class. A prefix of "btn"
			// gives the class "btnd" when disabled and "btn" when enabled.
			string	disabled = (this.Enabled) ? "" : "d" ;

			writer.AddAttribute(HtmlTextWriterAttribute.Cellpadding, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Cellspacing, "0");
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			// AddAttribute applies to the next tag opened, so each element's attributes must be
			// added before its RenderBeginTag.
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			
			// Start table
			writer.AddAttribute(HtmlTextWriterAttribute.Valign, "middle");
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			
			// Left Arrow
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddAttribute(HtmlTextWriterAttribute.Src, ImagesUrlPrefix + "buttonl" + disabled + ".gif");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag(); // Left Arrow
			writer.RenderEndTag(); // Left Arrow <td> container

			// Center button
			writer.AddAttribute(HtmlTextWriterAttribute.Background, ImagesUrlPrefix + "buttonm" + disabled + ".gif");
			writer.AddAttribute(HtmlTextWriterAttribute.Align, "center");
			writer.AddAttribute(HtmlTextWriterAttribute.Nowrap, "true");
			writer.AddAttribute(HtmlTextWriterAttribute.Class, ButtonCssPrefix + disabled );
			writer.RenderBeginTag(HtmlTextWriterTag.Td);

			writer.AddAttribute(HtmlTextWriterAttribute.Class, ButtonCssPrefix + disabled );
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// LinkButton writes its anchor inside the div, which carries the same class as its
			// cell.
			base.Render(writer);
	
			writer.RenderEndTag();

			writer.RenderEndTag(); // Center button td container
			
			// Right Arrow
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			writer.AddAttribute(HtmlTextWriterAttribute.Src, ImagesUrlPrefix + "buttonr" + disabled + ".gif");
			writer.RenderBeginTag(HtmlTextWriterTag.Img);
			writer.RenderEndTag(); // Right Arrow
			writer.RenderEndTag(); // Right Arrow <td> container

			// End table
			writer.RenderEndTag();
			// The previous call closes the row; this one closes the table.
			writer.RenderEndTag();
		}
	}
}
