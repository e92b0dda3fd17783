/*
 * Checks that CMCButton draws its left, middle and right images under the given prefix and raises
 * Click on a post back to its ID, and that when disabled it shows the disabled image and class
 * with no link.
 */
using CrystalDecisions.Enterprise.WebControls;
using Xunit;

namespace WebControls.Tests
{
	public class ButtonPage : TestPage
	{
		protected override void Build()
		{
			CMCButton button = new CMCButton { ID = "Go", Text = "Go", ImagesUrlPrefix = "img/", ButtonCssPrefix = "btn" };
			button.Enabled = Request.QueryString["disabled"] == null;
			button.Click += (s, e) => Say("Click");
			Form1.Controls.Add(button);
		}
	}

	public class ButtonTests
	{
		[Fact]
		public void ButtonRendersItsImagesAndRaisesClick()
		{
			Client client = new Client("ButtonPage.page", "");
			// Newlines are dropped so that one pattern can span the markup's lines.
			Assert.Matches("src=\"img/buttonl.gif\".*background=\"img/buttonm.gif\".*>Go</a>.*src=\"img/buttonr.gif\"", client.Html.Replace("\n", ""));
			client.Post("__EVENTTARGET", "Go");
			Assert.Equal("Click;", client.Log);
		}

		[Fact]
		public void DisabledButtonShowsTheDisabledImages()
		{
			Client client = new Client("ButtonPage.page", "disabled=1");
			Assert.Contains("src=\"img/buttonld.gif\"", client.Html);
			Assert.Contains("class=\"btnd\"", client.Html);
			Assert.DoesNotContain("href=", client.Html.Substring(client.Html.IndexOf("buttonld")));
		}
	}
}
