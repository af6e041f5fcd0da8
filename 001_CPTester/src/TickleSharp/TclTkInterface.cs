// TclTkInterface: P/Invoke layer over Debian's native Tcl 8.6 (libtcl8.6.so), plus the single managed
// trampoline through which every command created by TclTk.CreateCommand is called.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace TickleSharp
{
	public static class TclTkInterface
	{
		const string TclLib = "libtcl8.6.so";
		internal const int TCL_OK = 0, TCL_ERROR = 1;

		/// <summary>Handler of one command; objv[0] is the command name.</summary>
		public delegate int Tcl_CmdProc(int objc, IntPtr[] objv);
		/// <summary>The single dispatcher; objv points to objc Tcl_Obj pointers.</summary>
		public delegate int Tcl_CallBackProc(int objc, IntPtr objv);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate int Tcl_ObjCmdProc(IntPtr clientData, IntPtr interp, int objc, IntPtr objv);

		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void Tcl_FindExecutable([MarshalAs(UnmanagedType.LPUTF8Str)] string argv0);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr Tcl_CreateInterp();
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl, EntryPoint = "Tcl_Init")]
		static extern int NativeInit(IntPtr interp);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void Tcl_DeleteInterp(IntPtr interp);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Tcl_EvalEx(IntPtr interp, byte[] script, int numBytes, int flags);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr Tcl_CreateObjCommand(IntPtr interp, [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
			Tcl_ObjCmdProc proc, IntPtr clientData, IntPtr deleteProc);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Tcl_GetObjResult(IntPtr interp);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void Tcl_SetObjResult(IntPtr interp, IntPtr obj);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr Tcl_NewStringObj(byte[] bytes, int length);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Tcl_NewByteArrayObj(byte[] bytes, int length);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Tcl_NewIntObj(int value);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr Tcl_GetStringFromObj(IntPtr obj, out int length);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr Tcl_GetByteArrayFromObj(IntPtr obj, out int length);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Tcl_ListObjGetElements(IntPtr interp, IntPtr list, out int objc, out IntPtr objv);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Tcl_GetVar2Ex(IntPtr interp, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, IntPtr part2, int flags);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr Tcl_SetVar2Ex(IntPtr interp, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, IntPtr part2, IntPtr value, int flags);
		[DllImport(TclLib, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Tcl_UnsetVar2(IntPtr interp, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, IntPtr part2, int flags);

		// Native Tcl does not see MONO_IOMAP: map '\' to '/' in the file name given to source and open.
		const string PathFix = @"rename source ::tcl_source; rename open ::tcl_open
proc source args {if {[llength $args]} {lset args end [string map {\\ /} [lindex $args end]]}; uplevel 1 [linsert $args 0 ::tcl_source]}
proc open {name args} {::tcl_open [string map {\\ /} $name] {*}$args}";

		static Tcl_CallBackProc callback;
		static readonly Tcl_ObjCmdProc trampoline = Trampoline;	// static: native code keeps its pointer

		/// <summary>Tcl_Init, then (not on Windows) the backslash path mapping for source/open.</summary>
		public static int Tcl_Init(IntPtr interp)
		{
			int rc = NativeInit(interp);
			if (Path.DirectorySeparatorChar == '/')
				Eval(interp, PathFix);
			return rc;
		}

		/// <summary>Installs the dispatcher that every command registered by CreateObjCommand calls.</summary>
		public static void InitCallback(Tcl_CallBackProc proc)
		{
			callback = proc;
		}

		internal static void CreateObjCommand(IntPtr interp, string name)
		{
			Tcl_CreateObjCommand(interp, name, trampoline, IntPtr.Zero, IntPtr.Zero);
		}

		static int Trampoline(IntPtr clientData, IntPtr interp, int objc, IntPtr objv)
		{
			try
			{
				return callback(objc, objv);
			}
			catch (Exception ex)
			{
				// Never let a managed exception unwind through Tcl's C frames.
				Tcl_SetObjResult(interp, NewString(ex.Message));
				return TCL_ERROR;
			}
		}

		internal static int Eval(IntPtr interp, string script)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(script);
			return Tcl_EvalEx(interp, bytes, bytes.Length, 0);
		}

		internal static IntPtr NewString(string s)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(s ?? "");
			return Tcl_NewStringObj(bytes, bytes.Length);
		}

		internal static string GetString(IntPtr obj)
		{
			int length;
			IntPtr p = Tcl_GetStringFromObj(obj, out length);
			byte[] bytes = new byte[length];
			Marshal.Copy(p, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}

		internal static byte[] GetBytes(IntPtr obj)
		{
			int length;
			IntPtr p = Tcl_GetByteArrayFromObj(obj, out length);
			byte[] bytes = new byte[length];
			Marshal.Copy(p, bytes, 0, length);
			return bytes;
		}
	}
}
