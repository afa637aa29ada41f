using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using P = pssdk;

namespace dorlaTor.PSSDK.Tests
{
	public class ErrorBoxTests
	{
		/// <summary>Runs Show on a thread of its own, finds the box it opens, presses OK and answers the box's text and caption.</summary>
		static string[] ShowAndPressOk(Action Show)
		{
			Thread Shower = new Thread(() => Show());
			Shower.Start();
			Form Box = null;
			for (int i = 0; i < 200 && Box == null; i++) {
				Thread.Sleep(50);
				if (Application.OpenForms.Count > 0) Box = Application.OpenForms[0];
			}
			Assert.NotNull(Box);
			// Mono's message box paints its text itself and keeps it in this field.
			string Text = (string)Box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Box);
			string Caption = Box.Text;
			Box.Invoke((Action)(() => { foreach (Control c in Box.Controls) if (c is Button b && b.Text == "OK") b.PerformClick(); }));
			Assert.True(Shower.Join(10000));
			return new[] { Text, Caption };
		}

		[Fact]
		public void ErrorBox_ShowsTheCodesTextAndClosesOnOk()
		{
			Assert.Equal(new[] { "Driver not loaded", "HNERR_DRIVER_NOT_LOADED" }, ShowAndPressOk(() => HNUtils.HNGetErrorBox(PSSDKRES.HNERR_DRIVER_NOT_LOADED)));
			Assert.Equal(new[] { "Unknown Error !!!", "Warning" }, ShowAndPressOk(() => HNUtils.HNGetErrorBox((PSSDKRES)0x7777)));
		}

		[Fact]
		public void PssdkErrorBox_ShowsTheCodesTextAndClosesOnOk()
		{
			Assert.Equal(new[] { "No return instruction at the end of filter", "HNERR_NO_RET" }, ShowAndPressOk(() => P.HNUtils.HNGetErrorBox(101)));
			Assert.Equal(new[] { "Unknown Error !!!", "Warning" }, ShowAndPressOk(() => P.HNUtils.HNGetErrorBox(0x7777)));
		}
	}
}
