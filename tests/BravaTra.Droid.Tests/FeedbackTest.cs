/*
 * Runs the feedback form end to end against a FormServer.Server on a free loopback port. Submit
 * points the app at that server through FEEDBACK_FORM_URL, boots, opens Feedback from the drawer,
 * fills it in and submits it, then runs the test's own steps before the variable is cleared. One
 * test checks the posted fields and the complete screen, one checks that cancelling or going back
 * posts nothing, and one checks that a port with no server still ends on the complete screen with
 * an error toast.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BravaTra.Droid.Tests
{
	public class FeedbackTest : AppTest
	{
		private static int FreePort()
		{
			// Port 0 makes the system pick a free port. It is read and released so that a server
			// started later can bind the same number.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>Opens Feedback from Home's drawer, fills it in and submits it, the form's address in FEEDBACK_FORM_URL.</summary>
		private void Submit(int port, Action afterSubmit)
		{
			Environment.SetEnvironmentVariable("FEEDBACK_FORM_URL", "http://127.0.0.1:" + port + "/formResponse");
			try
			{
				Phone.Boot();
				Phone.Menu("home");
				Phone.Menu("drawer_feedback");
				Phone.Type("inputName", "Ann Driver");
				Phone.Type("inputEmail", "ann@example.org");
				Phone.Type("inputFeedback", "Muted my calls & texts, thanks!");
				Phone.Tap("feedbackSubmit");
				afterSubmit();
			}
			finally { Environment.SetEnvironmentVariable("FEEDBACK_FORM_URL", null); }
		}

		[Fact]
		public void SubmittedFeedbackReachesTheFormWithAllItsFieldsThenTheCompleteScreenLeadsHome()
		{
			var server = new FormServer.Server();
			var port = FreePort();
			server.Start(port);
			NameValueCollection form = null;
			try
			{
				Submit(port, () =>
				{
					Assert.Equal("SendFeedbackBusy", Phone.Top.GetType().Name);
					// The 4 seconds pass the three-second window that the cancel test relies on.
					// The loop then polls up to 30 times 0.1 s, about 3 more seconds, for the
					// complete screen.
					Phone.Wait(4);
					for (var i = 0; i < 30 && Phone.Top.GetType().Name != "SendFeedbackComplete"; i++) Phone.Wait(0.1);
				});
				// Single fails the test unless exactly one form arrived, so a repeated post is
				// caught too.
				lock (server.Forms) form = server.Forms.Single();
			}
			finally { server.Stop(); }

			// Assert.Equal compares the sequences in order, so the fields must be posted in this
			// exact order.
			Assert.Equal(new[] { "905900224", "943528219", "2121775982", "1366371345", "160843869", "1458048202", "1662115524", "1556124308", "478755674", "687493439", "510645955", "954641759" }.Select(n => "entry." + n), form.AllKeys);
			Assert.Equal("Ann Driver", form["entry.905900224"]);
			Assert.Equal("ann@example.org", form["entry.943528219"]);
			Assert.Equal("Muted my calls & texts, thanks!", form["entry.2121775982"]);
			Assert.Equal("0.2", form["entry.1556124308"]);
			Assert.Equal("en-US", form["entry.478755674"]);
			Assert.Contains("\"reply_type\":\"fun\"", form["entry.954641759"]);
			var metadata = System.Text.Json.JsonDocument.Parse(form["entry.1662115524"]).RootElement;
			// 1048576 is 1024 × 1024, so totalMb is the size of the temp folder's drive in MiB.
			// The ±1 range allows for rounding.
			var totalMb = new DriveInfo(Path.GetTempPath()).TotalSize / 1048576;
			Assert.InRange(metadata.GetProperty("storage_internal_total_mb").GetDouble(), totalMb - 1, totalMb + 1);

			Assert.Equal("SendFeedbackComplete", Phone.Top.GetType().Name);
			Phone.Tap("completeButton");
			Assert.Equal("Home", Phone.Top.GetType().Name);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CancelOrBackWithinThreeSecondsPostsNothingAndReturnsToTheForm(bool cancel)
		{
			var server = new FormServer.Server();
			var port = FreePort();
			server.Start(port);
			try
			{
				Submit(port, () =>
				{
					// cancel true taps the cancel button, false presses Back. Either way the
					// 4-second wait covers the three-second window, so a post would have arrived
					// by then.
					if (cancel) Phone.Tap("cancelButton"); else Phone.Back();
					Phone.Wait(4);
				});
				lock (server.Forms) Assert.Empty(server.Forms);
			}
			finally { server.Stop(); }
			Assert.Equal("SendFeedback", Phone.Top.GetType().Name);
		}

		[Fact]
		public void WithNoFormServerTheFailedPostIsToldAndTheCompleteScreenShows()
		{
			Submit(FreePort(), () =>
			{
				Phone.Wait(4);
				// Nothing listens on the free port, so the post fails. After the 4 seconds the
				// loop polls up to 3 more seconds for the toast.
				for (var i = 0; i < 30 && !Saw("toast: data sent, but with error"); i++) Phone.Wait(0.1);
			});
			Assert.True(Saw("toast: data sent, but with error"));
			Assert.Equal("SendFeedbackComplete", Phone.Top.GetType().Name);
		}
	}
}
