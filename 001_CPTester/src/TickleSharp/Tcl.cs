/*
 * Wraps a native Tcl interpreter. Construction initialises the library, creates and initialises an
 * interpreter, and installs one static callback through which Tcl commands reach C# handlers
 * registered by name in cbProcs. Disposing deletes the interpreter.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace TickleSharp
{
	public class Tcl : TclTk, IDisposable
	{
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays referenced. Each new
        /// instance replaces it.
        /// </summary>
        static TclTkInterface.Tcl_CallBackProc callBackProc = null;

		public Tcl()
		{
            TclTkInterface.Tcl_FindExecutable("");

			ip = TclTkInterface.Tcl_CreateInterp();
			if (ip == IntPtr.Zero) {
				throw new System.SystemException("Failed on Tcl_CreateInterp call.");
			}

			TclTkInterface.Tcl_Init(ip);
            if (cbProcs == null)
                cbProcs = new Dictionary<string, TclTkInterface.Tcl_CmdProc>();

            callBackProc = new TclTkInterface.Tcl_CallBackProc(TclCallBack);
            TclTkInterface.InitCallback(callBackProc);
		}

        /// <summary>
        /// Looks up the handler by the command's first word. An unknown command returns 1, Tcl's
        /// error code.
        /// </summary>
        private static int TclCallBack(int objc, IntPtr objv)
        {
            TclTkInterface.Tcl_CmdProc proc;

            IntPtr[] obja = new IntPtr[objc];
            Marshal.Copy(objv, obja, 0, objc);

            string cmd = GetStringFromSuppliedIntPtr(obja[0]);
	        if (cbProcs.TryGetValue(cmd, out proc)) {
		        return proc(objc, obja);
	        }
            return 1;
        }

		public void Dispose()
		{
			Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			TclTkInterface.Tcl_DeleteInterp(ip);
		}
	}

}
