// Tests of the TickleSharp binding over the native Tcl 8.6 library: commands, binary data, errors, paths.
using System;
using System.IO;
using TickleSharp;
using Xunit;

namespace CPTester.Tests
{
	[Collection("Program")]
	public class TclBindingTests
	{
		static Tcl tcl;

		// Written like TclInterpreter's handlers: text and binary arguments, result via SetTclResult.
		static int Join(int objc, IntPtr[] objv)
		{
			string text = tcl.GetParam(objv[1]);
			byte[] data = tcl.GetByteParam(objv[2]);
			tcl.SetVar("joined", data);
			tcl.SetTclResult(text + ":" + BitConverter.ToString(data));
			return 0;
		}

		static int Fail(int objc, IntPtr[] objv)
		{
			throw new InvalidOperationException("handler failed");
		}

		[Fact]
		public void CommandGetsTextAndBinaryArguments()
		{
			using (tcl = new Tcl())
			{
				tcl.CreateCommand("join2", new TclTkInterface.Tcl_CmdProc(Join));
				tcl.Eval("set r [join2 h\u00e9llo [binary format H* 00ff80]]");
				Assert.Equal("h\u00e9llo:00-FF-80", tcl.Result);
				Assert.Equal("h\u00e9llo:00-FF-80", tcl.GetVar("r"));
				Assert.Equal(new byte[] { 0x00, 0xFF, 0x80 }, tcl.GetByteVar("joined"));
				Assert.Null(tcl.GetVar("missing"));
				Assert.Null(tcl.GetByteVar("missing"));
			}
		}

		[Fact]
		public void HandlerExceptionBecomesTclError()
		{
			using (tcl = new Tcl())
			{
				tcl.CreateCommand("fail", new TclTkInterface.Tcl_CmdProc(Fail));
				tcl.Eval("list [catch {fail x} msg] $msg");
				Assert.Equal("1 {handler failed}", tcl.Result);
			}
		}

		[Fact]
		public void SourceAcceptsBackslashPath()
		{
			string dir = Path.Combine(Path.GetTempPath(), "tclbind" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				File.WriteAllText(Path.Combine(dir, "file.tcl"), "set sourced ok\n");
				using (tcl = new Tcl())
				{
					tcl.Eval("source {" + dir.Replace('/', '\\') + "\\file.tcl}");
					Assert.Equal("ok", tcl.Result);
					Assert.Equal("ok", tcl.GetVar("sourced"));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
