using System;
using System.Windows.Forms;

namespace CPTester
{
	/// <summary>
	/// Sees every message of the program before it is dispatched. Key and mouse input marks user
	/// activity for the inactivity timers; while a keyboard-wedge swipe reader is the current
	/// reader its characters are also copied into the main window's swipe buffer, which
	/// SwipeReader reads. No message is held back.
	/// </summary>
	public class CMessageFilter : IMessageFilter
	{
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_CHAR = 0x0102;
		private const int WM_MOUSEMOVE = 0x0200;
		private const int WM_LBUTTONDOWN = 0x0201;
		private const int WM_RBUTTONDOWN = 0x0204;

		public bool PreFilterMessage(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_KEYDOWN:
				case WM_MOUSEMOVE:
				case WM_LBUTTONDOWN:
				case WM_RBUTTONDOWN:
					FormMain.lastUserActivity = DateTime.Now;
					break;
				case WM_CHAR:
					if (FormMain.currentInstance != null && FormMain.currentInstance.usingSwipeReader)
						FormMain.currentInstance.AddSwipeData((char)m.WParam.ToInt32());
					break;
			}
			return false;
		}
	}
}
