/*
 * Declares the COM dispatch interface through which managed code drives the script control: set
 * Language, AllowUI and Timeout, load source with AddCode, then call a loaded procedure by name
 * with Run. Each member is bound by its DispId, and strings cross as BSTRs.
 */
namespace MSScriptControl
{
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The runtime matches this interface to the COM interface by this GUID, not by the assembly
	/// that declares it.
	/// </summary>
	[TypeIdentifier, Guid("0E59F1D3-1FBE-11D0-8FF2-00A0D10038BC"), ComImport]
	public interface IScriptControl
	{
		[DispId(1503)]
		int Timeout { [MethodImpl(MethodImplOptions.InternalCall), DispId(1503)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1503)][param: In] set; }
		[DispId(1504)]
		bool AllowUI { [MethodImpl(MethodImplOptions.InternalCall), DispId(1504)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1504)][param: In] set; }
		[DispId(1500)]
		string Language { [MethodImpl(MethodImplOptions.InternalCall), DispId(1500)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1500)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
		[DispId(2000), MethodImpl(MethodImplOptions.InternalCall)]
		void AddCode([In, MarshalAs(UnmanagedType.BStr)] string Code);
		/// <summary>
		/// The procedure's result comes back as a VARIANT unpacked to an object, and the argument
		/// array is passed by reference as a SAFEARRAY.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(2003)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object Run([In, MarshalAs(UnmanagedType.BStr)] string ProcedureName, [In] ref object[] Parameters);
	}
}
