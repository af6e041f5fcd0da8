// TclTk: base of TickleSharp.Tcl - commands, script evaluation, variables, arguments and results of
// one native Tcl interpreter (strings as UTF-8, byte[] as Tcl byte arrays).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TickleSharp
{
	public abstract class TclTk
	{
		protected IntPtr ip;
		/// <summary>Command name -> handler; also keeps the handler delegates alive.</summary>
		protected static Dictionary<string, TclTkInterface.Tcl_CmdProc> cbProcs;

		protected static string GetStringFromSuppliedIntPtr(IntPtr obj)
		{
			return TclTkInterface.GetString(obj);
		}

		public int CreateCommand(string name, TclTkInterface.Tcl_CmdProc proc)
		{
			cbProcs[name] = proc;
			TclTkInterface.CreateObjCommand(ip, name);
			return TclTkInterface.TCL_OK;
		}

		/// <summary>Evaluates a script at the current level; Result holds its result or error message.</summary>
		public int Eval(string script)
		{
			return TclTkInterface.Eval(ip, script);
		}

		public string Result
		{
			get { return TclTkInterface.GetString(TclTkInterface.Tcl_GetObjResult(ip)); }
		}

		public string GetParam(IntPtr obj)
		{
			return TclTkInterface.GetString(obj);
		}

		public byte[] GetByteParam(IntPtr obj)
		{
			return TclTkInterface.GetBytes(obj);
		}

		public string[] GetListParam(IntPtr obj)
		{
			int count;
			IntPtr elements;
			if (TclTkInterface.Tcl_ListObjGetElements(IntPtr.Zero, obj, out count, out elements) != TclTkInterface.TCL_OK)
				throw new ArgumentException("not a valid Tcl list: " + GetParam(obj));
			IntPtr[] objs = new IntPtr[count];
			if (count > 0)
				Marshal.Copy(elements, objs, 0, count);
			return Array.ConvertAll(objs, TclTkInterface.GetString);
		}

		/// <summary>Value of a variable (name or arr(elem)) in the current frame, null if it does not exist.</summary>
		public string GetVar(string name)
		{
			IntPtr obj = TclTkInterface.Tcl_GetVar2Ex(ip, name, IntPtr.Zero, 0);
			return obj == IntPtr.Zero ? null : TclTkInterface.GetString(obj);
		}

		/// <summary>Value as a byte array, null if the variable does not exist or is a whole array.</summary>
		public byte[] GetByteVar(string name)
		{
			IntPtr obj = TclTkInterface.Tcl_GetVar2Ex(ip, name, IntPtr.Zero, 0);
			return obj == IntPtr.Zero ? null : TclTkInterface.GetBytes(obj);
		}

		public void SetVar(string name, string value)
		{
			TclTkInterface.Tcl_SetVar2Ex(ip, name, IntPtr.Zero, TclTkInterface.NewString(value), 0);
		}

		public void SetVar(string name, byte[] value)
		{
			TclTkInterface.Tcl_SetVar2Ex(ip, name, IntPtr.Zero, NewBytes(value), 0);
		}

		public void UnSetVar(string name)
		{
			TclTkInterface.Tcl_UnsetVar2(ip, name, IntPtr.Zero, 0);
		}

		public int SetTclResult(string value)
		{
			TclTkInterface.Tcl_SetObjResult(ip, TclTkInterface.NewString(value));
			return TclTkInterface.TCL_OK;
		}

		public int SetTclResult(byte[] value)
		{
			TclTkInterface.Tcl_SetObjResult(ip, NewBytes(value));
			return TclTkInterface.TCL_OK;
		}

		public int SetTclResult(int value)
		{
			TclTkInterface.Tcl_SetObjResult(ip, TclTkInterface.Tcl_NewIntObj(value));
			return TclTkInterface.TCL_OK;
		}

		static IntPtr NewBytes(byte[] value)
		{
			value = value ?? new byte[0];
			return TclTkInterface.Tcl_NewByteArrayObj(value, value.Length);
		}
	}
}
