/*
 * Binds to the script control's COM class by its CLSID, so `new ScriptControl()` creates the
 * unmanaged object and exposes the IScriptControl members on it. Each member is extern with
 * InternalCall, so the runtime forwards the call to the COM object and there is no managed body.
 * DebuggerHidden keeps the debugger from stepping into these stubs.
 */
namespace MSScriptControl
{
	using System.Diagnostics;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;

	[ComImport, Guid("0E59F1D5-1FBE-11D0-8FF2-00A0D10038BC")]
	public class ScriptControl : IScriptControl
	{
		// Метод доступа к полю Timeout
        [DebuggerHidden]
        public virtual extern int Timeout { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }
       
        // Метод доступа к полю AllowUI
        [DebuggerHidden]
        public virtual extern bool AllowUI { [MethodImpl(MethodImplOptions.InternalCall)] get; [MethodImpl(MethodImplOptions.InternalCall)] set; }

        // Метод доступа к полю Language
        [DebuggerHidden]
        public virtual extern string Language { [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

        // Метод
        [DebuggerHidden, MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddCode([MarshalAs(UnmanagedType.BStr), In] string Code);
      
        /// <summary>
        /// Run keeps the interface's contract: a VARIANT result and an argument array passed by
        /// reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DebuggerHidden]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Run([MarshalAs(UnmanagedType.BStr), In] string ProcedureName, [In] ref object[] Parameters);
	}
}
